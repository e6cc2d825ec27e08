using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using Rapid.Unity.Localization;
using Rapid.Xml;
using UnityEngine;
using Xunit;

namespace Game.Tests
{
    /// <summary>
    /// Localization through the stand-in engine: the database is built as a scene holds it
    /// (fields set before Awake), its language files come from a TextAsset, a Resources path and a
    /// file under Application.dataPath, all written to a temporary folder.
    /// </summary>
    [Collection("Engine")]
    public class LocalizationTests : IDisposable
    {
        /// <summary>
        /// Two-language file loaded through the Resources path. The dash line and the bar line sit
        /// between the header and the first entry, so the loader must pass over them. Hello uses
        /// the block form across lines; Title uses the inline form with a per-language Scale
        /// (English 2, Swedish 3), which the scale tests assert.
        /// </summary>
        const string MultiText =
            "Languages=2\n" +
            "- Texts of the menu\n" +
            "|--------------------|\n" +
            "Hello\n" +
            "{\n" +
            "\tEnglish{ Hello }\n" +
            "\tSwedish{ Hej }\n" +
            "}\n" +
            "Title { English[Scale=2]{ Title } Swedish[Scale=3]{ Titel } }\n";

        /// <summary>
        /// One-language English file read from under dataPath. Ok carries Scale 1.5, and Spaced
        /// uses trim=0 so its content keeps the surrounding spaces, " a b ".
        /// </summary>
        const string EnglishText = "Languages=1\nOk[Scale=1.5]{ Okay }\nSpaced[trim=0]{ a b }\n";
        /// <summary>
        /// One-language Swedish file used as a TextAsset; its only entry, Ja, shows that the file
        /// loads only when Swedish is the language.
        /// </summary>
        const string SwedishText = "Languages=1\nJa { Ja! }\n";

        /// <summary>
        /// Unique per test instance, so parallel or leftover folders never collide.
        /// </summary>
        readonly string _folder;
        /// <summary>
        /// The dataPath that was in place before the test, restored in Dispose.
        /// </summary>
        readonly string _dataPath;

        public LocalizationTests()
        {
            // Resetting Host, deleting the saved preference and fixing the system language makes
            // every test start from English with no saved choice.
            Host.Echo = false;
            Host.Reset();
            PlayerPrefs.DeleteKey(LanguageDatabase.LanguagePreferenceKey);
            Application.systemLanguage = SystemLanguage.English;
            // iPhone is set so that an Android platform entry does not apply until a test switches
            // the platform.
            Application.platform = RuntimePlatform.IPhonePlayer;

            _folder = Path.Combine(Path.GetTempPath(), "localization-tests-" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(Path.Combine(_folder, "Resources", "Lang"));
            Directory.CreateDirectory(Path.Combine(_folder, "Data", "Lang"));
            // Texts.txt backs the ResourcePath "Lang/Texts", which is given without extension;
            // Swedish.txt is loaded as a TextAsset by Files().
            File.WriteAllText(Path.Combine(_folder, "Resources", "Lang", "Texts.txt"), MultiText);
            File.WriteAllText(Path.Combine(_folder, "Resources", "Lang", "Swedish.txt"), SwedishText);
            // English.txt sits under Data so that the FileRelativePath "Lang/English.txt" resolves
            // against the redirected dataPath.
            File.WriteAllText(Path.Combine(_folder, "Data", "Lang", "English.txt"), EnglishText);
            _dataPath = Application.dataPath;
            Application.dataPath = Path.Combine(_folder, "Data");
            // Must be set before Files() runs, because Files() calls Resources.Load for the
            // Swedish TextAsset at the time it builds the list.
            Resources.Folder = Path.Combine(_folder, "Resources");
        }

        public void Dispose()
        {
            // Undoes the constructor in reverse order so the next test sees the original dataPath
            // and no Resources folder.
            Host.Reset();
            PlayerPrefs.DeleteKey(LanguageDatabase.LanguagePreferenceKey);
            Application.dataPath = _dataPath;
            Resources.Folder = null;
            // The recursive delete removes the files written in the constructor along with their
            // folders.
            Directory.Delete(_folder, true);
        }

        // ---------------- helpers ----------------

        /// <summary>The three files, one from each source: Resources path, file under dataPath, TextAsset.</summary>
        static List<LanguageFileReference> Files()
        {
            // Each reference uses a different source. The one-language references name their
            // Language, so the database loads them only for that language.
            return new List<LanguageFileReference>
            {
                new LanguageFileReference { ResourcePath = "Lang/Texts" },
                new LanguageFileReference { ContainsOneLanguage = true, Language = SystemLanguage.English, FileRelativePath = "Lang/English.txt" },
                new LanguageFileReference { ContainsOneLanguage = true, Language = SystemLanguage.Swedish, TextAsset = (TextAsset)Resources.Load("Lang/Swedish", typeof(TextAsset)) },
            };
        }

        /// <summary>
        /// Builds a database the way a scene holds it: the fields are assigned inside BuildScene,
        /// before Awake. The setup callback runs last, so it can override the defaults, for example
        /// to force available languages or to clear the file list.
        /// </summary>
        static LanguageDatabase Database(Action<LanguageDatabase> setup = null)
        {
            LanguageDatabase db = null;
            Host.BuildScene(() =>
            {
                db = new GameObject("Languages").AddComponent<LanguageDatabase>();
                db.AvailableLanguages = new[] { SystemLanguage.English, SystemLanguage.Swedish };
                db.LanguageFiles = Files();
                if (setup != null)
                    setup(db);
            });
            return db;
        }

        static LanguageDatabase Empty(SystemLanguage language)
        {
            // Replacing the file list with an empty one leaves a database with no entries. Setting
            // Language afterwards selects which language LoadText keeps, so only LoadText calls
            // fill it.
            LanguageDatabase db = Database(d => d.LanguageFiles = new List<LanguageFileReference>());
            db.Language = language;
            return db;
        }

        /// <summary>
        /// Records each language it is notified of, in order, so tests can check both the sequence
        /// and the count of notifications.
        /// </summary>
        sealed class Recorder : ILanguageDependent
        {
            public readonly List<SystemLanguage> Heard = new List<SystemLanguage>();

            public void OnLanguageChanged(SystemLanguage language)
            {
                Heard.Add(language);
            }
        }

        static Font NewFont(string name)
        {
            // The material is named after the font so a test can check that the renderer's
            // sharedMaterial came from the chosen font.
            return new Font { name = name, material = new Material((Shader)null) { name = name } };
        }

        /// <summary>
        /// Builds a font entry with a Body group at the given size and a Title group at twice that
        /// size; the languages in also share this entry. For example, size 20 gives Title 40 and
        /// size 30 gives Title 60.
        /// </summary>
        static LanguageFontCollector.LanguageFont LanguageFont(SystemLanguage language, Font font, int size, params SystemLanguage[] also)
        {
            return new LanguageFontCollector.LanguageFont
            {
                Language = language,
                Languages = new List<SystemLanguage>(also),
                FontGroups = new List<LanguageFontCollector.FontGroup>
                {
                    new LanguageFontCollector.FontGroup { GroupName = "Body", Font = font, FontSize = size },
                    new LanguageFontCollector.FontGroup { GroupName = "Title", Font = font, FontSize = size * 2 },
                },
            };
        }

        // ---------------- loading ----------------

        [Fact]
        public void AwakeLoadsBothFormsFromEverySource()
        {
            LanguageDatabase db = Database();
            // Toggling enabled off and on must leave db registered as Current and its entries
            // intact.
            db.enabled = false;
            db.enabled = true;

            Assert.Same(db, LanguageDatabase.Current);
            Assert.Equal("Hello", LanguageDatabase.GetText("Hello"));
            Assert.Equal("Title", LanguageDatabase.GetEntry("Title").Content);
            // Scale 2 comes from the English part of the inline Title entry in the multi-language
            // file.
            Assert.Equal(2f, LanguageDatabase.GetEntry("Title").Scale);
            Assert.Equal("Okay", db.TryGetText("Ok"));
            Assert.Equal(1.5f, db.TryFindEntry("Ok").Scale);
            // trim=0 keeps the spaces around the content.
            Assert.Equal(" a b ", db.TryFindEntry("Spaced").Content);
            // The Swedish one-language file is not loaded for English.
            Assert.Null(db.TryFindEntry("Ja"));
            // A missing id yields an empty string from GetText, while TryGetText returns the
            // fallback it is given.
            Assert.Equal(string.Empty, LanguageDatabase.GetText("Missing"));
            Assert.Equal("fallback", db.TryGetText("Missing", "fallback"));
            Assert.Empty(Host.Exceptions);
        }

        // ---------------- choosing the language ----------------

        [Fact]
        public void SavedLanguageWinsOverTheDevice()
        {
            // The saved preference is Swedish while the device is English, so the saved choice
            // must decide the language.
            PlayerPrefs.SetInt(LanguageDatabase.LanguagePreferenceKey, (int)SystemLanguage.Swedish);

            LanguageDatabase db = Database();

            Assert.Equal(SystemLanguage.Swedish, LanguageDatabase.CurrentLanguage);
            Assert.Equal("Swedish", LanguageDatabase.CurrentLanguageString);
            Assert.Equal("Hej", LanguageDatabase.GetText("Hello"));
            Assert.Equal("Ja!", LanguageDatabase.GetText("Ja"));
            // Ok exists only in the English one-language file, so it is absent in Swedish.
            Assert.Equal(string.Empty, LanguageDatabase.GetText("Ok"));
        }

        [Fact]
        public void DeviceLanguageIsForcedToAnAvailableOne()
        {
            // German is not among the available languages set by Database().
            Application.systemLanguage = SystemLanguage.German;

            LanguageDatabase free = Database();
            // Without forcing, the device language is kept even though it is not available, and
            // nothing is saved.
            Assert.Equal(SystemLanguage.German, free.Language);
            Assert.False(PlayerPrefs.HasKey(LanguageDatabase.LanguagePreferenceKey));
            // Clears the first scene so the second database is built from a clean Host.
            Host.Reset();

            LanguageDatabase forced = Database(d => d.ForceToAvailableLanugages = true);
            // With forcing, the language comes out as English and is saved as the preference, so
            // English texts load.
            Assert.Equal(SystemLanguage.English, forced.Language);
            Assert.Equal((int)SystemLanguage.English, PlayerPrefs.GetInt(LanguageDatabase.LanguagePreferenceKey));
            Assert.Equal("Hello", LanguageDatabase.GetText("Hello"));
        }

        [Fact]
        public void SettingTheLanguageSavesReloadsAndTellsListeners()
        {
            LanguageDatabase db = Database();
            var recorder = new Recorder();
            db.Listeners.Add(recorder);

            // Setting the static CurrentLanguage saves the preference, reloads the files for
            // Swedish and notifies the listeners once.
            LanguageDatabase.CurrentLanguage = SystemLanguage.Swedish;

            Assert.Equal((int)SystemLanguage.Swedish, PlayerPrefs.GetInt(LanguageDatabase.LanguagePreferenceKey));
            Assert.Equal("Hej", LanguageDatabase.GetText("Hello"));
            Assert.Equal("Titel", LanguageDatabase.GetText("Title"));
            // Scale 3 is the Swedish part of the inline Title entry.
            Assert.Equal(3f, LanguageDatabase.GetEntry("Title").Scale);
            Assert.Equal(string.Empty, LanguageDatabase.GetText("Ok"));
            Assert.Equal(new[] { SystemLanguage.Swedish }, recorder.Heard);

            // The same language again changes nothing.
            LanguageDatabase.CurrentLanguage = SystemLanguage.Swedish;
            // Setting the language it already has sends no second notification.
            Assert.Single(recorder.Heard);

            // Reverting to the default gives English, which adds a notification and reloads the
            // English texts.
            db.RevertToDefaultLanguage();
            Assert.Equal("Hello", LanguageDatabase.GetText("Hello"));

            Application.systemLanguage = SystemLanguage.Swedish;
            // The device language now being Swedish, reverting to it switches back. The full
            // record shows one notification for each real change.
            db.RevertToDeviceLanguage();
            Assert.Equal("Hej", LanguageDatabase.GetText("Hello"));
            Assert.Equal(new[] { SystemLanguage.Swedish, SystemLanguage.English, SystemLanguage.Swedish }, recorder.Heard);
        }

        // ---------------- language-dependent components ----------------

        [Fact]
        public void TextMeshFollowsTheLanguageWithItsFont()
        {
            Font english = NewFont("EnglishFont");
            Font swedish = NewFont("SwedishFont");
            TextMesh text = null;
            // This scene sets no AvailableLanguages; a font collector and a text mesh label bound
            // to the Title entry and the Title font group are added.
            Host.BuildScene(() =>
            {
                LanguageDatabase db = new GameObject("Languages").AddComponent<LanguageDatabase>();
                db.LanguageFiles = Files();
                LanguageFontCollector fonts = new GameObject("Fonts").AddComponent<LanguageFontCollector>();
                fonts.DefaultFont = LanguageFont(SystemLanguage.English, english, 20);
                fonts.Fonts = new List<LanguageFontCollector.LanguageFont> { LanguageFont(SystemLanguage.Swedish, swedish, 30) };
                var go = new GameObject("Label");
                text = go.AddComponent<TextMesh>();
                text.characterSize = 0.5f;
                go.AddComponent<MeshRenderer>();
                TextMeshLanguageDependent label = go.AddComponent<TextMeshLanguageDependent>();
                label.EntryID = "Title";
                label.FontGroup = "Title";
            });
            // One frame lets the label apply its text, scale and font for the starting language.
            Host.Frame();

            Assert.Equal("Title", text.text);
            // The base characterSize of 0.5 times the English Scale of 2 gives 1. After the
            // switch, 0.5 times the Swedish 3 gives 1.5, not 1 times 3, so the scale multiplies
            // the starting size rather than the current one.
            Assert.Equal(1f, text.characterSize);
            Assert.Same(english, text.font);
            // The Title group is twice the base size: 20 × 2 = 40 for English, 30 × 2 = 60 for
            // Swedish.
            Assert.Equal(40, text.fontSize);
            Assert.Same(english.material, text.GetComponent<MeshRenderer>().sharedMaterial);

            LanguageDatabase.CurrentLanguage = SystemLanguage.Swedish;

            Assert.Equal("Titel", text.text);
            Assert.Equal(1.5f, text.characterSize);
            Assert.Same(swedish, text.font);
            Assert.Equal(60, text.fontSize);
            Assert.Empty(Host.Exceptions);
        }

        [Fact]
        public void PlatformEntryIsUsedOnItsPlatform()
        {
            TextMeshLanguagePlatformDependent label = null;
            Host.BuildScene(() =>
            {
                LanguageDatabase db = new GameObject("Languages").AddComponent<LanguageDatabase>();
                db.LanguageFiles = Files();
                var go = new GameObject("Label");
                go.AddComponent<TextMesh>();
                go.AddComponent<MeshRenderer>();
                label = go.AddComponent<TextMeshLanguagePlatformDependent>();
                // Turning font dependence off lets the label work without a font collector in the
                // scene.
                label.FontDependent = false;
                label.EntryID = "Hello";
                // On Android the label should show the Ok entry instead of its default Hello.
                label.Entries = new[] { new TextMeshLanguagePlatformDependent.Entry { Platform = RuntimePlatform.Android, Id = "Ok" } };
            });
            Host.Frame();
            TextMesh text = label.GetComponent<TextMesh>();

            Assert.Equal("Hello", text.text);
            Assert.Equal("Hello", label.GetText());

            Application.platform = RuntimePlatform.Android;
            // A platform change is not a language change and sends no notification, so the text is
            // refreshed by hand.
            label.UpdateText();

            Assert.Equal("Okay", text.text);
            // Ok's Scale of 1.5 reaches the mesh's character size together with its text.
            Assert.Equal(1.5f, text.characterSize);
            Assert.Equal("Okay", label.GetText());
        }

        /// <summary>A sprite that notes the types it is set to (the atlas side is the sprites' own tests).</summary>
        sealed class TypeNotingSprite : Rapid.Sprites.Sprite
        {
            public readonly List<string> Types = new List<string>();

            public override bool SetType(string type)
            {
                // Returning true reports the type as applied; the list keeps the order of calls.
                Types.Add(type);
                return true;
            }
        }

        [Fact]
        public void SpriteTakesTheTypeOfTheLanguage()
        {
            TypeNotingSprite sprite = null;
            Host.BuildScene(() =>
            {
                LanguageDatabase db = new GameObject("Languages").AddComponent<LanguageDatabase>();
                db.LanguageFiles = Files();
                var go = new GameObject("Flag");
                sprite = go.AddComponent<TypeNotingSprite>();
                SpriteLanguageDependent flag = go.AddComponent<SpriteLanguageDependent>();
                // There is no English entry, so the first frame falls back to the default sprite
                // type; the Swedish entry applies after the switch.
                flag.DefaultSprite = "FlagDefault";
                flag.Entries = new List<LanguageValueKey> { new LanguageValueKey { Language = SystemLanguage.Swedish, Value = "FlagSwedish" } };
            });
            Host.Frame();

            LanguageDatabase.CurrentLanguage = SystemLanguage.Swedish;

            // Exactly two calls: one for the first frame and one for the language change.
            Assert.Equal(new[] { "FlagDefault", "FlagSwedish" }, sprite.Types);
            Assert.Empty(Host.Exceptions);
        }

        // ---------------- fonts by language ----------------

        [Fact]
        public void FontCollectorPicksTheFontOfTheLanguage()
        {
            Font english = NewFont("EnglishFont");
            Font nordic = NewFont("NordicFont");
            LanguageFontCollector fonts = null;
            Host.BuildScene(() =>
            {
                LanguageDatabase db = new GameObject("Languages").AddComponent<LanguageDatabase>();
                db.LanguageFiles = Files();
                fonts = new GameObject("Fonts").AddComponent<LanguageFontCollector>();
                fonts.DefaultFont = LanguageFont(SystemLanguage.English, english, 20);
                // The Swedish font also lists Norwegian and Danish, so those languages share it.
                fonts.Fonts = new List<LanguageFontCollector.LanguageFont>
                {
                    LanguageFont(SystemLanguage.Swedish, nordic, 30, SystemLanguage.Norwegian, SystemLanguage.Danish),
                };
            });
            Host.Frame();
            // Toggling the collector off and on must leave it registered as Current.
            fonts.enabled = false;
            fonts.enabled = true;

            Assert.Same(fonts, LanguageFontCollector.Current);
            Assert.Same(english, fonts.CurrentFont.Find("Body").Font);

            // Danish has no font entry of its own, only the also list of the Swedish one, so the
            // collector must choose the nordic font.
            LanguageDatabase.CurrentLanguage = SystemLanguage.Danish;

            LanguageFontCollector.LanguageFont font = fonts.CurrentFont;
            Assert.Same(nordic, font.Find("Body").Font);
            // Title is 30 × 2 = 60.
            Assert.Equal(60, font.Find("Title").FontSize);
            // Both a null name and an unknown name fall back to Body, the group listed first in
            // the helper.
            Assert.Equal("Body", font.Find(null).GroupName);
            Assert.Equal("Body", font.Find("Unknown").GroupName);
        }

        // ---------------- entries from xml ----------------

        [Fact]
        public void EntriesLoadFromXml()
        {
            var xml = new XmlCollection();
            // Each language is a child element of the entry element, and Scale is an attribute on
            // the language element.
            xml.LoadData("<Texts>\n  <Hello>\n    <English Scale=\"2\">Hi</English>\n    <Swedish>Hej</Swedish>\n  </Hello>\n  <Bye>\n    <English>Bye</English>\n    <Swedish Scale=\"1.5\">Hej då</Swedish>\n  </Bye>\n</Texts>");
            LanguageDatabase db = Empty(SystemLanguage.Swedish);

            // With the language set to Swedish, only the Swedish children become entries.
            db.LoadText(xml.Root);

            Assert.Equal("Hej", db.TryGetText("Hello"));
            Assert.Equal("Hej då", db.TryGetText("Bye"));
            Assert.Equal(1.5f, db.TryFindEntry("Bye").Scale);
            // Loading the same root a second time throws, because its ids are already in the
            // database.
            Assert.Throws<Exception>(() => db.LoadText(xml.Root));

            db.Language = SystemLanguage.English;
            // A TextEntry built from the Hello element follows the database language, now English,
            // giving "Hi" and Scale 2.
            var entry = new TextEntry(xml.Root.GetChild(0));
            Assert.Equal("Hi", entry.Content);
            Assert.Equal(2f, entry.Scale);
        }

        // ---------------- the text parser ----------------

        [Fact]
        public void KeyParamsInAMultiLanguageFileStillChooseTheLanguage()
        {
            LanguageDatabase db = Empty(SystemLanguage.Swedish);

            // The [Scale=2] and [OneLine=0] groups come after the key and before the language
            // blocks. They must not stop the parser from finding Swedish, and the key's Scale must
            // reach the entry.
            db.LoadText("Languages=2\nTitle[Scale=2][OneLine=0] { English{ Title } Swedish{ Titel } }\nNext { English{ Next } Swedish{ Nästa } }\n");

            Assert.Equal("Titel", db.TryGetText("Title"));
            Assert.Equal(2f, db.TryFindEntry("Title").Scale);
            Assert.Equal("Nästa", db.TryGetText("Next"));
        }

        [Fact]
        public void EveryParamGroupOfALanguageIsRead()
        {
            LanguageDatabase db = Empty(SystemLanguage.Swedish);

            // Each language has two parameter groups. The trim=0 spaces in " Titel " and Scale 3
            // show that the parser reads the second group as well as the first.
            db.LoadText("Languages=2\nTitle { English[Scale=2][trim=0]{ Title } Swedish[Scale=3][trim=0]{ Titel } }\n");

            Assert.Equal(" Titel ", db.TryGetText("Title"));
            Assert.Equal(3f, db.TryFindEntry("Title").Scale);
        }

        [Fact]
        public void EntryWithoutTheLanguageIsLeftOutAlone()
        {
            LanguageDatabase db = Empty(SystemLanguage.Swedish);

            // OnlyEnglish has no Swedish block, so it gives no entry, and the parser must still
            // read the Both entry that follows.
            db.LoadText("Languages=2\nOnlyEnglish[trim=0] { English{ Hi } }\nBoth { English{ Bye } Swedish{ Hej då } }\n");

            Assert.Null(db.TryFindEntry("OnlyEnglish"));
            Assert.Equal("Hej då", db.TryGetText("Both"));
        }

        [Fact]
        public void AnEntryWithoutAKeyNameFailsTheLoad()
        {
            LanguageDatabase db = Empty(SystemLanguage.English);

            // The third line starts with a parameter group and has no key, so the load stops
            // there.
            var error = Assert.Throws<Exception>(() => db.LoadText("Languages=1\nHello{ Hi }\n[Scale=2] {English \"Hello\"}\n"));

            Assert.Equal("Missing key name at [line 3, column 1]", error.Message);
        }

        [Fact]
        public void ScaleReadsTheSameInEveryCulture()
        {
            LanguageDatabase db = Empty(SystemLanguage.English);
            CultureInfo culture = CultureInfo.CurrentCulture;
            try
            {
                // sv-SE writes decimals with a comma, so "1.5" reads as 1.5 only if the parser
                // does not depend on the current culture.
                CultureInfo.CurrentCulture = new CultureInfo("sv-SE");
                db.LoadText("Languages=1\nHalf[Scale=1.5]{ x }\n");
            }
            finally
            {
                // Restoring the culture in finally keeps a failed load from leaking sv-SE into
                // other tests.
                CultureInfo.CurrentCulture = culture;
            }

            Assert.Equal(1.5f, db.TryFindEntry("Half").Scale);
        }
    }
}

/*
 * Drives the menu level by tapping objects by name, then reads back the host's message log, scene
 * objects and saved preferences. The menu's fades, timers and movie calls happen over frames
 * rather than at once, so WaitFor and ButtonsBack step frames until a condition holds. Unlock
 * opens the parental gate and answers it by turning each shown word into its index in Words.
 * Restart resets the host and runs Program.Setup again. This is how a newly written movie file or
 * saved preference takes effect. MoviePath gives the local file name that the movie controls play
 * from.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Example;
using Rapid.Sprites;
using Rapid.Unity.Localization;
using Rapid.Unity.Tools;
using UnityEngine;
using Xunit;
using ZalteVio;

namespace Game.Tests
{
    /// <summary>
    /// The menu (level 0) as the example builds it, driven by taps: games, movies, the parental gate,
    /// the app info panel, languages, links, music and the scene helpers. Frames last their real time
    /// (the Rapid clock behind the menu's fades and timers reads real time).
    /// </summary>
    public class MenuTests : AppTest
    {
        /// <summary>
        /// Words[i] is the English word for digit i, so Array.IndexOf maps a shown word back to the
        /// digit button to tap. A word not in the list gives -1.
        /// </summary>
        static readonly string[] Words = { "zero", "one", "two", "three", "four", "five", "six", "seven", "eight", "nine" };

        public MenuTests() : base(true)
        {
            Program.Setup();
        }

        // ---------------- helpers ----------------

        static MenuReceiver Menu
        {
            // The lookup runs on every get, so after Restart or a level load it returns the
            // current scene's MenuReceiver, or null if there is none.
            get { return (MenuReceiver)UnityEngine.Object.FindObjectOfType(typeof(MenuReceiver)); }
        }

        static GameObject Find(string name)
        {
            // First throws if no loaded object has that name.
            return (GameObject)UnityEngine.Object.FindObjectsOfType(typeof(GameObject)).First(o => o.name == name);
        }

        static void Tap(string name)
        {
            // A zero-length drag at the point Pointer.Target finds for the name acts as the tap.
            Pointer.Drag(Pointer.Target(new[] { name }, 0, 1), Vector2.zero);
        }

        /// <summary>Frames until the condition holds (or the seconds run out); true if it holds.</summary>
        static bool WaitFor(Func<bool> condition, float seconds = 3f)
        {
            // The condition is checked before each frame, with 1/60 s added per frame, so the
            // default 3 s allows about 180 frames. The final check is returned, so a condition
            // that turns true on the last frame still counts.
            for (float t = 0f; t < seconds && !condition(); t += 1f / 60f)
                Host.Frame();
            return condition();
        }

        /// <summary>Frames until the menu's buttons take taps again.</summary>
        static bool ButtonsBack()
        {
            // The info balloon's Button.enabled serves as the sign that the menu takes taps again.
            return WaitFor(() => GameObject.Find("Info_Balloon").GetComponent<Rapid.Unity.Gui.Button>().enabled);
        }

        static bool Logged(string line)
        {
            // Matches the whole log line exactly, not a substring.
            return Host.Messages.Contains(line);
        }

        static int Count(string line)
        {
            return Host.Messages.Count(m => m == line);
        }

        /// <summary>Opens the parental gate and taps the digits it names.</summary>
        static void Unlock()
        {
            Tap("Info_Balloon");
            Program.Wait(0.5f);
            // Taps the digit button for each name field, in field order, so the gate sees the
            // digits in the order it asked for them.
            foreach (TextMesh word in ParentLockedPopup.Instance.CodeNameFields)
                Tap(Array.IndexOf(Words, word.text).ToString());
            // The half-second wait comes before the caller checks whether the app menu opened.
            Program.Wait(0.5f);
        }

        /// <summary>The program started again (same data folder): level 0 loads anew.</summary>
        static void Restart()
        {
            // Files under Root and PlayerPrefs survive the reset. The movie, purchase and language
            // tests rely on this.
            Host.Reset();
            Program.Setup();
        }

        string MoviePath(string id, string language = "English")
        {
            // The result has the form <persistent folder>/id_language_720P.mp4, which is the same
            // file name the streamed URL ends with.
            return Path.Combine(Root, "persistent") + "/" + id + "_" + language + "_720P.mp4";
        }

        // ---------------- 1. games ----------------

        [Fact]
        public void EachGameButtonPressesShowsLoadingAndLoadsItsLevel()
        {
            // Each pair is a menu button and the level name it should load.
            var games = new[]
            {
                new[] { "Menu_Balloons", "BalloonPop" }, new[] { "Menu_Shapes", "PutThingInThing" }, new[] { "Menu_Paint", "Paint" },
                new[] { "Menu_CalamityCharacter", "MusicPanel" }, new[] { "Menu_FionaCharacter", "TalkingTom" },
            };
            foreach (string[] game in games)
            {
                GameObject button = GameObject.Find(game[0]);
                Tap(game[0]);
                // Right after the tap, the button has scaled below 0.99 and the loading text
                // shows, before any level has loaded.
                Assert.True(button.transform.localScale.x < 0.99f, game[0] + " plays the press animation");
                Assert.Equal("Loading...", GameObject.Find("LoadingText").GetComponent<TextMesh>().text);
                // The load comes some frames after the tap, hence the wait for the logged
                // LoadLevel line.
                Assert.True(WaitFor(() => Logged("LoadLevel: " + game[1])), game[1]);
                Assert.Equal(game[1], Host.LoadedLevelName);
                // Loading the menu again and running one frame brings the next button back before
                // it is tapped.
                Host.LoadLevel("Menu");
                Host.Frame();
            }
            // Each of the five presses plays the click exactly once.
            Assert.Equal(5, Count("audio play ButtonClick on Menu"));

            // Back from a game with its back button, the menu takes taps (the tap does not reach it).
            Tap("Menu_Balloons");
            Assert.True(WaitFor(() => Host.LoadedLevelName == "BalloonPop"));
            Program.Wait(0.2f);
            Tap("BackButton");
            Assert.Equal("Menu", Host.LoadedLevelName);
            // The gate would be open if the back tap had also reached the menu's info balloon.
            Assert.False(ParentLockedPopup.Instance.Active);
            Tap("Menu_Shapes");
            Assert.True(WaitFor(() => Host.LoadedLevelName == "PutThingInThing"));
            Assert.Empty(Host.Exceptions);
        }

        // ---------------- 2. movie autoplay ----------------

        [Fact]
        public void PaulieCountsDownPlaysEachMovieSlidesAndStops()
        {
            MenuReceiver menu = Menu;
            Tap("Menu_PaulieCharacter");
            // Tapping the character starts autoplay: the next-movie panel appears and the game
            // buttons are disabled while it runs.
            Assert.True(WaitFor(() => menu.NextMovieObj.activeInHierarchy));
            Assert.Equal("About Paulie", menu.MovieText.GetComponent<TextMesh>().text);
            Assert.False(GameObject.Find("Menu_Balloons").GetComponent<Rapid.Unity.Gui.Button>().enabled);

            string url = "play movie http://" + Program.Server + "/movies/Toddler01_English_720P.mp4 (Full, AspectFit)";
            // Allows up to 7 s for the countdown. No local file was written, so the first movie is
            // streamed from Program.Server.
            Assert.True(WaitFor(() => Logged(url), 7f));
            // The next-up icons slide: the queue moves to Fiona and the icons go back to their slots.
            Assert.True(WaitFor(() => menu.MovieId == 1 && !menu.Slide));
            // After the slide, the two icons are back at x = 0 and x = 250.
            Assert.Equal(0f, menu.NextMovieSprite.transform.localPosition.x);
            Assert.Equal(250f, menu.NextNextMovieSprite.transform.localPosition.x);
            Assert.Equal("About Fiona", menu.MovieText.GetComponent<TextMesh>().text);

            // btn_next moves on to movie 2. btn_stop then hides the panel, gives the buttons back
            // and resets MovieId to 0.
            Tap("btn_next");
            Assert.True(WaitFor(() => menu.MovieId == 2 && !menu.Slide));
            Tap("btn_stop");
            Assert.True(WaitFor(() => !menu.NextMovieObj.activeSelf));
            Assert.True(ButtonsBack());
            Assert.Equal(0, menu.MovieId);

            Tap("Menu_PaulieCharacter");
            // Started again, autoplay shows the Cancell button. Tapping it turns Loop off and sets
            // LoopTimmer back to 5 s.
            Assert.True(WaitFor(() => menu.Loop && GameObject.Find("Cancell") != null));
            Tap("Cancell");
            Assert.False(menu.Loop);
            Assert.Equal(5f, menu.LoopTimmer);
            Assert.Empty(Host.Exceptions);
        }

        // ---------------- 3. one movie ----------------

        [Fact]
        public void MovieControlPlaysTheLocalFileOrStreamsThenDownloadsAFreeMovie()
        {
            File.WriteAllBytes(MoviePath("Toddler01"), new byte[0]);
            Restart();
            Tap("Movie:Toddler01");
            // The menu music stops as the movie starts.
            Assert.Contains("audio stop MenuMusic on MenuMusic", Host.Messages);
            Assert.True(WaitFor(() => Logged("play movie file://" + MoviePath("Toddler01") + " (Full, AspectFit)")));
            // The music comes back after the movie.
            Assert.True(WaitFor(() => Count("audio play MenuMusic on MenuMusic (loop)") == 2));

            // With the file gone, each of the first three taps streams the movie, and the count is
            // saved under "<id>_streamed".
            File.Delete(MoviePath("Toddler01"));
            Restart();
            string stream = "play movie http://" + Program.Server + "/movies/Toddler01_English_720P.mp4 (Full, AspectFit)";
            for (int i = 1; i <= 3; i++)
            {
                Tap("Movie:Toddler01");
                Assert.True(WaitFor(() => Count(stream) == i));
                Program.Wait(0.2f);
            }
            Assert.Equal(3, PlayerPrefs.GetInt("Toddler01_streamed"));
            // The fourth time it downloads (no server here: the error popup says so).
            Tap("Movie:Toddler01");
            // The fourth tap plays the queue sound instead of a fourth stream. The stream count
            // stays at 3, and with no server answering, the error popup shows the NoServer text.
            Assert.True(WaitFor(() => Logged("audio play Queue on Sound_Queue_1")));
            Assert.Equal(3, Count(stream));
            Assert.Equal(LanguageDatabase.GetText("NoServer"), PopupDialog.ErrorInstance.Text.text);
            Assert.True(PopupDialog.ErrorInstance.Active);
            Assert.Empty(Host.Exceptions);
        }

        [Fact]
        public void FreeStreamingMoviesStreamLockedOnesPlayOnlyWhenBought()
        {
            // Toddler02 streams. Toddler03 is locked and unbought, so a second after its tap there
            // is no movie line for it at all.
            Tap("Movie:Toddler02");
            Program.Wait(1f);
            Tap("Movie:Toddler03");
            Program.Wait(1f);
            Assert.Single(Host.Messages, m => m.StartsWith("play movie http://" + Program.Server + "/movies/Toddler02_English_720P.mp4"));
            Assert.DoesNotContain(Host.Messages, m => m.Contains("Toddler03_English"));

            // A saved value of 1 under the movie's id marks it as bought, and Restart makes the
            // menu read it.
            PlayerPrefs.SetInt("Toddler03", 1);
            Restart();
            // A control named in lower case plays too.
            GameObject.Find("Movie:Toddler03").name = "movie:Toddler03";
            Tap("movie:Toddler03");
            Assert.True(WaitFor(() => Logged("play movie http://" + Program.Server + "/movies/Toddler03_English_720P.mp4 (Full, AspectFit)")));
            Assert.Empty(Host.Exceptions);
        }

        // ---------------- 4. parental gate ----------------

        [Fact]
        public void ParentalGateOpensTheAppMenuOnlyForTheRightDigits()
        {
            MenuReceiver menu = Menu;
            Tap("Info_Balloon");
            Program.Wait(0.5f);
            TextMesh[] names = ParentLockedPopup.Instance.CodeNameFields;
            // Every name field shows one of the ten digit words.
            Assert.All(names, n => Assert.Contains(n.text, Words));
            int first = Array.IndexOf(Words, names[0].text);
            // (first + 1) % 10 always differs from the asked digit (nine gives 0). So a single
            // wrong tap fails the gate: Fail plays, the popup closes and the app menu stays shut.
            Tap(((first + 1) % 10).ToString());
            Assert.Contains("audio play Fail on Sound_Fail_1", Host.Messages);
            Assert.True(WaitFor(() => !ParentLockedPopup.Instance.Active));
            Assert.False(menu.AppMenu.activeSelf);

            // The buttons must be back after each close before the gate is opened again.
            Assert.True(ButtonsBack());
            Tap("Info_Balloon");
            Program.Wait(0.5f);
            // The close button also cancels the gate.
            Tap("close");
            Assert.True(WaitFor(() => !ParentLockedPopup.Instance.Active));
            Assert.True(ButtonsBack());

            // A tap outside the window, once the fade is in, cancels.
            Tap("Info_Balloon");
            Program.Wait(0.5f);
            // The point (20, 20) pixels from the bottom-left corner lies outside the popup window.
            Pointer.Drag(new Vector2(20f, 20f), Vector2.zero);
            Assert.True(WaitFor(() => !ParentLockedPopup.Instance.Active));
            Assert.False(menu.AppMenu.activeSelf);

            Assert.True(ButtonsBack());
            // The right digits open the app menu and play Unlock. HitMask returns to -1, which has
            // every layer bit set.
            Unlock();
            Assert.True(menu.AppMenu.activeSelf);
            Assert.Contains("audio play Unlock on Sound_Unlock_1", Host.Messages);
            Assert.Equal(-1, Rapid.Unity.Gui.Control.HitMask);
            Assert.Empty(Host.Exceptions);
        }

        [Fact]
        public void ParentalGateDrawsEveryDigit()
        {
            // With a fixed seed, the 60 draws are the same on every run. Across them, the set of
            // shown words must equal all ten Words, with no other text.
            UnityEngine.Random.seed = 7;
            var drawn = new HashSet<string>();
            for (int i = 0; i < 60; i++)
            {
                ParentLockedPopup.Instance.SetActive(true);
                foreach (TextMesh name in ParentLockedPopup.Instance.CodeNameFields)
                    drawn.Add(name.text);
            }
            Assert.Equal(Words.OrderBy(w => w), drawn.OrderBy(w => w));
        }

        // ---------------- 5. app info panel ----------------

        [Fact]
        public void AppPanelTabsScrollsAndOpensStoreLinks()
        {
            Unlock();
            AppScript app = Menu.AppMenu.GetComponent<AppScript>();
            // The More apps tab shows its part and hides App-info Part.
            Tap("More apps text");
            Assert.True(Find("More Apps Part").activeSelf);
            Assert.False(app.transform.FindChild("App-info Part").gameObject.activeSelf);
            Assert.Equal("Book app", app.AppInfo[1].transform.FindChild("AppName").GetComponent<TextMesh>().text);

            // DownArrow sets CurrentId to 1 and moves the slider from 1.5 to -1.5. The first entry
            // moves up to 2.75 + 3.9.
            Tap("DownArrow");
            Assert.Equal(1, app.CurrentId);
            Assert.Equal(-1.5f, app.Slider.localPosition.y, 3);
            Assert.Equal(2.75f + 3.9f, app.AppInfo[0].transform.localPosition.y, 3);
            Tap("UpArrow");
            Assert.Equal(0, app.CurrentId);
            Assert.Equal(1.5f, app.Slider.localPosition.y, 3);
            // Back at the top, entry i sits at 2.75 - 3.875 * i, which gives 2.75, -1.125, -5 and
            // -8.875.
            for (int i = 0; i < 4; i++)
                Assert.Equal(2.75f - 3.875f * i, app.AppInfo[i].transform.localPosition.y, 3);

            // The drag area moves the slider against the finger by the world distance it moved (here
            // on a screen of twice the pixels), the scroll bar to the finger.
            Screen.width = 2048;
            Screen.height = 1536;
            // A 40 px upward drag on this screen moves the slider from 1.5 to 1, which is 0.5
            // world units. The first entry moves up by 0.5 * 1.3.
            Pointer.Drag(Pointer.ScreenPoint(Find("Backside")), new Vector2(0f, 40f));
            Assert.Equal(1f, app.Slider.localPosition.y, 3);
            Assert.Equal(2.75f + 0.5f * 1.3f, app.AppInfo[0].transform.localPosition.y, 3);
            Vector2 bar = Pointer.ScreenPoint(Find("ScrollBar"));
            // Dragging the bar 300 px down leaves the slider at -1.5, the same value DownArrow
            // gives.
            Pointer.Drag(bar, new Vector2(0f, -300f));
            Assert.Equal(-1.5f, app.Slider.localPosition.y, 3);

            // A control named link:<target> opens the text after the prefix as a URL.
            Tap("link:https://play.google.com/store/apps/details?id=com.zaltevio.HeroesBook&hl=en");
            Assert.Contains("open url https://play.google.com/store/apps/details?id=com.zaltevio.HeroesBook&hl=en", Host.Messages);
            Tap("App-info text");
            Assert.True(Find("App-info Part").activeSelf);
            // The info close button hides the whole app menu, not just the tab.
            Tap("btn_info_close");
            Assert.False(Menu.AppMenu.activeSelf);
            Assert.True(ButtonsBack());
            Assert.Empty(Host.Exceptions);
        }

        // ---------------- 6. language ----------------

        [Fact]
        public void LanguageButtonSwitchesTextsLogoAndMoviesAndIsSaved()
        {
            // A local English file for the first movie makes Movies[0].Local true before the
            // switch.
            File.WriteAllBytes(MoviePath("Toddler01"), new byte[0]);
            Restart();
            MenuReceiver menu = Menu;
            Assert.True(menu.MoviePlayer.Movies[0].Local);
            Unlock();
            Tap("Swedish");

            // The language is saved as the SystemLanguage enum's int, under LanguagePreferenceKey.
            Assert.Equal((int)SystemLanguage.Swedish, PlayerPrefs.GetInt(LanguageDatabase.LanguagePreferenceKey));
            Assert.Equal("LogoSwedish", menu.Logo.GetComponent<SpriteRenderer>().sprite.name);
            Assert.Equal("Om den här appen", Find("AppInfoTitle").GetComponent<TextMesh>().text);
            Assert.Equal("Utgivare:", Find("Publisher").GetComponent<TextMesh>().text);
            Assert.Equal("Film-app", menu.AppMenu.GetComponent<AppScript>().AppInfo[0].transform.FindChild("AppName").GetComponent<TextMesh>().text);
            ChangeLanguage swedish = Find("Swedish").GetComponent<ChangeLanguage>();
            // Swedish sets the stop text's character size to 4, shows the Swedish cancel text
            // instead of the English one and greys the English button.
            Assert.Equal(4f, swedish.StoppText.GetComponent<TextMesh>().characterSize);
            Assert.True(swedish.CancellDownloadTextSV.activeSelf);
            Assert.False(swedish.CancellDownloadTextEN.activeSelf);
            Assert.Equal(new Color(0.7f, 0.7f, 0.7f, 1f), Find("English").GetComponent<SpriteRenderer>().color);
            // The English download is not the Swedish movie.
            Assert.False(menu.MoviePlayer.Movies[0].Local);

            // After a restart the saved language is read back, so even the loading text of a game
            // press comes out in Swedish.
            Restart();
            Assert.Equal("Swedish", LanguageDatabase.CurrentLanguageString);
            // The scene starts with only the cancel text of the saved language shown.
            Transform cancel = Menu.DownlaodCancellButton.transform;
            Assert.True(cancel.FindChild("CancelSV").gameObject.activeSelf);
            Assert.False(cancel.FindChild("CancelEN").gameObject.activeSelf);
            Tap("Menu_Paint");
            Assert.Equal("Laddar...", GameObject.Find("LoadingText").GetComponent<TextMesh>().text);
            Assert.Empty(Host.Exceptions);
        }

        // ---------------- 7. links ----------------

        [Fact]
        public void LinksOpenWithEnglishSuffixUnlessSwedishAndMailAsIs()
        {
            Unlock();
            Tap("link:https://www.example.com/zaltevio");
            Tap("link:mailto:info@example.com");
            Tap("Swedish");
            Tap("link:https://www.example.com/zaltevio");
            // Only the web link gets "/en" appended, and only while the language is English. The
            // mailto link passes unchanged, and after the switch to Swedish the web link opens
            // with no suffix.
            Assert.Equal(new[] { "open url https://www.example.com/zaltevio/en", "open url mailto:info@example.com", "open url https://www.example.com/zaltevio" },
                Host.Messages.Where(m => m.StartsWith("open url")));
            Assert.Empty(Host.Exceptions);
        }

        // ---------------- 8. music and scene helpers ----------------

        [Fact]
        public void MenuMusicStopsWhenAnotherLevelLoads()
        {
            Assert.Contains("audio play MenuMusic on MenuMusic (loop)", Host.Messages);
            AudioSource music = Find("MenuMusic").GetComponent<AudioSource>();
            Tap("Menu_Balloons");
            Assert.True(WaitFor(() => Logged("LoadLevel: BalloonPop")));
            // One frame after the load, the music is stopped but its AudioSource still exists,
            // while no AudioScript is left in the scene.
            Host.Frame();
            Assert.Contains("audio stop MenuMusic on MenuMusic", Host.Messages);
            Assert.False(music.isPlaying);
            Assert.True(music != null);
            Assert.Null(UnityEngine.Object.FindObjectOfType(typeof(AudioScript)));
            Assert.Empty(Host.Exceptions);
        }

        [Fact]
        public void SceneHelpersPlaceColourLoadAndDraw()
        {
            // CameraRelative: the info balloon at the top right corner, its pixel offset scaled by
            // the view height (2 * orthographicSize) / pixelHeight.
            Assert.Equal(new Vector2(452f, 324f), (Vector2)Menu.InfoBalloon.position);
            // The info balloon and the download button sit mirrored at x = ±452, both at y = 324.
            Assert.Equal(new Vector2(-452f, 324f), (Vector2)GameObject.Find("Btn_Downlaod").transform.position);

            ParentLockedPopup.Instance.SetActive(true);
            TextMeshColor title = ParentLockedPopup.Instance.transform.FindChild("Window/Title").GetComponent<TextMeshColor>();
            // The title starts with colour (0.2, 0.3, 0.6). Setting OpacityPercent to 0.5 changes
            // only alpha, so green stays 0.3.
            Assert.Equal(new Color(0.2f, 0.3f, 0.6f, 1f), title.GetComponent<MeshRenderer>().material.color);
            title.OpacityPercent = 0.5f;
            Assert.Equal(0.5f, title.GetComponent<MeshRenderer>().material.color.a);
            Assert.Equal(0.3f, title.GetComponent<MeshRenderer>().material.color.g, 3);

            // TextureResourced loaded the background and sized its quad from it.
            GameObject background = Find("Background");
            // A texture 4 pixels wide still gives a 1024 x 1024 quad, the same size CoverScreen
            // restores below.
            Material material = background.GetComponent<MeshRenderer>().material;
            Assert.Equal(4, material.mainTexture.width);
            SpriteQuad quad = background.GetComponent<SpriteQuad>();
            Assert.Equal(new Vector2(1024f, 1024f), quad.Size2);

            // AppUtils: screen sizes, covering the screen from the texture, loading and switching textures.
            Assert.Equal(new Vector2(1024f, 768f), AppUtils.ScreenSizeWorld);
            // The world view is 1024 x 768, and CoverScreen brings a 10 x 10 quad back to 1024 x
            // 1024, which covers it.
            quad.Size2 = new Vector2(10f, 10f);
            AppUtils.CoverScreen(quad);
            Assert.Equal(new Vector2(1024f, 1024f), quad.Size2);
            // A bare material made with a null shader takes the loaded background and then the
            // blank 8 x 6 texture, the same instance.
            var other = new Material((Shader)null);
            AppUtils.LoadTexture(other, "Textures/MenuBackground");
            Assert.Equal(4, other.mainTexture.width);
            Texture2D replacement = Kit.Blank(8, 6);
            AppUtils.SwitchTexture(other, replacement);
            Assert.Same(replacement, other.mainTexture);

            // Sending OnDrawGizmos to every object must record at least one draw in the
            // background's DrawMeshInfo drawColor.
            Host.SendToAll("OnDrawGizmos");
            Assert.Contains(Host.Drawn, v => v.Color == background.GetComponent<DrawMeshInfo>().drawColor);
            Assert.Empty(Host.Exceptions);
        }
    }
}

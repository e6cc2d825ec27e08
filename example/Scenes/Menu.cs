/*
 * Builds level 0, the menu scene, in code. Scenes.Menu calls MenuScene.Build, which first makes
 * the cameras and the managers, then calls the Build helpers one after another; each makes a root
 * object, adds a behaviour and fills its fields, many of them on the shared MenuReceiver. Later
 * steps read what earlier ones stored: the receiver's fields, objects found by child name, the
 * static _appTexts, the sound collector and the scene's single pool collector. That makes the
 * order of calls in Build part of the contract. The small helpers at the end make blank art,
 * texts, panels, fades and pop animations, and set saved private fields through Kit.Set.
 */
using System;
using System.Collections.Generic;
using System.Reflection;
using Rapid;
using Rapid.Sprites;
using Rapid.Unity;
using Rapid.Unity.Behaviours;
using Rapid.Unity.Gui;
using Rapid.Unity.Localization;
using Rapid.Unity.Tools;
using UnityEngine;
using ZalteVio;
using Button = Rapid.Unity.Gui.Button;
using Sprite = UnityEngine.Sprite;

namespace Example
{
    public static partial class Scenes
    {
        /// <summary>Level 0 "Menu", the first scene the engine loads: see MenuScene.</summary>
        static void Menu()
        {
            // All of the scene's building happens in MenuScene.Build.
            MenuScene.Build();
        }
    }

    /// <summary>
    /// Level 0 "Menu" as its scene file holds it, in screen pixels (the cameras show 1024x768 world
    /// units with the origin at the centre). The managers (runtime, languages, sprites, sounds, input),
    /// the movies (player, linker, streamer), the menu (MenuReceiver with its buttons as GUI controls,
    /// the autoplay overlay, the loading screen), the parental gate, the app info panel, the popups,
    /// the download manager and the download screen. Menu buttons are on layer "Gui", popups and
    /// panels on "GuiLayer2" (drawn by a second camera, the one AppScript switches on).
    /// </summary>
    static partial class MenuScene
    {
        /// <summary>
        /// Layer indices for the menu's buttons (8) and for popups and panels (9); the popup
        /// camera's mask is built from 9.
        /// </summary>
        const int GuiLayer = 8;
        const int PopupLayer = 9;

        /// <summary>Builds the scene.</summary>
        public static void Build()
        {
            // The layers are named before any object is created, so every GameObject built below
            // already lands on a named layer.
            LayerMask.SetLayerName(GuiLayer, "Gui");
            LayerMask.SetLayerName(PopupLayer, "GuiLayer2");

            // Size 384 is half the visible height, so the view is 768 world units tall, 1024 wide
            // at 4:3, centred on the origin. A mask of -1 sets every bit, so this camera draws
            // every layer, popups included.
            Camera mainCamera = Kit.OrthoCamera("Main Camera", 384f);
            // The mask 1 << 9 is 512, so this camera draws only "GuiLayer2". Depth 1 draws it
            // after the main camera at depth 0, and it is not tagged MainCamera.
            Camera popupCamera = Kit.OrthoCamera("Popup Camera", 384f, 1 << PopupLayer, 1f, false);

            Kit.Obj("[Runtime]").AddComponent<RapidRuntime>();

            // English and Swedish are the two languages; the texts come from the language file at
            // Resources path "Languages/Texts".
            LanguageDatabase languages = Kit.Obj("Languages").AddComponent<LanguageDatabase>();
            languages.AvailableLanguages = new[] { SystemLanguage.English, SystemLanguage.Swedish };
            languages.ForceToAvailableLanugages = true;
            languages.LanguageFiles = new List<LanguageFileReference> { new LanguageFileReference { ResourcePath = "Languages/Texts" } };

            SpriteCollector sprites = Kit.Obj("[_Sprites_]").AddComponent<SpriteCollector>();
            sprites.DebugMessages = false;
            sprites.ThrowExceptions = true;
            // A setting for each of the two cameras, so sprites are handled for both the menu and
            // the popup views.
            sprites.SpriteCameraSettings = new List<SpriteCameraSetting> { new SpriteCameraSetting(mainCamera), new SpriteCameraSetting(popupCamera) };
            sprites.Atlases = new List<SpriteAtlas>
            {
                new SpriteAtlas
                {
                    // The atlas gets a blank 64x64 texture. Its frame definitions load from
                    // Resources "Sprites/MenuAtlas"; Resources.Load returns null if that asset is
                    // missing.
                    Textures = new List<TextureReference> { new TextureReference { Texture = Kit.Blank(64, 64, "MenuAtlas") } },
                    Materials = new List<Material> { new Material((Shader)null) { name = "MenuAtlas" } },
                    DefinitionFile = (TextAsset)Resources.Load("Sprites/MenuAtlas", typeof(TextAsset)),
                },
            };

            AudioEffectCollector sounds = Kit.Obj("Sounds").AddComponent<AudioEffectCollector>();
            // These six ids match the AudioReference ids used below by the parental gate ("Click",
            // "Fail", "Unlock") and the linker ("Queue", "Finished", "Failed"). "Locked" and
            // "Cancel" are added later in BuildScreens.
            foreach (string id in new[] { "Click", "Unlock", "Fail", "Queue", "Finished", "Failed" })
                sounds.SoundCollections.Add(SoundCollection(id));

            GameObject menu = Kit.Obj("Menu");
            // The layer is set before any child is made, because Kit.Obj copies the parent's layer
            // into each child at creation; every object built under the menu is therefore on
            // "Gui".
            menu.layer = GuiLayer;
            MenuReceiver receiver = menu.AddComponent<MenuReceiver>();

            InputHub input = Kit.Obj("InputHub").AddComponent<InputHub>();
            // Input goes to the menu object, the one holding the MenuReceiver.
            input.AppHandle = menu;

            // The menu music: AudioScript keeps it in level 0 only.
            GameObject music = Kit.Obj("Music");
            GameObject track = Kit.Obj("MenuMusic", music.transform);
            // A 90-second mono clip at 44100 Hz: 90 * 44100 = 3,969,000 samples. Looping makes it
            // the background track.
            AudioSource musicSource = Kit.Sound(track, "MenuMusic", 90f);
            musicSource.loop = true;
            music.AddComponent<AudioScript>().MusicTracks = new[] { track };
            // The source plays on awake, which the engine does when the scene loads.
            musicSource.Play();

            GameObject movies = Kit.Obj("Movies");
            MoviePlayer player = movies.AddComponent<MoviePlayer>();
            // The same three ids appear in MoviesScreen.Movies and in the "Movie:Toddler0N" button
            // names below.
            player.Movies = new[]
            {
                new MovieInfo { Id = "Toddler01", Free = true },
                new MovieInfo { Id = "Toddler02", Free = true, FreeStreaming = true },
                new MovieInfo { Id = "Toddler03" },
            };
            // The player holds the music source.
            player.Music = musicSource;
            MovieLinker linker = movies.AddComponent<MovieLinker>();
            linker.ServerUrl = Program.Server;
            linker.ServerMoviePath = "/movies";
            linker.QueueSound = new AudioReference { Id = "Queue" };
            linker.FinishedSound = new AudioReference { Id = "Finished" };
            linker.FailedSound = new AudioReference { Id = "Failed" };
            movies.AddComponent<FileStreamer>();

            // Build order matters. BuildMenu sets NextMovieObj, Logo and CountObject. BuildAppMenu
            // fills _appTexts. BuildDownloadScreen sets DownloadAnimator. LanguageButtons reads
            // all of these, so it must run after them.
            BuildMenu(menu, receiver, player, mainCamera);
            receiver.ParentalLock = BuildParentLock(menu, mainCamera);
            receiver.AppMenu = BuildAppMenu(menu, receiver, mainCamera, popupCamera);
            // The info screen and the app menu are one object.
            receiver.InfoScreen = receiver.AppMenu;
            // Looks up the child named "Panel" that BuildAppMenu creates and gives a Pop animator.
            // Renaming that child makes FindChild return null and the build throws here.
            receiver.InfoScreenAnim = receiver.AppMenu.transform.FindChild("Panel").GetComponent<EaseAnimator2>();
            // More negative z is nearer the cameras at z -10, so the error popup (-9.6) sits in
            // front of the plain one (-9.5).
            BuildPopup("Popup", false, -9.5f);
            BuildPopup("ErrorPopup", true, -9.6f);
            BuildDeletePopup();
            receiver.YesNoObject = BuildCloseDownloadsBox(menu);
            BuildMovieManager(receiver, movies);
            BuildDownloadScreen(receiver);
            LanguageButtons(receiver);
            BuildScreens(menu, sounds);
        }

        // ---------------- the menu ----------------

        static void BuildMenu(GameObject menu, MenuReceiver receiver, MoviePlayer player, Camera mainCamera)
        {
            Transform root = menu.transform;
            // The click sound is a 0.3-second blank clip on the menu object.
            receiver.Button = Kit.Sound(menu, "ButtonClick", 0.3f);
            receiver.MoviePlayer = player;
            receiver.CameraConvert = mainCamera;
            receiver.FadeSpeed = 2f;
            receiver.MoveSpeed = 500f;

            // The background: a quad whose texture loads from Resources, sized to it.
            GameObject background = Kit.Obj("Background", root, 0f, 0f, 10f);
            // The background sits at z 10, farthest from the cameras, behind all the menu art.
            background.AddComponent<MeshRenderer>().sharedMaterial = new Material((Shader)null) { name = "Background" };
            background.AddComponent<SpriteQuad>();
            TextureResourced texture = background.AddComponent<TextureResourced>();
            texture.ResourcesPath = "Textures/MenuBackground";
            texture.AutoLoadOnStart = true;
            texture.AutoSize = true;
            texture.SizeScale = 256f;
            background.AddComponent<DrawMeshInfo>();

            GameObject logo = Kit.Obj("Logo", root, 0f, 290f, 1f);
            // The sprite is named "LogoEnglish", not after the object. ChangeLanguage's LogoSprite
            // uses the same "Logo" + language naming.
            Art(logo, 420f, 130f, "LogoEnglish");
            receiver.Logo = logo.transform;

            // IconList: the order MenuReceiver's autoplay icons rely on (2, 4, 7 are the movies of
            // Calamity, Fiona and Paulie).
            receiver.IconList = new[]
            {
                GuiButton(root, "Menu_Balloons", -384f, 120f, 200f, 200f, menu).gameObject,
                GuiButton(root, "Menu_Shapes", -128f, 120f, 200f, 200f, menu).gameObject,
                GuiButton(root, "Movie:Toddler03", 416f, -150f, 140f, 140f, menu).gameObject,
                GuiButton(root, "Menu_Paint", 128f, 120f, 200f, 200f, menu).gameObject,
                GuiButton(root, "Movie:Toddler02", 256f, -150f, 140f, 140f, menu).gameObject,
                GuiButton(root, "Menu_CalamityCharacter", 384f, 120f, 200f, 200f, menu).gameObject,
                GuiButton(root, "Menu_FionaCharacter", -384f, -150f, 200f, 200f, menu).gameObject,
                GuiButton(root, "Movie:Toddler01", 96f, -150f, 140f, 140f, menu).gameObject,
                GuiButton(root, "Menu_PaulieCharacter", -128f, -150f, 200f, 200f, menu).gameObject,
                GuiButton(root, "Info_Balloon", 0f, 0f, 100f, 100f, menu).gameObject,
                GuiButton(root, "Btn_Downlaod", 0f, 0f, 100f, 100f, menu).gameObject,
            };
            // Index 9 is "Info_Balloon" and index 10 is "Btn_Downlaod"; reordering IconList moves
            // these references too. Both InfoBallon fields refer to the same button.
            receiver.InfoBallon = receiver.IconList[9];
            receiver.InfoBalloon = receiver.InfoBallon.transform;
            // Viewport (1,1) is the top-right corner, 60 pixels in from each edge. The download
            // button below uses (0,1), the top-left, with offset (60,-60).
            Corner(receiver.InfoBallon, mainCamera, new Vector2(1f, 1f), new Vector2(-60f, -60f));
            Corner(receiver.IconList[10], mainCamera, new Vector2(0f, 1f), new Vector2(60f, -60f));

            // Lit while their movie downloads.
            receiver.DownloadIconList = new GameObject[3];
            for (int i = 0; i < 3; i++)
            {
                // x = -380 + 50i gives -380, -330 and -280. y 324 is 60 units below the top edge
                // at 384.
                receiver.DownloadIconList[i] = Kit.Obj("DownloadIcon" + (i + 1), root, -380f + 50f * i, 324f, -0.5f);
                Art(receiver.DownloadIconList[i], 40f, 40f);
                receiver.DownloadIconList[i].SetActive(false);
            }

            // The autoplay overlay: a countdown, the next movie's icon sliding in, next/stop/cancel.
            GameObject next = Kit.Obj("NextMovie", root, 0f, 0f, -2f);
            Art(next, 600f, 420f);
            receiver.NextMovieObj = next;
            receiver.NextClip = next;
            TextMesh title = Label(next.transform, "NextMovieTitle", "NextMovie", 0f, 170f, 8f);
            receiver.CountObject = Text(next.transform, "Count", "5", 0f, 110f, 20f).gameObject;
            receiver.MovieText = Text(next.transform, "MovieText", string.Empty, 0f, -120f, 8f).gameObject;
            receiver.NextMovieSprite = Kit.Obj("NextMovieSprite", next.transform, 0f, 0f, -0.1f);
            Art(receiver.NextMovieSprite, 160f, 160f);
            receiver.NextNextMovieSprite = Kit.Obj("NextNextMovieSprite", next.transform, 250f, 0f, -0.1f);
            // The following icon starts fully transparent, 250 units to the right of the current
            // one.
            Art(receiver.NextNextMovieSprite, 160f, 160f).color = new Color(1f, 1f, 1f, 0f);
            Button skip = GuiButton(next.transform, "btn_next", 200f, -175f, 140f, 60f, menu, -0.2f);
            TextMesh skipText = Label(skip.transform, "Skip", "Skip", 0f, 0f, 5f);
            Button stop = GuiButton(next.transform, "btn_stop", -200f, -175f, 140f, 60f, menu, -0.2f);
            TextMesh stopText = Label(stop.transform, "Stop", "Stop", 0f, 0f, 5f);
            Button cancel = GuiButton(next.transform, "Cancell", 270f, 180f, 50f, 50f, menu, -0.2f);
            // The nine parts of the overlay that fade together: the panel, its texts and its three
            // buttons with their labels.
            receiver.FadeList = new[]
            {
                next, title.gameObject, receiver.CountObject, receiver.MovieText, skip.gameObject, skipText.gameObject,
                stop.gameObject, stopText.gameObject, cancel.gameObject,
            };

            // The loading screen: a black fade with its text; the level loads when the fade is done.
            GameObject loading = Kit.Obj("LoadingScreen", root, 0f, 0f, -9f);
            Quad(loading, 1024f, 768f, new Color32(0, 0, 0, 0));
            // Fades to opaque black (alpha 255) in 0.5 seconds. It plays on enable, so it runs
            // each time the loading screen, saved inactive just below, is switched on.
            receiver.Fader = Fade(loading, new Color32(0, 0, 0, 0), new Color32(0, 0, 0, 255), 0.5f, true, false);
            receiver.LoadingScreen = loading;
            receiver.LoadingTextObject = Label(loading.transform, "LoadingText", "Loading", 0f, 0f, 5f).gameObject;
            loading.SetActive(false);

            // The backdrop behind the app info panel.
            GameObject infoFade = Kit.Obj("InfoFade", root, 0f, 0f, -7.5f);
            Quad(infoFade, 1024f, 768f, new Color32(0, 0, 0, 0));
            // With disableOnAwake set, the backdrop's tweener switches off on Awake. It fades to
            // alpha 150 in 0.3 seconds.
            receiver.InfoScreenFade = Fade(infoFade, new Color32(0, 0, 0, 0), new Color32(0, 0, 0, 150), 0.3f, true, true);
        }

        // ---------------- the parental gate ----------------

        static ParentLockedPopup BuildParentLock(GameObject menu, Camera mainCamera)
        {
            // The dimmed screen behind the popup: a tap on it (outside the window) cancels.
            GameObject backdrop = Kit.Obj("ParentLockFade", null, 0f, 0f, -5f);
            // These are root objects, so Kit.Obj copies no layer to them; their layer is set by
            // hand before their children are made.
            backdrop.layer = PopupLayer;
            Quad(backdrop, 1024f, 768f, new Color32(0, 0, 0, 0));
            ColorTweener fade = Fade(backdrop, new Color32(0, 0, 0, 0), new Color32(0, 0, 0, 160), 0.3f, true, true);
            // The collider covers the full 1024x768 view. The window's own box, added below at z
            // -6, lies nearer the cameras over the middle 700x460.
            Kit.Box(backdrop, 1024f, 768f);
            ExtraOnClick outside = backdrop.AddComponent<ExtraOnClick>();
            outside.MainCamera = mainCamera;

            GameObject root = Kit.Obj("ParentLock", null, 0f, 0f, -6f);
            root.layer = PopupLayer;
            outside.ParentLockObj = root;
            ParentLockedPopup popup = root.AddComponent<ParentLockedPopup>();
            // Button clicks inside the gate go to the gate's own root. The popup's messages go to
            // the menu.
            popup.MasageReciver = menu;
            popup.Fade = fade;
            popup.ClickSound = new AudioReference { Id = "Click" };
            popup.FailSound = new AudioReference { Id = "Fail" };
            popup.UnlockSound = new AudioReference { Id = "Unlock" };

            GameObject window = Kit.Obj("Window", root.transform);
            // White window quad of 700x460.
            popup.Window = Quad(window, 700f, 460f, new Color32(255, 255, 255, 255));
            popup.Animator = Pop(window, 0.6f, 0.25f);
            Kit.Box(window, 700f, 460f);
            TextMesh hint = Label(window.transform, "Title", "ParentGate", 0f, 190f, 5f);
            // The title text gets a fixed blue-grey colour.
            hint.gameObject.AddComponent<TextMeshColor>().TextColor = new Color(0.2f, 0.3f, 0.6f, 1f);

            popup.CodeNameFields = new TextMesh[3];
            popup.CodeFields = new TextMesh[3];
            for (int i = 0; i < 3; i++)
            {
                // Three columns at x -160, 0 and 160: a name row at y 120 above a code row at y
                // 60.
                popup.CodeNameFields[i] = Text(window.transform, "CodeName" + i, string.Empty, -160f + 160f * i, 120f, 6f);
                popup.CodeFields[i] = Text(window.transform, "Code" + i, string.Empty, -160f + 160f * i, 60f, 8f);
            }
            for (int d = 0; d <= 9; d++)
            {
                string digit = d.ToString();
                // Ten digit keys, each named by its digit and sending to the gate root. d % 5
                // gives the column x = -240 + 120 * column, and d < 5 picks the row. For example,
                // d = 7 sits at x 0, y -150.
                Button key = GuiButton(window.transform, digit, -240f + 120f * (d % 5), d < 5 ? -40f : -150f, 90f, 90f, root, -1f);
                Text(key.transform, "Label", digit, 0f, 0f, 8f);
            }
            // The close button sits at the window's top-right.
            GuiButton(window.transform, "close", 320f, 200f, 60f, 60f, root, -1f);
            return popup;
        }

        // ---------------- the app info panel ----------------

        static GameObject BuildAppMenu(GameObject menu, MenuReceiver receiver, Camera mainCamera, Camera popupCamera)
        {
            GameObject root = Kit.Obj("AppMenu", null, 0f, 0f, -8f);
            // Set before the panel and buttons are created, so they inherit layer 9.
            root.layer = PopupLayer;
            AppScript app = root.AddComponent<AppScript>();
            // AppScript gets the popup camera, which draws this panel's layer, and the main
            // camera.
            app.ScoundCamera = popupCamera;
            app.MainCamera = mainCamera;
            app.TempSprite1 = Picture("MovieAppIcon", 120f, 120f);
            app.TempSprite2 = Picture("BookAppIcon", 120f, 120f);
            app.TempSprite3 = Picture("AppIcon", 120f, 120f);

            GameObject panel = Kit.Obj("Panel", root.transform);
            Art(panel, 900f, 680f);
            EaseAnimator2 panelAnim = Pop(panel, 0.8f, 0.25f);
            // The panel's pop does not start on its own.
            Kit.Set(panelAnim, "_autoPlay", false);

            // SimpleButtons here send their names to the AppScript object.
            SimpleButton(root.transform, "btn_info_close", 360f, 250f, 60f, 60f, root);
            TextMesh infoTab = Label(SimpleButton(root.transform, "App-info text", -150f, 280f, 220f, 60f, root).transform, "Label", "AppInfoTab", 0f, 0f, 7.5f);
            Label(SimpleButton(root.transform, "More apps text", 150f, 280f, 220f, 60f, root).transform, "Label", "MoreAppsTab", 0f, 0f, 7.5f);

            // The App-info part: texts, the web and mail links (GUI controls of the menu).
            GameObject info = Kit.Obj("App-info Part", root.transform);
            // The two "link:" buttons send to the menu, as GUI controls of the MenuReceiver.
            GameObject website = GuiButton(info.transform, "link:https://www.example.com/zaltevio", -150f, -230f, 240f, 50f, menu, -0.5f).gameObject;
            GameObject mail = GuiButton(info.transform, "link:mailto:info@example.com", 150f, -230f, 240f, 50f, menu, -0.5f).gameObject;
            AppInfoTexts texts = new AppInfoTexts
            {
                Title = Label(info.transform, "AppInfoTitle", "AppInfoTitle", 0f, 200f, 7.5f).gameObject,
                Text1 = Label(info.transform, "AppInfoText1", "AppInfoText1", 0f, 120f, 5f).gameObject,
                Text2 = Label(info.transform, "AppInfoText2", "AppInfoText2", 0f, 80f, 6.6f).gameObject,
                Body = Label(info.transform, "AppInfoBody", "AppInfoBody", 0f, 0f, 7.5f).gameObject,
                Url1 = Label(website.transform, "Text", "Website", 0f, 0f, 8f).gameObject,
                Url2 = Label(mail.transform, "Text", "Mail", 0f, 0f, 8f).gameObject,
                Publisher = Text(info.transform, "Publisher", string.Empty, 0f, -120f, 7.5f).gameObject,
                Tab = infoTab.gameObject,
            };
            // Kept for LanguageButtons, which runs later in Build and reads these texts. A rebuild
            // overwrites it.
            _appTexts = texts;
            app.PublisherText = texts.Publisher;

            // The More-apps part: four app panels that scroll under a drag area, a scroll bar and arrows.
            GameObject more = Kit.Obj("More Apps Part", root.transform);
            app.MoreAppsText = Text(more.transform, "MoreAppsText", string.Empty, 0f, 220f, 7.5f).gameObject;
            // At z 0, behind the other buttons at -0.5, so it acts as the drag area under the
            // list.
            GameObject backside = SimpleButton(more.transform, "Backside", 0f, -40f, 700f, 460f, root, 0f);
            backside.GetComponent<SimpelButton>().Drag = true;
            GameObject bar = SimpleButton(more.transform, "ScrollBar", 400f, -40f, 30f, 400f, root);
            bar.GetComponent<SimpelButton>().Drag = true;
            // The slider moves between local y -1.5 and 1.5 of its track (40 pixels a unit).
            GameObject track = Kit.Obj("Track", bar.transform);
            // Track children are positioned in units scaled by 40. The slider's local y of 1.5
            // puts it 60 world units above the track's centre, and -1.5 puts it 60 below.
            track.transform.localScale = new Vector3(40f, 40f, 1f);
            app.Slider = Kit.Obj("Slider", track.transform, 0f, 1.5f, -0.01f).transform;
            Art(app.Slider.gameObject, 30f, 60f);
            SimpleButton(more.transform, "UpArrow", 400f, 200f, 50f, 50f, root);
            SimpleButton(more.transform, "DownArrow", 400f, -280f, 50f, 50f, root);
            GameObject list = Kit.Obj("Apps", more.transform, 0f, -40f, -0.5f);
            // The list uses the same scale of 40. Entry i sits at local y 2.75 - 3.875i: 2.75,
            // -1.125, -5 and -8.875, which is 110, -45, -200 and -355 world units.
            list.transform.localScale = new Vector3(40f, 40f, 1f);
            app.AppInfo = new GameObject[4];
            for (int i = 0; i < 4; i++)
            {
                // Child 1 is the store button: Start renames it to the app's "link:" address.
                GameObject entry = Kit.Obj("App" + i, list.transform, 0f, 2.75f - 3.875f * i);
                // Created first, so AppTexture is child 0 and the Download button, made next, is
                // child 1.
                Art(Kit.Obj("AppTexture", entry.transform, -250f, 0f, -0.1f), 120f, 120f);
                SimpleButton(entry.transform, "Download", 250f, 0f, 120f, 50f, root, -1f);
                Text(entry.transform, "AppName", string.Empty, -60f, 40f, 7f);
                Text(entry.transform, "Info Text", string.Empty, 0f, 10f, 5f);
                Text(entry.transform, "Info Text2", string.Empty, 0f, -15f, 5f);
                Text(entry.transform, "Info Text3", string.Empty, 0f, -40f, 5f);
                // Adding -1.1 to the text's -0.1 gives z -1.2, in front of the Download button at
                // z -1.
                Text(entry.transform, "Download text", string.Empty, 250f, 0f, 5f).transform.localPosition += new Vector3(0f, 0f, -1.1f);
                app.AppInfo[i] = entry;
            }
            // The More-apps part starts hidden; the App-info part shows first.
            more.SetActive(false);
            return root;
        }

        /// <summary>The App-info part's texts, for the ChangeLanguage buttons.</summary>
        sealed class AppInfoTexts
        {
            /// <summary>
            /// The text objects that both flags in LanguageButtons receive.
            /// </summary>
            public GameObject Title, Text1, Text2, Body, Url1, Url2, Publisher, Tab;
        }

        /// <summary>
        /// Null until BuildAppMenu runs.
        /// </summary>
        static AppInfoTexts _appTexts;

        // ---------------- popups ----------------

        /// <summary>PopupDialog: a timed message (IsError: the error instance).</summary>
        static void BuildPopup(string name, bool error, float z)
        {
            // Centred 250 units below the middle of the view.
            GameObject root = Kit.Obj(name, null, 0f, -250f, z);
            root.layer = PopupLayer;
            // The error instance gets a pink tint; the plain one gets white.
            Quad(root, 600f, 120f, error ? new Color32(255, 200, 200, 255) : new Color32(255, 255, 255, 255));
            PopupDialog popup = root.AddComponent<PopupDialog>();
            popup.IsError = error;
            GameObject scale = Kit.Obj("Scale", root.transform);
            // The animation scales the "Scale" child, so the root quad keeps its size.
            popup.Animator = Pop(scale, 0.5f, 0.2f);
            popup.Text = Text(scale.transform, "Text", string.Empty, 0f, 0f, 6f);
        }

        /// <summary>PopupDialogYesNo: asks before deleting a movie (from the download manager).</summary>
        static void BuildDeletePopup()
        {
            GameObject root = Kit.Obj("DeletePopup", null, 0f, 0f, -9f);
            root.layer = PopupLayer;
            Quad(root, 500f, 200f, new Color32(255, 255, 255, 255));
            PopupDialogYesNo popup = root.AddComponent<PopupDialogYesNo>();
            GameObject scale = Kit.Obj("Scale", root.transform);
            popup.Animator = Pop(scale, 0.5f, 0.2f);
            // The quad before its tweener (as on the manager's backdrop): the tween colours it on enable.
            GameObject fade = Kit.Obj("Fade", root.transform, 0f, 0f, 0.5f);
            Quad(fade, 1024f, 768f, new Color32(0, 0, 0, 0));
            // Fades to alpha 120 in 0.2 seconds, each time the popup is enabled.
            popup.Fade = Fade(fade, new Color32(0, 0, 0, 0), new Color32(0, 0, 0, 120), 0.2f, true, false);
            popup.Text = Text(scale.transform, "Text", string.Empty, 0f, 40f, 6f);
            GameObject yes = Kit.Obj("YesQuad", scale.transform, -120f, 0f);
            popup.YesQuad = Quad(yes, 160f, 60f, new Color32(200, 255, 200, 255));
            // Yes and no buttons send their clicks to the popup's root.
            GuiButton(yes.transform, "yes", 0f, 0f, 160f, 60f, root, -0.5f);
            popup.YesText = Text(yes.transform, "Text", string.Empty, 0f, 0f, 6f);
            GameObject no = Kit.Obj("NoQuad", scale.transform, 120f, 0f);
            popup.NoQuad = Quad(no, 160f, 60f, new Color32(255, 200, 200, 255));
            GuiButton(no.transform, "no", 0f, 0f, 160f, 60f, root, -0.5f);
            popup.NoText = Text(no.transform, "Text", string.Empty, 0f, 0f, 6f);
        }

        /// <summary>YesNoScript: asks before closing the download manager with downloads queued.</summary>
        static GameObject BuildCloseDownloadsBox(GameObject menu)
        {
            GameObject root = Kit.Obj("CloseDownloadsBox", null, 0f, 0f, -9f);
            root.layer = PopupLayer;
            Art(root, 500f, 220f);
            YesNoScript box = root.AddComponent<YesNoScript>();
            // SimpleButtons send to this box's root; the box itself sends to the menu.
            box.MessageReciverObj = menu;
            Label(root.transform, "Question", "CloseDownloads", 0f, 50f, 6f);
            box.YesText = Text(SimpleButton(root.transform, "yes", -120f, -50f, 160f, 60f, root).transform, "Text", string.Empty, 0f, 0f, 6f).gameObject;
            box.NoText = Text(SimpleButton(root.transform, "no", 120f, -50f, 160f, 60f, root).transform, "Text", string.Empty, 0f, 0f, 6f).gameObject;
            // Saved inactive until it is needed.
            root.SetActive(false);
            return root;
        }

        // ---------------- downloads ----------------

        /// <summary>MovieManagerScreen: the movies to download (Anchor1) and the ones on the device (Anchor2).</summary>
        static void BuildMovieManager(MenuReceiver receiver, GameObject movies)
        {
            GameObject root = Kit.Obj("MovieManager", null, 0f, 0f, -6.5f);
            root.layer = PopupLayer;
            MovieManagerScreen manager = root.AddComponent<MovieManagerScreen>();
            manager.Movies = movies;
            GameObject backdrop = Kit.Obj("Backdrop", root.transform, 0f, 0f, 0.5f);
            Quad(backdrop, 1024f, 768f, new Color32(0, 0, 0, 0));
            // The backdrop's tweener is stored on the receiver, not on the manager.
            receiver.MovieManagerFade = Fade(backdrop, new Color32(0, 0, 0, 0), new Color32(0, 0, 0, 150), 0.3f, true, false);
            GameObject window = Kit.Obj("Window", root.transform);
            Art(window, 800f, 560f);
            // Its window keeps its scale (the backdrop fades in): OnEnable lays the grids out from the
            // icons' world size, which a window scaled by the animation would shrink.
            manager.Animator = Pop(window, 1f, 0.25f);
            receiver.MovieManagerScreenAnim = manager.Animator;
            Label(window.transform, "Title", "MovieManagerTitle", 0f, 240f, 8f);
            // The grids count in 1/80 of a world unit (the code scales icon widths by 80, the scene's
            // pixels per unit), so the anchors sit under a grid object of that scale: icons 150 apart.
            Transform grid = Kit.Obj("Grid", window.transform).transform;
            // At a scale of 1/80, 80 grid units make one world unit. The spacing of 30 * 80 = 2400
            // is 30 world units, and anchor x = -300 * 80 = -24000 lands at -300.
            grid.localScale = new Vector3(1f / 80f, 1f / 80f, 1f);
            manager.Spacing = new Vector2(30f * 80f, 30f * 80f);
            manager.Anchor1 = Kit.Obj("Anchor1", grid, -300f * 80f, 120f * 80f, -0.5f).transform;
            manager.Anchor2 = Kit.Obj("Anchor2", grid, -300f * 80f, -100f * 80f, -0.5f).transform;
            // The anchors keep a local scale of 1, so their world scale is the grid's 1/80.
            manager.Anchor1.localScale = manager.Anchor2.localScale = Vector3.one;
            manager.IconList = new GameObject[3];
            for (int i = 0; i < 3; i++)
                manager.IconList[i] = GuiButton(window.transform, "Movie:Toddler0" + (i + 1), 0f, 0f, 120f, 120f, root, -0.5f).gameObject;
            // The close button sends to the MenuReceiver.
            GuiButton(window.transform, "btn_moviedownloader_close", 370f, 250f, 60f, 60f, receiver.gameObject, -0.5f);
            receiver.MovieManager = manager;
        }

        /// <summary>DownloadScreen: the progress of the downloads, with a cancel button (the menu's DownloadAnimator).</summary>
        static void BuildDownloadScreen(MenuReceiver receiver)
        {
            GameObject root = Kit.Obj("DownloadScreen", null, 0f, 0f, -7f);
            root.layer = PopupLayer;
            DownloadScreen screen = root.AddComponent<DownloadScreen>();
            // Saved disabled: its Start (hiding the screen) then waits for Dequeue to enable it as the
            // screen closes, not for the first Show.
            screen.enabled = false;
            GameObject window = Kit.Obj("Window", root.transform);
            Art(window, 640f, 360f);
            screen.Animator = Pop(window, 0.6f, 0.25f);
            screen.TitleText = Label(window.transform, "Title", "Downloading", 0f, 130f, 4.7f);
            screen.BgQuad = Quad(Kit.Obj("ProgressBg", window.transform, 0f, 40f, -0.1f), 400f, 40f, new Color32(80, 80, 80, 255));
            // The progress bar starts at the MinSize width of 20 inside the 400-wide background.
            screen.ProgressQuad = Quad(Kit.Obj("Progress", window.transform, 0f, 40f, -0.2f), 20f, 40f, new Color32(80, 200, 80, 255));
            screen.MinSize = 20f;
            screen.PercentText = Text(window.transform, "Percent", "0%", 0f, 40f, 6.7f);
            // Icons line up 60 units apart, starting at x -200.
            screen.IconRoot = Kit.Obj("Icons", window.transform, -200f, -30f, -0.1f).transform;
            screen.IconSpacing = 60f;
            // The pool is found by the prefab's name, so this id must stay equal to the prefab
            // name "DownloadIcon" below.
            screen.IconPool = new PoolReference { Id = "DownloadIcon" };
            GameObject icon = Host.CreatePrefab("DownloadIcon");
            icon.layer = PopupLayer;
            icon.AddComponent<MeshFilter>();
            icon.AddComponent<MeshRenderer>();
            // A 50-unit icon of the 16-pixel atlas frame (0.5 units at scale 1).
            Kit.Set(icon.AddComponent<Rapid.Sprites.Sprite>(), "_scale", new Vector2(100f, 100f));
            icon.AddComponent<DownloadIcon>();
            // This is the first ScenePools call, so it creates "[Resources]". BuildScreens later
            // finds that object and adds its own pools to it.
            Kit.ScenePools(icon);
            Label(window.transform, "DownloadInfo", "DownloadInfo", 0f, -70f, 4.7f);
            Button cancel = GuiButton(window.transform, "btn_CancellDownload", 0f, -140f, 200f, 60f, receiver.gameObject, -0.5f);
            // The scene holds the text of the language not in use inactive (the language the
            // database picks on Awake: the saved one, else the device's); ChangeLanguage swaps them.
            bool swedish = PlayerPrefs.GetInt(LanguageDatabase.LanguagePreferenceKey, (int)Application.systemLanguage) == (int)SystemLanguage.Swedish;
            // Exactly one of the two cancel texts is active.
            Text(cancel.transform, "CancelSV", "Avbryt", 0f, 0f, 6f).gameObject.SetActive(swedish);
            Text(cancel.transform, "CancelEN", "Cancel", 0f, 0f, 6f).gameObject.SetActive(!swedish);
            receiver.DownlaodCancellButton = cancel.gameObject;
            receiver.DownloadAnimator = root;
        }

        /// <summary>The ChangeLanguage buttons (flags) on the app info panel.</summary>
        static void LanguageButtons(MenuReceiver receiver)
        {
            Transform panel = receiver.AppMenu.transform;
            Transform next = receiver.NextMovieObj.transform;
            // The child names looked up here and below ("Window", "Title", "Percent",
            // "DownloadInfo", "btn_CancellDownload/...", "btn_stop/Stop", "btn_next/Skip") must
            // match the names given in BuildDownloadScreen and BuildMenu; otherwise FindChild
            // returns null and the build throws.
            Transform window = receiver.DownloadAnimator.transform.FindChild("Window");
            string[] languages = { "English", "Swedish" };
            for (int i = 0; i < languages.Length; i++)
            {
                // Two flags on the info panel, at x -400 and -310, y -300.
                GameObject flag = Kit.Obj(languages[i], panel, -400f + 90f * i, -300f, -0.5f);
                Art(flag, 70f, 50f);
                Kit.Box(flag, 70f, 50f);
                ChangeLanguage change = flag.AddComponent<ChangeLanguage>();
                change.Language = languages[i];
                // The logo sprites are named "LogoEnglish" and "LogoSwedish", each 420x130 like
                // the menu logo.
                change.LogoSprite = Picture("Logo" + languages[i], 420f, 130f);
                change.AppObject = receiver.AppMenu;
                change.Logo = receiver.Logo.gameObject;
                change.ParentPopup = receiver.ParentalLock.gameObject;
                change.MenuReciver = receiver.gameObject;
                change.Text1 = _appTexts.Text1;
                change.Text2 = _appTexts.Text2;
                change.UrlText1 = _appTexts.Url1;
                change.UrlText2 = _appTexts.Url2;
                change.infoText = _appTexts.Body;
                change.ZalteVioText = _appTexts.Title;
                change.Publisher = _appTexts.Publisher;
                change.AppInfoText = _appTexts.Tab;
                change.DownloadText = window.FindChild("Title").gameObject;
                change.ProcentText = window.FindChild("Percent").gameObject;
                change.DownloadInformationText = window.FindChild("DownloadInfo").gameObject;
                change.CancellDownloadTextSV = window.FindChild("btn_CancellDownload/CancelSV").gameObject;
                change.CancellDownloadTextEN = window.FindChild("btn_CancellDownload/CancelEN").gameObject;
                change.MovieName = receiver.MovieText;
                change.MovieNummber = receiver.CountObject;
                change.StoppText = next.FindChild("btn_stop/Stop").gameObject;
                change.Skip = next.FindChild("btn_next/Skip").gameObject;
            }
        }

        // ---------------- parts ----------------

        /// <summary>A GUI button (Rapid.Unity.Gui.Button) with blank art and a 2D collider, sending clicks to receiver.</summary>
        static Button GuiButton(Transform parent, string name, float x, float y, float width, float height, GameObject receiver, float z = -0.1f)
        {
            GameObject go = Kit.Obj(name, parent, x, y, z);
            Art(go, width, height);
            // A 2D collider the size of the art: width by height world units.
            go.AddComponent<BoxCollider2D>().size = new Vector2(width, height);
            Button button = go.AddComponent<Button>();
            // The AudioReference is given no id.
            button.ClickSound = new AudioReference();
            // Clicks go to the given receiver object, not to the button's parent.
            button.ReciverObject = receiver;
            return button;
        }

        /// <summary>A SimpelButton (a collider's OnMouseDown) with blank art, sending its name to sendTo.</summary>
        static GameObject SimpleButton(Transform parent, string name, float x, float y, float width, float height, GameObject sendTo, float z = -0.5f)
        {
            GameObject go = Kit.Obj(name, parent, x, y, z);
            Art(go, width, height);
            // A 3D box of width by height and 0.2 deep (Kit.Box).
            Kit.Box(go, width, height);
            // Buttons default to z -0.5, in front of art at the parent's depth.
            go.AddComponent<SimpelButton>().SendTo = sendTo;
            return go;
        }

        /// <summary>Keeps the object at a viewport corner of the camera, offset in pixels.</summary>
        static void Corner(GameObject go, Camera camera, Vector2 viewport, Vector2 pixels)
        {
            CameraRelative place = go.AddComponent<CameraRelative>();
            place.TargetCamera = camera;
            place.Position = viewport;
            place.PixelOffset = pixels;
        }

        /// <summary>Blank art of width by height world units on a SpriteRenderer.</summary>
        static SpriteRenderer Art(GameObject go, float width, float height, string name = null)
        {
            SpriteRenderer art = go.AddComponent<SpriteRenderer>();
            // Without a name, the sprite is named after the object.
            art.sprite = Picture(name ?? go.name, width, height);
            return art;
        }

        /// <summary>A named blank sprite of width by height world units (one texel per 16 units).</summary>
        static Sprite Picture(string name, float width, float height)
        {
            // One texel covers 16 units. For 420x130, w = 26.25 and h = 8.125, so the texture is
            // 27x9 after Ceiling. The 26.25x8.125 rect at 1/16 pixels per unit then spans exactly
            // 420x130 units.
            float w = width / 16f, h = height / 16f;
            Texture2D texture = Kit.Blank(Math.Max(1, (int)Math.Ceiling(w)), Math.Max(1, (int)Math.Ceiling(h)), name);
            Sprite sprite = Sprite.Create(texture, new Rect(0f, 0f, w, h), new Vector2(0.5f, 0.5f), 1f / 16f);
            sprite.name = name;
            return sprite;
        }

        /// <summary>A centred text with its font material.</summary>
        static TextMesh Text(Transform parent, string name, string text, float x, float y, float size)
        {
            GameObject go = Kit.Obj(name, parent, x, y, -0.1f);
            TextMesh mesh = Kit.Text(go, text);
            // Each text gets its own material named "Font".
            go.GetComponent<MeshRenderer>().sharedMaterial = new Material((Shader)null) { name = "Font" };
            mesh.anchor = TextAnchor.MiddleCenter;
            mesh.characterSize = size;
            return mesh;
        }

        /// <summary>A text that the language file fills (entry key).</summary>
        static TextMesh Label(Transform parent, string name, string key, float x, float y, float size)
        {
            // The text starts empty and is filled from the language entry named by key.
            TextMesh mesh = Text(parent, name, string.Empty, x, y, size);
            TextMeshLanguageDependent text = mesh.gameObject.AddComponent<TextMeshLanguageDependent>();
            text.EntryID = key;
            text.FontDependent = false;
            return mesh;
        }

        /// <summary>A tinted Scale9Quad of width by height (a colourable panel).</summary>
        static Scale9Quad Quad(GameObject go, float width, float height, Color32 tint)
        {
            Scale9Quad quad = go.AddComponent<Scale9Quad>();
            // Kit.Set writes the saved private fields. If Scale9Quad has no field of that name, it
            // throws ArgumentException.
            Kit.Set(quad, "_size", new Vector2(width, height));
            Kit.Set(quad, "_tint", tint);
            return quad;
        }

        /// <summary>A ColorTweener from one colour to another on the object's IColorable.</summary>
        static ColorTweener Fade(GameObject go, Color32 from, Color32 to, float seconds, bool playOnEnable, bool disableOnAwake)
        {
            ColorTweener fade = go.AddComponent<ColorTweener>();
            // A single run of the given length, with no looping.
            fade.Tweener = new SimpleTween { Length = seconds, Loop = LoopMode.None };
            fade.StartColor = from;
            fade.EndColor = to;
            fade.AutoPlayOnEnable = playOnEnable;
            fade.DisableOnAwake = disableOnAwake;
            return fade;
        }

        /// <summary>An EaseAnimator2 with one animation: scale from fromScale to 1 in seconds.</summary>
        static EaseAnimator2 Pop(GameObject go, float fromScale, float seconds)
        {
            EaseAnimator2 animator = go.AddComponent<EaseAnimator2>();
            // Only scale is animated; position and rotation are switched off.
            animator.UsePosition = false;
            animator.UseRotation = false;
            var clip = new EaseAnimation2();
            Kit.Set(clip, "name", "Pop");
            // The start key sets a uniform scale of fromScale: 0.6 for most popups, and 1 for the
            // movie manager.
            Kit.Set(clip, "startKey", new EaseAnimationKeyframe2 { Scale = Vector2.one * fromScale });
            Kit.Set(clip, "endKey", new EaseAnimationKeyframe2());
            Kit.Set(clip, "time", seconds);
            EaseAnimationCollection2 clips = ScriptableObject.CreateInstance<EaseAnimationCollection2>();
            clips.Animations = new List<EaseAnimation2> { clip };
            // The animator's saved collection holds this single "Pop" clip.
            Kit.Set(animator, "_animations", clips);
            return animator;
        }

        /// <summary>A sound of the AudioEffectCollector: one variation with a blank clip named as the id.</summary>
        static AudioCollection SoundCollection(string id)
        {
            var variation = new AudioVariation();
            // A blank half-second clip of 0.5 * 44100 = 22050 samples, named as the id.
            Kit.Set(variation, "_clip", Kit.Clip(id, 0.5f));
            // One collection per id, with a single variation.
            return new AudioCollection { Id = id, Variations = new List<AudioVariation> { variation } };
        }

    }
}

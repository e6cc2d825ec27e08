using System.Collections.Generic;
using Rapid;
using Rapid.Sprites;
using Rapid.Unity;
using Rapid.Unity.Gui;
using UnityEngine;
using ZalteVio;
using ZalteVio.Movies;
using Sprite = Rapid.Sprites.Sprite;

namespace Example
{
    static partial class MenuScene
    {
        /// <summary>
        /// The app's screens that nothing in the menu opens, held hidden as a scene holds them: the
        /// movies screen under the menu (pages of movie icons from pools, the autoplay overlay) and
        /// the language picker (LanguagePopup.ShowPopup opens it).
        /// </summary>
        static void BuildScreens(GameObject menu, AudioEffectCollector sounds)
        {
            sounds.SoundCollections.Add(SoundCollection("Locked"));
            sounds.SoundCollections.Add(SoundCollection("Cancel"));
            Kit.ScenePools(IconPrefab("MovieIcon", true), IconPrefab("MovieIconNoBtn", false), LockPrefab());

            GameObject root = Kit.Obj("MoviesScreen", menu.transform, 0f, 0f, -3f);
            MoviesScreen screen = root.AddComponent<MoviesScreen>();
            screen.Movies = new[]
            {
                new MovieInfo { Id = "Toddler01", Free = true },
                new MovieInfo { Id = "Toddler02", Free = true, FreeStreaming = true },
                new MovieInfo { Id = "Toddler03" },
            };
            // Two pages side by side, two icons a page: the third movie is on the second page.
            screen.PageRows = 1;
            screen.PageColumns = 2;
            screen.PageCenterOffset = new Vector2(0f, 40f);
            screen.Pages = new[] { Kit.Obj("Page1", root.transform, -256f, 0f).transform, Kit.Obj("Page2", root.transform, 256f, 0f).transform };
            screen.MovieIconPool = new PoolReference { Id = "MovieIcon" };
            screen.LockIconPool = new PoolReference { Id = "LockIcon" };
            screen.MovieIconNoBtn = new PoolReference { Id = "MovieIconNoBtn" };
            screen.LockedSound = new AudioReference { Id = "Locked" };
            screen.AutoPlayInterval = 3f;

            // The autoplay overlay: a dimmed screen, the countdown, the next title and the icon reel
            // that slides 200 units to the left for the next icon.
            GameObject overlay = Kit.Obj("AutoPlay", root.transform, 0f, 0f, -1f);
            overlay.layer = PopupLayer;
            Quad(overlay, 1024f, 768f, new Color32(0, 0, 0, 0));
            screen.Fade = Fade(overlay, new Color32(0, 0, 0, 0), new Color32(0, 0, 0, 150), 0.3f, false, false);
            screen.AutoPlayScreen = overlay;
            screen.CountDown = Text(overlay.transform, "AutoPlayCount", "3", 0f, 150f, 20f);
            screen.NextMovieText = Text(overlay.transform, "AutoPlayTitle", string.Empty, 0f, -150f, 8f);
            GameObject reel = Kit.Obj("Reel", overlay.transform, 0f, 0f, -0.1f);
            screen.NextMovieAnimator = reel.AddComponent<EaseAnimator2>();
            screen.NextMovieAnimator.UseRotation = false;
            screen.NextMovieAnimator.UseScale = false;
            screen.NextMovieAnimator.UseLocal = true;
            var slide = new EaseAnimation2();
            Kit.Set(slide, "name", "Slide");
            Kit.Set(slide, "startKey", new EaseAnimationKeyframe2());
            Kit.Set(slide, "endKey", new EaseAnimationKeyframe2 { Position = new Vector2(-200f, 0f) });
            Kit.Set(slide, "time", 0.5f);
            EaseAnimationCollection2 clips = ScriptableObject.CreateInstance<EaseAnimationCollection2>();
            clips.Animations = new List<EaseAnimation2> { slide };
            Kit.Set(screen.NextMovieAnimator, "_animations", clips);
            Kit.Set(screen.NextMovieAnimator, "_autoPlay", false);
            overlay.SetActive(false);
            root.SetActive(false);

            // The language picker: a dimmed screen and a window with a button per language and close.
            GameObject popupRoot = Kit.Obj("LanguagePopup", null, 0f, 0f, -9.2f);
            popupRoot.layer = PopupLayer;
            LanguagePopup popup = popupRoot.AddComponent<LanguagePopup>();
            GameObject backdrop = Kit.Obj("Backdrop", popupRoot.transform, 0f, 0f, 0.5f);
            Quad(backdrop, 1024f, 768f, new Color32(0, 0, 0, 0));
            popup.Fade = Fade(backdrop, new Color32(0, 0, 0, 0), new Color32(0, 0, 0, 150), 0.3f, false, false);
            GameObject window = Kit.Obj("Window", popupRoot.transform);
            Art(window, 500f, 260f);
            popup.Animator = Pop(window, 0.6f, 0.25f);
            GuiButton(window.transform, "English", -110f, 0f, 180f, 100f, popupRoot, -0.5f);
            GuiButton(window.transform, "Swedish", 110f, 0f, 180f, 100f, popupRoot, -0.5f);
            GuiButton(window.transform, "close", 220f, 100f, 50f, 50f, popupRoot, -0.5f);
            popup.SelectSound = new AudioReference { Id = "Click" };
            popup.CancelSound = new AudioReference { Id = "Cancel" };
        }

        /// <summary>A pooled movie icon: an atlas sprite (its type is set on spawn), a button with a MovieTag if it takes taps.</summary>
        static GameObject IconPrefab(string name, bool button)
        {
            GameObject icon = Host.CreatePrefab(name);
            icon.layer = GuiLayer;
            icon.AddComponent<MeshFilter>();
            icon.AddComponent<MeshRenderer>();
            // The atlas frame is 16 pixels: 280 times its size makes a 140-unit icon.
            Kit.Set(icon.AddComponent<Sprite>(), "_scale", new Vector2(280f, 280f));
            icon.AddComponent<PooledObject>();
            if (button)
            {
                icon.AddComponent<Button>().ClickSound = new AudioReference();
                icon.AddComponent<MovieTag>();
            }
            return icon;
        }

        /// <summary>A pooled lock icon over a locked movie's icon: a quad button with a MovieTag.</summary>
        static GameObject LockPrefab()
        {
            GameObject icon = Host.CreatePrefab("LockIcon");
            icon.layer = GuiLayer;
            icon.AddComponent<MeshFilter>();
            icon.AddComponent<MeshRenderer>().sharedMaterial = new Material((Shader)null) { name = "Lock" };
            icon.AddComponent<SpriteQuad>().Size2 = new Vector2(60f, 60f);
            icon.AddComponent<PooledObject>();
            icon.AddComponent<Button>().ClickSound = new AudioReference();
            icon.AddComponent<MovieTag>();
            return icon;
        }
    }
}

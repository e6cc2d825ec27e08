/*
 * Shows the movies screen and the language popup, which sit inactive in the menu scene, then
 * checks their layout, taps and autoplay. The checks use the host log, scene state and
 * Control.HitMask. Open activates the MoviesScreen object under Menu and runs one frame before
 * returning MoviesScreen.Instance, so the checks see the screen after its first frame. Shown lists
 * only the active children that carry a given component, which is how the tests tell laid-out
 * icons and reel sprites from hidden ones. Stream builds the exact log line expected when an
 * English title is streamed.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Example;
using Rapid.Unity.Gui;
using Rapid.Unity.Localization;
using UnityEngine;
using Xunit;
using ZalteVio;
using ZalteVio.Movies;
using Sprite = Rapid.Sprites.Sprite;

namespace Game.Tests
{
    /// <summary>
    /// The movies screen and the language picker that the menu scene holds hidden (no level opens
    /// them), shown as the app would and driven by taps.
    /// </summary>
    public class MoviesScreenTests : AppTest
    {
        public MoviesScreenTests() : base(true)
        {
            Program.Setup();
        }

        static bool WaitFor(Func<bool> condition, float seconds = 3f)
        {
            // This is the same frame loop as in the menu tests: about 180 frames for the default 3
            // s, with a final check returned.
            for (float t = 0f; t < seconds && !condition(); t += 1f / 60f)
                Host.Frame();
            return condition();
        }

        static void Tap(Component target)
        {
            // A zero-length drag at the component's screen point acts as a tap.
            Pointer.Drag(Pointer.ScreenPoint(target.gameObject), Vector2.zero);
        }

        static string Stream(string id)
        {
            return "play movie http://" + Program.Server + "/movies/" + id + "_English_720P.mp4 (Full, AspectFit)";
        }

        /// <summary>The active children of t that carry component T.</summary>
        static List<T> Shown<T>(Transform t) where T : Component
        {
            var list = new List<T>();
            for (int i = 0; i < t.childCount; i++)
                if (t.GetChild(i).gameObject.activeSelf && t.GetChild(i).GetComponent<T>() != null)
                    list.Add(t.GetChild(i).GetComponent<T>());
            return list;
        }

        static MoviesScreen Open()
        {
            // FindChild is used because GameObject.Find does not return the screen while it is
            // inactive.
            GameObject.Find("Menu").transform.FindChild("MoviesScreen").gameObject.SetActive(true);
            Host.Frame();
            return MoviesScreen.Instance;
        }

        // ---------------- 1. movies screen ----------------

        [Fact]
        public void PagesHoldTaggedIconsAndTapsPlayOrSayLocked()
        {
            MoviesScreen screen = Open();
            List<MovieTag> first = Shown<MovieTag>(screen.Pages[0]), second = Shown<MovieTag>(screen.Pages[1]);
            // Page 0 holds the first two titles. Page 1 holds Toddler03 twice: the locked movie's
            // tag, and a tag named LockIcon carrying the same data.
            Assert.Equal(new[] { "Toddler01", "Toddler02" }, first.Select(t => t.Data.Id));
            Assert.Equal(new[] { "Toddler03", "Toddler03" }, second.Select(t => t.Data.Id));
            Assert.Equal("Toddler02", first[1].GetComponent<Sprite>().SpriteType.Name);
            // Two icons on a page sit at x = -70 and x = 70, both at y = 40.
            Assert.Equal(new Vector3(-70f, 40f, 0f), first[0].transform.localPosition);
            Assert.Equal(new Vector3(70f, 40f, 0f), first[1].transform.localPosition);
            Assert.True(second[0].Data.Locked);
            Assert.StartsWith("LockIcon", second[1].name);

            // Tapping the free title streams it and raises its _streamed count to 1.
            Tap(first[0]);
            Assert.True(WaitFor(() => Host.Messages.Contains(Stream("Toddler01"))));
            Assert.Equal(1, PlayerPrefs.GetInt("Toddler01_streamed"));
            // Tapping the lock plays Locked and shows the LockedMovies text, and even a frame
            // later the locked title has not played.
            Tap(second[1]);
            Assert.Contains("audio play Locked on Sound_Locked_1", Host.Messages);
            Assert.Equal(LanguageDatabase.GetText("LockedMovies"), PopupDialog.ErrorInstance.Text.text);
            Host.Frame();
            Assert.DoesNotContain(Host.Messages, m => m.Contains("Toddler03_English"));

            // Shown again, the layout is rebuilt from the same pooled icons.
            screen.gameObject.SetActive(false);
            screen.gameObject.SetActive(true);
            // Page 0 again shows exactly two active icons, with none left over from the first
            // layout.
            Assert.Equal(2, Shown<MovieTag>(screen.Pages[0]).Count);
            Assert.Empty(Host.Exceptions);
        }

        [Fact]
        public void AutoPlayCountsDownPlaysEachPlayableTitleSlidesAndCloses()
        {
            MoviesScreen screen = Open();
            Transform reel = screen.NextMovieAnimator.transform;
            screen.AutoPlay();
            Assert.True(screen.AutoPlayScreen.activeSelf);
            // While autoplay runs, only GuiLayer2 takes taps: the mask is that layer's single bit.
            Assert.Equal(1 << LayerMask.NameToLayer("GuiLayer2"), Control.HitMask);
            Assert.Equal("About Paulie", screen.NextMovieText.text);
            var counts = new List<string>();
            // Records each new countdown text while the countdown is visible, until the first
            // title streams. The texts must run 3, 2, 1, 0 within 6 s.
            Assert.True(WaitFor(() =>
            {
                if (screen.CountDown.gameObject.activeSelf && !counts.Contains(screen.CountDown.text))
                    counts.Add(screen.CountDown.text);
                return Host.Messages.Contains(Stream("Toddler01"));
            }, 6f));
            Assert.Equal(new[] { "3", "2", "1", "0" }, counts);

            // The next playable title slides in, then plays; the locked third ends the run.
            Assert.True(WaitFor(() => screen.NextMovieText.text == "About Fiona" && !screen.NextMovieAnimator.IsPlaying && Shown<Sprite>(reel).Count == 1));
            Assert.Equal("Toddler02", Shown<Sprite>(reel)[0].SpriteType.Name);
            Assert.Equal(Vector3.zero, Shown<Sprite>(reel)[0].transform.localPosition);
            Assert.True(WaitFor(() => Host.Messages.Contains(Stream("Toddler02")), 6f));
            // The third title is locked, so after the second title streams the screen closes and
            // the mask returns to -1.
            Assert.True(WaitFor(() => !screen.AutoPlayScreen.activeSelf));
            Assert.Equal(-1, Control.HitMask);
            Assert.DoesNotContain(Host.Messages, m => m.Contains("Toddler03_English"));

            // Skipped to the second title and cancelled there, the next autoplay starts from it.
            screen.AutoPlay();
            // NextMovie jumps to the second title. StopAutoPlay(true) there keeps that position
            // for the next AutoPlay.
            screen.NextMovie();
            Assert.True(WaitFor(() => screen.NextMovieText.text == "About Fiona" && !screen.NextMovieAnimator.IsPlaying));
            screen.StopAutoPlay(true);
            Assert.True(WaitFor(() => !screen.AutoPlayScreen.activeSelf));
            screen.AutoPlay();
            Assert.Equal("About Fiona", screen.NextMovieText.text);
            // CloseAutoPlay hides the screen at once, empties the reel and restores the mask. The
            // second title was streamed only once in all of this.
            screen.CloseAutoPlay();
            Assert.False(screen.AutoPlayScreen.activeSelf);
            Assert.Empty(Shown<Sprite>(reel));
            Assert.Equal(-1, Control.HitMask);
            Assert.Equal(1, Host.Messages.Count(m => m == Stream("Toddler02")));

            // No playable title after the second: autoplay does not start, and the next one starts from the first.
            screen.AutoPlay();
            // No playable title follows the second, so AutoPlay does nothing here and the mask
            // stays -1. That failed start resets the position, so the next AutoPlay shows the
            // first title.
            Assert.False(screen.AutoPlayScreen.activeSelf);
            Assert.Equal(-1, Control.HitMask);
            screen.AutoPlay();
            Assert.Equal("About Paulie", screen.NextMovieText.text);
            Assert.Empty(Host.Exceptions);
        }

        // ---------------- 2. language picker ----------------

        [Fact]
        public void LanguagePickerSetsSavesCallsBackAndHidesOrClosesUnchanged()
        {
            int done = 0;
            LanguagePopup popup = LanguagePopup.Instance;
            // done grows by 1 from the first callback and by 10 from the second, so the totals
            // show which callbacks ran.
            LanguagePopup.ShowPopup(() => done++);
            Host.Frame();
            Assert.True(popup.Active);
            // Choosing Swedish sets and saves the language and calls the callback once, then the
            // popup fades out and the mask returns to -1.
            Tap(popup.transform.FindChild("Window/Swedish"));
            Assert.Equal(SystemLanguage.Swedish, LanguageDatabase.CurrentLanguage);
            Assert.Equal((int)SystemLanguage.Swedish, PlayerPrefs.GetInt(LanguageDatabase.LanguagePreferenceKey));
            Assert.Equal(1, done);
            Assert.Contains("audio play Click on Sound_Click_1", Host.Messages);
            Assert.True(WaitFor(() => !popup.Active));
            Assert.Equal(-1, Control.HitMask);

            LanguagePopup.ShowPopup(() => done += 10);
            Host.Frame();
            // Closing keeps Swedish and plays Cancel, and it still runs the callback, so done goes
            // from 1 to 11.
            Tap(popup.transform.FindChild("Window/close"));
            Assert.Contains("audio play Cancel on Sound_Cancel_1", Host.Messages);
            Assert.True(WaitFor(() => !popup.Active));
            Assert.Equal(SystemLanguage.Swedish, LanguageDatabase.CurrentLanguage);
            Assert.Equal(11, done);
            Assert.Empty(Host.Exceptions);
        }
    }
}

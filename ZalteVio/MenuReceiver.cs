/*
 * Runs a game's main menu: OnClick matches each GUI control name to a scene load, a movie
 * playback, the download window, the parental-lock popup or an external link, mostly by setting
 * flags. Update reads those flags each frame and drives small state machines for scene loading,
 * the play-all movie sequence, the next-movie countdown and slide, overlay fades, the icon press
 * animation and the download indicators. SetButtons enables or disables the menu icons and is
 * called several times per frame, so the last call in a frame decides their state. Start hides the
 * fade overlay and sets each movie's state before the first Update, and AssignPointer passes input
 * to the GUI control with one pointer per camera.
 */
using Rapid;
using Rapid.Input;
using Rapid.Sprites;
using Rapid.Unity;
using Rapid.Unity.Behaviours;
using Rapid.Unity.Gui;
using Rapid.Unity.Localization;
using Rapid.Xml;
using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;
using ZalteVio;
using UnityEngine;

#region Rapid object: MenuReceiver (Assets/Scripts/MenuReceiver.cs)

/// <summary>
/// Receives pointers through AssignPointer and GUI clicks through OnClick, so input reaches the
/// menu only through these two interface members.
/// </summary>
public class MenuReceiver : MonoExtended, IPointerHandler, IGuiEventReciever
{
    /// <summary>
    /// True while the press animation grows ClickTimmer and shrinks the icon, and false while the
    /// timer counts back down.
    /// </summary>
    public bool ClickDecrees = true;
    /// <summary>
    /// Update uses indices 0, 1 and 2, so at least three entries are needed.
    /// </summary>
    public GameObject[] DownloadIconList;
    public GameObject YesNoObject;
    /// <summary>
    /// Seconds left before the next looped movie plays. Update shows it truncated to an int, resets
    /// it to 4 after each slide delay and on the next button, and sets it to 5 on stop or cancel.
    /// </summary>
    public float LoopTimmer = 5f;
    /// <summary>
    /// Seconds to wait after a looped movie starts before the preview slide begins; it is restored
    /// to 0.7 each time it runs out.
    /// </summary>
    public float SlideDilay = 0.7f;
    public GameObject DownlaodCancellButton;

    /// <summary>
    /// While this screen is Active, Update does not re-enable the menu icons.
    /// </summary>
    public MovieManagerScreen MovieManager;
    public EaseAnimator2 MovieManagerScreenAnim;
    public ColorTweener MovieManagerFade;
    public UnityEngine.AudioSource Button;
    public GameObject AppMenu;
    public Camera CameraConvert;
    public float percentageX;
    public float percentageY;
    public Transform Logo;
    public Transform InfoBalloon;
    public ParentLockedPopup ParentalLock;
    public GameObject InfoScreen;
    public EaseAnimator2 InfoScreenAnim;
    public ColorTweener InfoScreenFade;
    public bool ChangeLanguage = false;
    public string ChangeToLanguage;
    /// <summary>
    /// SetButtons walks every entry, and Update reads indices 2, 4 and 7 for the preview sprites,
    /// so at least eight entries are needed.
    /// </summary>
    public GameObject[] IconList;
    public GameObject InfoBallon;
    public MoviePlayer MoviePlayer;
    /// <summary>
    /// Holds a scene name when LoadLevel is set, or a movie id when it is passed to
    /// MoviePlayer.PlayMovie.
    /// </summary>
    private string LevelName;
    /// <summary>
    /// Nothing shown here clears this flag, so once set, the loading branch of Update runs every
    /// frame until the scene changes.
    /// </summary>
    private bool LoadLevel = false;
    private bool LoadMovie = false;
    public ColorTweener Fader;
    public GameObject LoadingTextObject;
    public GameObject LoadingScreen;
    /// <summary>
    /// Grows only once Fader has stopped playing, and the scene loads after it passes 0.4 seconds.
    /// </summary>
    public float Loadingtimmer;

    /// <summary>
    /// The icon that is playing the press animation; Update clears it when the animation ends.
    /// </summary>
    public GameObject ClickObject;
    /// <summary>
    /// Drives the press scale 1 - sin(ClickTimmer). Example: at 0.2 the sine is about 0.199, so the
    /// icon is about 80% of its size.
    /// </summary>
    public float ClickTimmer;

    /// <summary>
    /// Holds the download queue count from the previous frame, because Update writes it only after
    /// the download icon block.
    /// </summary>
    public int DownloadSize = 0;
    #region Video player dialay

    /// <summary>
    /// Turns on the next-movie countdown and caption block in Update.
    /// </summary>
    public bool Loop;
    public GameObject NextClip;
    public GameObject NextMovieObj;
    public GameObject CountObject;
    public GameObject MovieText;
    public GameObject NextMovieSprite;
    public GameObject NextNextMovieSprite;
    /// <summary>
    /// While true, Update moves and crossfades the two preview sprites each frame until the
    /// incoming one reaches x 0.
    /// </summary>
    public bool Slide;

    /// <summary>
    /// Marks the play-all sequence, which steps MovieId through MoviePlayer.Movies.
    /// </summary>
    public bool PlayAll;
    /// <summary>
    /// Index into MoviePlayer.Movies; Update wraps it to 0 once it reaches the array length.
    /// </summary>
    public int MovieId = 0;

    public bool CurrentMovieAbleToPlay;
    public bool StartedMovie = false;
    /// <summary>
    /// Seconds Update waits while LoadMovie is set before acting on it; it is reset to 0.55.
    /// </summary>
    private float dialayTimmer;
    /// <summary>
    /// Keeps the first pass of the play-all sequence from advancing MovieId, so the sequence begins
    /// at the current index.
    /// </summary>
    private bool LoopedFirstTime;


    #endregion

    /// <summary>
    /// Sets both the Button component and the BoxCollider2D of every non-null IconList entry, so a
    /// disabled icon neither reacts nor takes hits. Entries without one of these components are
    /// skipped for that component.
    /// </summary>
    public void SetButtons(bool ActiveButton)
    {
        for (int i = 0; i < IconList.Length; i++)
        {
            if (IconList[i] != null)
            {
                if (IconList[i].GetComponent<Rapid.Unity.Gui.Button>() != null)
                    IconList[i].GetComponent<Rapid.Unity.Gui.Button>().enabled = ActiveButton;
                if (IconList[i].GetComponent<BoxCollider2D>() != null)
                    IconList[i].GetComponent<BoxCollider2D>().enabled = ActiveButton;
                // The icon in ClickObject stays disabled even when ActiveButton is true, so it
                // cannot be clicked again until the press animation clears ClickObject.
                if (ClickObject == IconList[i] && IconList[i].GetComponent<Rapid.Unity.Gui.Button>() != null)
                    IconList[i].GetComponent<Rapid.Unity.Gui.Button>().enabled = false;

                if (ClickObject == IconList[i] && IconList[i].GetComponent<BoxCollider2D>() != null)
                    IconList[i].GetComponent<BoxCollider2D>().enabled = false;
            }
        }
    }

    #region Fader
    /// <summary>
    /// Objects faded in and out together as an overlay. Update checks FadeList[0].activeSelf to
    /// tell whether the overlay is showing, so the array must not be empty.
    /// </summary>
    public GameObject[] FadeList;
    public bool FadeIn;
    public bool FadeOut;
    /// <summary>
    /// Alpha change per second for every renderer in FadeList; MoveSpeed is the preview slide speed
    /// in local units per second.
    /// </summary>
    public float FadeSpeed;
    public float MoveSpeed;

    #endregion

    /// <summary>
    /// Set after a looped movie starts playing; while true the countdown block is skipped and
    /// SlideDilay counts down instead.
    /// </summary>
    public bool WaitForSlide;

    /// <summary>
    /// Overrides Awake with an empty body that does not call base.Awake.
    /// </summary>
    protected override void Awake()
    {
    }

    public GameObject DownloadAnimator;
    /// <summary>
    /// Hides each FadeList object and zeroes the alpha on each of its four renderer kinds, so a
    /// later FadeIn always starts from fully transparent. Each entry must be non-null.
    /// </summary>
    public void Start()
    {
        Application.targetFrameRate = 60;
        foreach (GameObject obj in FadeList)
        {
            obj.SetActive(false);
            if (obj.GetComponent<SpriteRenderer>())
            {
                var col = obj.GetComponent<SpriteRenderer>().color;
                obj.GetComponent<SpriteRenderer>().color = new Color(col.r, col.g, col.b, 0);
            }

            if (obj.GetComponent<Scale9Quad>())
            {
                var col = (Color)obj.GetComponent<Scale9Quad>().Tint;
                obj.GetComponent<Scale9Quad>().Tint = new Color(col.r, col.g, col.b, 0);
            }

            if (obj.GetComponent<SpriteQuadEdit>())
            {
                var col = (Color)obj.GetComponent<SpriteQuadEdit>().Tint;
                obj.GetComponent<SpriteQuadEdit>().Tint = new Color(col.r, col.g, col.b, 0);
            }

            if (obj.GetComponent<TextMesh>())
            {
                var col = obj.GetComponent<TextMesh>().color;
                obj.GetComponent<TextMesh>().color = new Color(col.r, col.g, col.b, 0);
            }
        }

        // Runs after the overlay is reset so each movie's state is set before the first Update.
        updatemoviestatus();
    }
    /// <summary>
    /// Calls Initialize and then UpdateState on each MovieInfo in MoviePlayer.Movies, in that
    /// order.
    /// </summary>
    public void updatemoviestatus()
    {
        for (int i = 0; i < MoviePlayer.Movies.Length; ++i)
        {
            MovieInfo movie = MoviePlayer.Movies[i];
            movie.Initialize();
            movie.UpdateState();
        }
    }

    #region Point controll
    private List<WorldPointer> _pointers;

    /// <summary>
    /// Follows the component's Active flag, so an inactive menu takes no pointers.
    /// </summary>
    public bool CanReceivePointers
    {
        get { return this.Active; }
    }

    /// <summary>
    /// Builds one WorldPointer for the same input pointer on each camera from CameraManager and
    /// lets Control try them. On success the pointer is marked Used and true is returned; otherwise
    /// false is returned and the pointer is left unchanged.
    /// </summary>
    public bool AssignPointer(InputPointer pointer)
    {
        Camera[] cameras = CameraManager.Current.AllCameras;

        // The list is created once and cleared on each call, so it holds only the pointers built
        // for the current input pointer.
        _pointers = _pointers ?? new List<WorldPointer>(cameras.Length);
        _pointers.Clear();
        for (int i = 0; i < cameras.Length; i++)
            _pointers.Add(new WorldPointer(pointer, cameras[i]));

        if (Control.AssignPointer(_pointers, Application.isEditor))
        {
            pointer.State = InputState.Used;
            return true;
        }
        return false;
    }

    /// <summary>
    /// Does nothing; no per-pointer state is kept after assignment.
    /// </summary>
    public void ReleasePointer(InputPointer pointer)
    {
    }
    #endregion

    /// <summary>
    /// Runs its sections in order: download icons, slide delay, slide, countdown, fade, queue
    /// count, press animation, button gating, scene load, then movie load. SetButtons is called
    /// from several sections, so later sections can override earlier ones within one frame.
    /// </summary>
    private void Update()
    {
        // Also the frame after the queue had items (DownloadSize is last frame's count), so the
        // icons go out once it empties, finished or cancelled.
        if (FileStreamer.Instance.enabled || DownloadSize > 0)
        {
            // All icons are hidden first and lit again from the queue, so an icon whose downloads
            // have left the queue goes out.
            for (int i = 0; i < DownloadIconList.Length; i++)
            {
                DownloadIconList[i].SetActive(false);
            }
            foreach (var item in MovieLinker.Instance._downloadQueue)
            {
                // Example: a queued Id containing "01" lights icon 0, and an Id containing neither
                // "01" nor "02" lights icon 2. Several items can light the same icon.
                if (item.Id.Contains("01"))
                    DownloadIconList[0].SetActive(true);
                else if (item.Id.Contains("02"))
                    DownloadIconList[1].SetActive(true);
                else
                    DownloadIconList[2].SetActive(true);
            }
        }
        if (WaitForSlide)
        {
            // Example: with 0.7 seconds at 60 fps, the slide starts after about 42 frames, and the
            // countdown restarts at 4.
            SlideDilay -= Time.deltaTime;
            if (SlideDilay < 0)
            {
                LoopTimmer = 4f;
                SlideDilay = 0.7f;
                WaitForSlide = false;
                Slide = true;
            }
        }

        if (Slide)
        {
            // Both previews move left by Time.deltaTime * MoveSpeed, while the outgoing one fades
            // out and the incoming one fades in at 2 alpha per second, which takes about 0.5
            // seconds.
            NextMovieSprite.transform.localPosition -= new Vector3(Time.deltaTime * MoveSpeed, 0);
            NextNextMovieSprite.transform.localPosition -= new Vector3(Time.deltaTime * MoveSpeed, 0);
            var posColor = NextNextMovieSprite.GetComponent<SpriteRenderer>().color;
            var negColor = NextMovieSprite.GetComponent<SpriteRenderer>().color;


            negColor.a -= Time.deltaTime * 2f;
            posColor.a += (Time.deltaTime * 2f);

            NextNextMovieSprite.GetComponent<SpriteRenderer>().color = posColor;
            NextMovieSprite.GetComponent<SpriteRenderer>().color = negColor;

            var currentPos = NextNextMovieSprite.transform.localPosition;
            // Example: with MoveSpeed 500, the incoming preview covers the 250 units from its
            // start position in 0.5 seconds, in step with the crossfade.
            if (currentPos.x <= 0)
            {
                MovieId += 1;

                // Example: with three movies, MovieId 2 becomes 3 and then wraps to 0.
                if (MovieId >= MoviePlayer.Movies.Length)
                {
                    MovieId = 0;
                }
                Slide = false;
                // Puts the outgoing preview back at x 0 and fully opaque, and the incoming one at
                // x 250 and transparent, ready for the next slide.
                NextMovieSprite.transform.localPosition = new Vector3(0, NextMovieSprite.transform.localPosition.y, NextMovieSprite.transform.localPosition.z);
                NextNextMovieSprite.transform.localPosition = new Vector3(250, NextNextMovieSprite.transform.localPosition.y, NextNextMovieSprite.transform.localPosition.z);
                NextNextMovieSprite.GetComponent<SpriteRenderer>().color = new Color(1f, 1f, 1f, 0);
                NextMovieSprite.GetComponent<SpriteRenderer>().color = Color.white;
            }
        }

        // Runs only while the next-movie panel is shown and no slide delay is pending, so the
        // countdown cannot trigger a second movie before the slide resets LoopTimmer.
        if (Loop && NextMovieObj.activeSelf && !WaitForSlide)
        {
            if (!NextMovieObj.activeSelf)
            {
                NextMovieObj.SetActive(true);
            }

            // MovieId 0 shows IconList entries 7 then 4, MovieId 1 shows 4 then 2, and MovieId 2
            // shows 2 then 7. Any other index falls back to the pair used for 0.
            if (MovieId == 0)
            {

                NextMovieSprite.GetComponent<SpriteRenderer>().sprite = IconList[7].GetComponent<SpriteRenderer>().sprite;
                NextNextMovieSprite.GetComponent<SpriteRenderer>().sprite = IconList[4].GetComponent<SpriteRenderer>().sprite;
            }
            else if (MovieId == 1)
            {
                NextMovieSprite.GetComponent<SpriteRenderer>().sprite = IconList[4].GetComponent<SpriteRenderer>().sprite;
                NextNextMovieSprite.GetComponent<SpriteRenderer>().sprite = IconList[2].GetComponent<SpriteRenderer>().sprite;
            }
            else if (MovieId == 2)
            {
                NextMovieSprite.GetComponent<SpriteRenderer>().sprite = IconList[2].GetComponent<SpriteRenderer>().sprite;
                NextNextMovieSprite.GetComponent<SpriteRenderer>().sprite = IconList[7].GetComponent<SpriteRenderer>().sprite;
            }
            else
            {
                NextMovieSprite.GetComponent<SpriteRenderer>().sprite = IconList[7].GetComponent<SpriteRenderer>().sprite;
                NextNextMovieSprite.GetComponent<SpriteRenderer>().sprite = IconList[4].GetComponent<SpriteRenderer>().sprite;
            }

            // The caption uses the Swedish prefix and names only when CurrentLanguageString is
            // exactly "Swedish", and English otherwise. Any MovieId above 2 gets the same name as
            // 0.
            if (LanguageDatabase.CurrentLanguageString == "Swedish")
            {
                MovieText.GetComponent<TextMesh>().text = "Om ";
                if (MovieId == 0)
                {
                    MovieText.GetComponent<TextMesh>().text += "Palle";
                }
                else if (MovieId == 1)
                {
                    MovieText.GetComponent<TextMesh>().text += "Bella";
                }
                else if (MovieId == 2)
                {
                    MovieText.GetComponent<TextMesh>().text += "Olyckskorpen";
                }
                else
                {
                    MovieText.GetComponent<TextMesh>().text += "Palle";
                }
            }
            else
            {

                MovieText.GetComponent<TextMesh>().text = "About ";
                if (MovieId == 0)
                {
                    MovieText.GetComponent<TextMesh>().text += "Paulie";
                }
                else if (MovieId == 1)
                {
                    MovieText.GetComponent<TextMesh>().text += "Fiona";
                }
                else if (MovieId == 2)
                {
                    MovieText.GetComponent<TextMesh>().text += "Calamity";
                }
                else
                {
                    MovieText.GetComponent<TextMesh>().text += "Paulie";
                }
            }

            LoopTimmer -= Time.deltaTime;
            // The cast truncates toward zero. Example: 3.7 shows "3", and both the last second and
            // the first fraction below zero show "0".
            CountObject.GetComponent<TextMesh>().text = ((int)LoopTimmer).ToString();
            // Plays the movie at MovieId and starts the slide delay; the slide then advances
            // MovieId and the delay resets LoopTimmer.
            if (LoopTimmer < 0)
            {
                if (MovieId >= MoviePlayer.Movies.Length)
                {
                    MovieId = 0;
                }
                MoviePlayer.PlayMovie(MoviePlayer.Movies[MovieId].Id);
                WaitForSlide = true;
                if (MovieId >= MoviePlayer.Movies.Length)
                {
                    MovieId = 0;
                }
            }
        }

        if (FadeIn || FadeOut)
        {
            // Icons are disabled every frame of a fade in, so no menu icon reacts while the
            // overlay appears.
            if (FadeIn)
                SetButtons(false);
            // Set if any channel of any FadeList object has not yet reached its limit this frame.
            bool stillFading = false;
            foreach (GameObject obj in FadeList)
            {
                if (!obj.activeSelf)
                    obj.SetActive(true);
                if (obj.GetComponent<SpriteRenderer>())
                {
                    var col = obj.GetComponent<SpriteRenderer>().color;
                    // If both flags are set, every channel moves as a fade in, and the finish step
                    // below still treats the fade as a fade out.
                    if (FadeIn)
                    {
                        col.a += Time.deltaTime * FadeSpeed;
                        if (col.a > 1)
                            col.a = 1;
                        else
                            stillFading = true;
                    }
                    else
                    {
                        col.a -= Time.deltaTime * FadeSpeed;
                        if (col.a < 0)
                            col.a = 0;
                        else
                            stillFading = true;
                    }
                    obj.GetComponent<SpriteRenderer>().color = col;
                }

                if (obj.GetComponent<Scale9Quad>())
                {
                    var col = (Color)obj.GetComponent<Scale9Quad>().Tint;
                    if (FadeIn)
                    {
                        col.a += Time.deltaTime * FadeSpeed;
                        if (col.a > 1)
                            col.a = 1;
                        else
                            stillFading = true;
                    }
                    else
                    {
                        col.a -= Time.deltaTime * FadeSpeed;
                        if (col.a < 0)
                            col.a = 0;
                        else
                            stillFading = true;
                    }
                    obj.GetComponent<Scale9Quad>().Tint = col;
                }

                if (obj.GetComponent<SpriteQuadEdit>())
                {
                    var col = (Color)obj.GetComponent<SpriteQuadEdit>().Tint;
                    if (FadeIn)
                    {
                        col.a += Time.deltaTime * FadeSpeed;
                        // This renderer stops at 0.95 alpha on a fade in, so it stays slightly
                        // see-through, while the other three reach 1.
                        if (col.a > 0.95f)
                            col.a = 0.95f;
                        else
                            stillFading = true;
                    }
                    else
                    {
                        col.a -= Time.deltaTime * FadeSpeed;
                        if (col.a < 0)
                            col.a = 0;
                        else
                            stillFading = true;
                    }
                    obj.GetComponent<SpriteQuadEdit>().Tint = col;
                }

                if (obj.GetComponent<TextMesh>())
                {
                    var col = obj.GetComponent<TextMesh>().color;
                    if (FadeIn)
                    {
                        col.a += Time.deltaTime * FadeSpeed;
                        if (col.a > 1)
                            col.a = 1;
                        else
                            stillFading = true;
                    }
                    else
                    {
                        col.a -= Time.deltaTime * FadeSpeed;
                        if (col.a < 0)
                            col.a = 0;
                        else
                            stillFading = true;
                    }
                    obj.GetComponent<TextMesh>().color = col;
                }
            }

            // A fade finishes only once no channel is still fading this frame, so every renderer on
            // every FadeList object must reach its limit. For example, with FadeSpeed 2 at 60 fps
            // each frame adds about 0.033 alpha, so a full fade takes about 30 frames.
            if (!stillFading)
            {
                // After a fade out the icons come back and the overlay objects are hidden. After a
                // fade in they stay visible, so FadeList[0] keeps the gating below from
                // re-enabling the icons.
                if (FadeOut)
                {
                    SetButtons(true);
                    foreach (GameObject obj in FadeList)
                    {
                        obj.SetActive(false);
                    }
                }
                FadeIn = FadeOut = false;
            }
        }

        // Written after the download icon block, so the next frame still runs that block once
        // after the queue empties.
        DownloadSize = MovieLinker.Instance._downloadQueue.Count;


        if (ClickObject)
        {
            // Scale is 1 at ClickTimmer 0 and shrinks as the timer grows. Example at 60 fps: about
            // 13 frames to pass 0.2 and about 13 frames back below 0, roughly 0.4 seconds in all.
            var scale = 1f - Mathf.Sin(ClickTimmer);
            ClickObject.transform.localScale = new Vector3(scale, scale, scale);
            if (ClickDecrees)
            {
                ClickTimmer += Time.deltaTime;
                if (ClickTimmer > 0.2f)
                    ClickDecrees = false;
            }
            else
            {
                ClickTimmer -= Time.deltaTime;
                // At the end the scale is set exactly to 1 and all press state is reset, so the
                // next click starts the animation from the same values.
                if (ClickTimmer < 0)
                {
                    ClickObject.transform.localScale = new Vector3(1f, 1f, 1f);
                    ClickObject = null;
                    ClickTimmer = 0;
                    ClickDecrees = true;
                }
            }
        }

        // The cancel button is re-enabled each frame the movie manager is closed, and the icons
        // stay off while the download animator is shown.
        if(!MovieManager.Active)
        {
            DownlaodCancellButton.GetComponent<Rapid.Unity.Gui.Button>().enabled = true;
            if (DownloadAnimator.activeSelf)
            {
                SetButtons(false);
            }
        }
          

        // Deactivates the info screen fade whenever neither the app menu nor the parental lock is
        // active.
        if (!AppMenu.activeSelf && !ParentalLock.GetComponent<ParentLockedPopup>().Active)
        {
            InfoScreenFade.Active = false;
        }

        // Turns the icons off while the app menu is open or the lock popup's fade is running.
        // Otherwise it sets every bit of HitMask and turns them on, but only when the overlay,
        // download animator and movie manager are all hidden.
        if (AppMenu.activeSelf || ParentalLock.GetComponent<ParentLockedPopup>().Fade.Active)
        {
            SetButtons(false);
        }
        else if (!FadeList[0].activeSelf && !DownloadAnimator.activeSelf && !MovieManager.Active)
        {
            Control.HitMask = -1;
            SetButtons(true);
        }


        if (LoadLevel)
        {
            SetButtons(false);
            // On the first frame the loading screen is shown. On later frames the loading text
            // takes the Fader's alpha, so it fades with the fader, and the scene loads once the
            // fader has stopped and 0.4 more seconds have passed.
            if (!LoadingScreen.activeSelf)
            {
                LoadingScreen.SetActive(true);
                LoadingTextObject.GetComponent<TextMesh>().fontSize = 80;
            }
            else
            {
                var col = Fader.CurrentColor;
                var textCol = (Color32)LoadingTextObject.GetComponent<TextMesh>().color;
                LoadingTextObject.GetComponent<TextMesh>().fontSize = 80;
                textCol.a = col.a;
                LoadingTextObject.GetComponent<TextMesh>().color = textCol;
                if (!Fader.IsPlaying)
                {
                    Loadingtimmer += Time.deltaTime;
                    if (Loadingtimmer > 0.4f && LoadLevel)
                    {
                        Application.LoadLevel(LevelName);
                    }
                }
            }
        }

        // A pending scene load blocks movie handling, so a movie never starts while a scene is
        // loading.
        if (!LoadLevel)
        {
            if (LoadMovie)
            {
                SetButtons(false);
                dialayTimmer -= Time.deltaTime;
                if (dialayTimmer <= 0)
                {
                    // Waits until the player has no queued movie, or the queued one has an empty
                    // Id. Example: on the first pass with MovieId 0, the index stays 0,
                    // LoopedFirstTime is set and the countdown overlay fades in. Once MovieId
                    // passes the last movie, the sequence ends and the icons return.
                    if (PlayAll)
                    {
                        if (MoviePlayer._queuedMovie == null)
                        {
                            if (LoopedFirstTime)
                                MovieId += 1;

                            if (MovieId >= MoviePlayer.Movies.Length)
                            {
                                MovieId = 0;
                                LoadMovie = false;
                                SetButtons(true);
                                PlayAll = false;
                                LoopedFirstTime = false;
                            }
                            else
                            {
                                LoopedFirstTime = true;
                                // Restoring the delay here lets the next LoadMovie run wait the
                                // full 0.55 seconds again.
                                dialayTimmer = 0.55f;
                                Loop = true;
                                LoadMovie = false;
                                FadeIn = true;
                            }
                        }
                        else if (MoviePlayer._queuedMovie.Id == "")
                        {
                            LoopedFirstTime = true;
                            if (MovieId >= MoviePlayer.Movies.Length)
                            {
                                MovieId = 0;
                                LoadMovie = false;
                                SetButtons(true);
                                PlayAll = false;
                                LoopedFirstTime = false;
                            }
                            dialayTimmer = 0.55f;
                            Loop = true;
                            LoadMovie = false;
                            FadeIn = true;
                        }

                    }
                    else
                    {
                        // Outside the play-all sequence, LevelName is taken as a movie id and
                        // played at once.
                        MoviePlayer.PlayMovie(LevelName);
                        LoadMovie = false;
                    }
                }
            }
        }
    }
    /// <summary>
    /// Matches sender.Name exactly against the fixed control names. The default branch then checks
    /// for the "link:" and "movie:" prefixes with StartsWithAnyCase and logs any other name.
    /// </summary>
    public void OnClick(IGuiClickable sender, WorldPointer pointer)
    {
        switch (sender.Name)
        {
            case "btn_next":
                {
                    // Starts the slide at once without the slide delay, and restarts the countdown
                    // at 4.
                    LoopTimmer = 4f;
                    Slide = true;
                    break;
                }
            case "Btn_Downlaod":
                {
                    // Update keeps the icons disabled for as long as the movie manager stays
                    // Active.
                    MovieManager.Show();
                    SetButtons(false);

                    break;
                }

            case "btn_CancellDownload":
                {
                    // Marks each queued item as not downloading before clearing the queue, then
                    // stops and disables the streamer. This is the same teardown as
                    // CloseDownloadWindow, but it leaves the manager window open.
                    for (int i = 0; i < MovieLinker.Instance._downloadQueue.Count; i++)
                    {
                        MovieLinker.Instance._downloadQueue[i].Downloading = false;
                    }
                    MovieLinker.Instance._downloadQueue.Clear();
                    MovieLinker.Instance.DownlaodSize = 0;
                    FileStreamer.Instance.TerminateDownload();
                    FileStreamer.Instance.enabled = false;
                    DownloadAnimator.SetActive(false);
                    SetButtons(true);
                    break;
                }

            case "btn_moviedownloader_close":
                {
                    // With at least one queued item, the YesNoObject is shown to ask first; with
                    // an empty queue, the window closes directly.
                    if (MovieLinker.Instance._downloadQueue.Count >= 1)
                    {
                        YesNoObject.SetActive(true);
                    }
                    else
                    {
                        CloseDownloadWindow();
                    }

                    break;
                }
            case "btn_stop":
                {
                    // Ignored while a slide runs. Otherwise it fades the overlay out and resets
                    // every play-all field to its starting value.
                    if (!Slide)
                    {
                        FadeOut = true;
                        LoadMovie = false;
                        PlayAll = false;
                        MovieId = 0;
                        dialayTimmer = 0.55f;
                        LoopedFirstTime = false;
                        Loop = false;
                        LoopTimmer = 5;
                    }
                    break;
                }

            case "Cancell":
                {
                    // Resets the same play-all fields as btn_stop, but starts no fade out and does
                    // not check Slide.
                    LoadMovie = false;
                    PlayAll = false;
                    MovieId = 0;
                    dialayTimmer = 0.55f;
                    LoopedFirstTime = false;
                    Loop = false;
                    LoopTimmer = 5;
                    break;
                }
            case "Info_Balloon":
                {
                    // Opens the parental lock popup. The callback shows AppMenu on success; on
                    // failure it sets every bit of HitMask and disables the icons until Update's
                    // gating turns them back on.
                    ParentLockedPopup.Show(success =>
                    {
                        if (success)
                        {
                            AppMenu.SetActive(true);
                        }
                        else
                        {
                            Control.HitMask = -1;
                            SetButtons(false);
                        }
                    });

                    break;
                }

            case "btn_info_close":
                {
                    // Sets every bit of HitMask before the info screen animates and fades out.
                    Control.HitMask = -1;
                    InfoScreenAnim.Play(0, true);
                    InfoScreenFade.Out();
                    Debug.Log("hmm");
                    break;
                }

            case "Menu_Balloons":
                {
                    // Each scene case sets the scene name and LoadLevel, plays the click sound and
                    // starts the press animation on this transform's child that has the control's
                    // name. FindChild must find that child, or reading gameObject fails.
                    LevelName = "BalloonPop";
                    LoadLevel = true;
                    Button.Play();
                    ClickObject = this.transform.FindChild(sender.Name).gameObject;
                    break;
                }

            case "Menu_Shapes":
                {
                    LevelName = "PutThingInThing";
                    LoadLevel = true;
                    Button.Play();
                    ClickObject = this.transform.FindChild(sender.Name).gameObject;
                    break;
                }

            case "Menu_Paint":
                {
                    LevelName = "Paint";
                    LoadLevel = true;
                    Button.Play();
                    ClickObject = this.transform.FindChild(sender.Name).gameObject;
                    break;
                }

            case "Menu_CalamityCharacter":
                {
                    LevelName = "MusicPanel";
                    LoadLevel = true;
                    Button.Play();
                    ClickObject = this.transform.FindChild(sender.Name).gameObject;
                    break;
                }

            case "Menu_FionaCharacter":
                {
                    LevelName = "TalkingTom";
                    LoadLevel = true;
                    Button.Play();
                    // The press animation, as for the other games.
                    ClickObject = this.transform.FindChild(sender.Name).gameObject;
                    break;
                }

            case "Menu_PaulieCharacter":
                {
                    bool download = false;
                    if (download)
                    {
                        SetButtons(false);
                        DownloadAnimator.SetActive(true);
                    }
                    else
                    {
                        // Starts the play-all sequence: LoadMovie makes Update wait dialayTimmer
                        // and then begin the countdown loop.
                        PlayAll = true;
                        LoadMovie = true;
                    }
                    ClickObject = this.transform.FindChild(sender.Name).gameObject;
                    break;
                }

            case "Menu_CalamityMovie":
                {
                    // These three movie controls only log a message.
                    Debug.Log("TODO: handle this event");
                    break;
                }

            case "Menu_FionaMovie":
                {
                    Debug.Log("TODO: handle this event");
                    break;
                }

            case "Menu_PaulieMovie":
                {
                    Debug.Log("TODO: handle this event");
                    break;
                }

            default:
                {
                    string targetName = sender.Name;

                    if (targetName.StartsWithAnyCase("link:"))
                    {
                        // Every "link:" text is removed before opening. Mailto links open as they
                        // are, and other links get "/en" appended unless the language is Swedish.
                        if (targetName.StartsWithAnyCase("link:mailto"))
                        {
                            Application.OpenURL(targetName.Replace("link:", string.Empty));
                        }
                        else
                        {
                            if (LanguageDatabase.CurrentLanguageString == "Swedish")
                                Application.OpenURL(targetName.Replace("link:", string.Empty));
                            else
                                Application.OpenURL(targetName.Replace("link:", string.Empty) + "/en");
                        }
                    }
                    else if (targetName.StartsWithAnyCase("movie:"))
                    {
                        ClickObject = this.transform.FindChild(sender.Name).gameObject;
                        // The prefix is cut by length, since it matches in any case.
                        LevelName = sender.Name.Substring("movie:".Length);

                        bool download = false;
                        if (download)
                        {
                            SetButtons(false);
                            DownloadAnimator.SetActive(true);
                        }
                        else
                        {
                            // The movie plays at once, without the play-all delay or the countdown
                            // overlay.
                            MoviePlayer.PlayMovie(LevelName);
                        }
                    }
                    else
                    {
                        // Names matching no case or prefix are only logged.
                        Debug.Log("Unhandled gui event for control: " + targetName);
                        break;
                    }
                }
                break;
        }
    }
    /// <summary>
    /// Text submission and list snapping need no handling in this menu.
    /// </summary>
    public void OnSubmit(TextInput sender)
    {
    }
    public void OnSnap(ScrollList sender)
    {
    }

    /// <summary>
    /// Hides the movie manager, then clears the download queue and stops the streamer the same way
    /// the cancel button does, and re-enables the icons. It is called directly when the close
    /// button is pressed with an empty queue.
    /// </summary>
    public void CloseDownloadWindow()
    {
        SetButtons(true);
        MovieManager.Hide();
        for (int i = 0; i < MovieLinker.Instance._downloadQueue.Count; i++)
        {
            MovieLinker.Instance._downloadQueue[i].Downloading = false;
        }
        MovieLinker.Instance._downloadQueue.Clear();
        MovieLinker.Instance.DownlaodSize = 0;
        FileStreamer.Instance.TerminateDownload();
        FileStreamer.Instance.enabled = false;
        DownloadAnimator.SetActive(false);
        SetButtons(true);

        SetButtons(true);
    }
}
#endregion

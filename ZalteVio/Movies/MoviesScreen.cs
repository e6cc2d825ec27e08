/*
 * Shows the movie catalogue as paged icon grids and runs an autoplay slideshow over it. Enabling
 * the screen rebuilds the grid through UpdatePages. A click on a grid icon reaches OnClick through
 * the MovieTag set on it and goes to PlayMovie, which turns away a downloading or locked movie or
 * queues it for LaunchMovie to stream or download after a short delay. AutoPlay starts a state
 * machine that Update drives: fade in the first icon, count down, play, slide to the next playable
 * movie, and repeat until none is left or StopAutoPlay is called; Close then fades out and
 * CloseAutoPlay restores GUI input.
 */
using Rapid;
using Rapid.Sprites;
using Rapid.Unity;
using Rapid.Unity.Behaviours;
using Rapid.Unity.Gui;
using Rapid.Unity.Localization;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using Sprite = Rapid.Sprites.Sprite;

namespace ZalteVio.Movies
{
    public class MoviesScreen : MonoExtended, IMovieCollection, IGuiEventReciever
    {
        /// <summary>
        /// Autoplay phases run by Update: None idles, StartAutoPlay fades the first icon in,
        /// PlayAuto counts down and plays, NextMovie slides to the next icon, and Close fades out
        /// and then calls CloseAutoPlay.
        /// </summary>
        public enum State
        {
            None,
            StartAutoPlay,
            PlayAuto,
            NextMovie,
            Close
        }

        /// <summary>
        /// Multiplies RTime.SmoothDelta for fade-ins; StopAutoPlay also uses it as the timer value
        /// when entering Close.
        /// </summary>
        private const float FadeSpeed = 2f;

        /// <summary>
        /// Singleton.
        /// </summary>
        public static MoviesScreen Instance = null;

        /// <summary>
        /// List of the Movie data.
        /// </summary>
        public MovieInfo[] Movies;

        /// <summary>
        /// Logical pages.
        /// </summary>
        public Transform[] Pages;

        /// <summary>
        /// UpdatePages puts PageRows * PageColumns icons on each page, so Pages needs one entry for
        /// each such group of shown movies.
        /// </summary>
        public int PageRows = 3;

        public int PageColumns = 3;

        /// <summary>
        /// Center ofset for each page.
        /// </summary>
        public Vector2 PageCenterOffset;

        /// <summary>
        /// Returns the Movies array itself, not a copy, so changes made through it affect this
        /// screen.
        /// </summary>
        public MovieInfo[] MovieData
        {
            get
            {
                return Movies;
            }
        }

        /// <summary>
        /// Source for movie icons.
        /// </summary>
        public PoolReference MovieIconPool;

        /// <summary>
        /// Pool for the lock icon that UpdatePages lays over the icon of each locked movie.
        /// </summary>
        public PoolReference LockIconPool;

        public AudioReference LockedSound;

        /// <summary>
        /// Pool for the autoplay reel icons; SpawnGetIcon parents them under NextMovieAnimator.
        /// </summary>
        public PoolReference MovieIconNoBtn;

        /// <summary>
        /// Seconds counted down in PlayAuto before each movie plays; also sets the first countdown
        /// value shown.
        /// </summary>
        public float AutoPlayInterval = 3f;

        /// <summary>
        /// Its transform carries the reel icons; the NextMovie state waits for it to stop before
        /// advancing.
        /// </summary>
        public EaseAnimator2 NextMovieAnimator;

        public TextMesh CountDown;

        /// <summary>
        /// Fade.In starts autoplay and Fade.Out ends it; the Close state waits until it stops
        /// playing.
        /// </summary>
        public ColorTweener Fade;

        public GameObject AutoPlayScreen;

        public TextMesh NextMovieText;

        private State _state;

        /// <summary>
        /// Index into Movies of the current autoplay title; -1 means before the first, so the next
        /// forward search starts at index 0.
        /// </summary>
        private int _autoPlayIndex = -1;

        /// <summary>
        /// Shared timer: the countdown in PlayAuto, and in NextMovie the short wait before the
        /// slide animation starts.
        /// </summary>
        private float _autoPlayTimer;

        /// <summary>
        /// Last whole-second value written to CountDown, so the text is rebuilt only when it
        /// changes.
        /// </summary>
        private int _countDown;

        /// <summary>
        /// Index 0 is the movie being shown and index 1, when present, the incoming one placed at x
        /// 200.
        /// </summary>
        private List<Sprite> _iconReel;

        /// <summary>
        /// Hand-off from PlayMovie to LaunchMovie; it holds one movie, so a later PlayMovie within
        /// the delay replaces it.
        /// </summary>
        private MovieInfo _queuedMovie;

        /// <summary>
        /// Icons and lock icons of the current page layout.
        /// </summary>
        private List<IPooled> _pageIcons = new List<IPooled>();

        protected override void Awake()
        {
            base.Awake();

            Instance = this;
            _iconReel = new List<Sprite>(8);
        }

        private void OnEnable()
        {
            // Every enable rebuilds the grid and refreshes the state of each movie, so lock and
            // hidden changes made while disabled show up here.
            UpdatePages();
        }

        private void Update()
        {
            switch (_state)
            {
                case State.None:
                    break;
                case State.Close:
                    {
                        // Each active reel icon fades out every frame; FadeOutIcon despawns an
                        // icon once it reaches zero opacity, which is why inactive ones are
                        // skipped.
                        for (int i = 0; i < _iconReel.Count; ++i)
                        {
                            Sprite child = _iconReel[i];
                            if (!child.Active)
                            {
                                continue;
                            }

                            // Fade out icon
                            FadeOutIcon(child, FadeSpeed * 2f);
                        }

                        // Waits for the Fade.Out started in StopAutoPlay before CloseAutoPlay
                        // clears the reel and restores input.
                        if (!Fade.IsPlaying)
                        {
                            CloseAutoPlay();
                        }
                        break;
                    }
                case State.StartAutoPlay:
                    {
                        // PlayAuto starts only once this icon reaches full opacity of 255, so the
                        // countdown stays hidden until then.
                        Sprite icon = _iconReel[0];

                        icon.OpacityPercent += RTime.SmoothDelta * FadeSpeed;
                        

                        // Start playback.
                        if (icon.Opacity >= 255)
                        {
                            _state = State.PlayAuto;
                            _autoPlayTimer = AutoPlayInterval;
                            CountDown.gameObject.SetActive(true);
                        }
                        break;
                    }
                case State.PlayAuto:
                {
                    
                    // The display is the ceiling of the remaining time: with AutoPlayInterval 3, a
                    // timer of 2.4 shows 3 and 1.9 shows 2.
                    _autoPlayTimer -= RTime.Delta;
                    int cur = Mathr.CeilInt(_autoPlayTimer);
                    if (cur != _countDown)
                    {
                        _countDown = cur;
                        CountDown.text = _countDown.ToString();
                    }

                    // Launch movie clip.
                    if (_autoPlayTimer <= 0f)
                    {
                        // In the editor only the log runs and the movie is not played, but the
                        // reel still moves on.
                        Debug.Log("Play movie " + Movies[_autoPlayIndex].Id);
                        if (!Application.isEditor)
                        {
                            PlayMovie(Movies[_autoPlayIndex]);
                        }

                        NextMovie();
                    }
                    break;
                }
                case State.NextMovie:
                {
                    // The timer of 1 set by NextMovie delays the slide; the fades below begin only
                    // once it has run out.
                    if (_autoPlayTimer > 0f)
                    {
                        _autoPlayTimer -= RTime.Delta;
                        if (_autoPlayTimer <= 0f)
                        {
                            NextMovieAnimator.Play(0, false);
                        }
                    }
                    else
                    {
                        // First position, fade in.
                        if (_iconReel.Count >= 2)
                        {
                            // The incoming icon fades in while the outgoing one fades out;
                            // FadeOutIcon may despawn the old one early, but it stays in the list
                            // until RemoveIconAt below.
                            Sprite icon = _iconReel[1];
                            icon.OpacityPercent += RTime.SmoothDelta * FadeSpeed;
                            
                            // Remove old icon.
                            if (FadeOutIcon(_iconReel[0], FadeSpeed))
                            {
                            }
                        }

                        // When the slide finishes, the old icon leaves the reel, the incoming one
                        // becomes index 0, positions are reset and a fresh countdown begins.
                        if (!NextMovieAnimator.IsPlaying)
                        {
                            RemoveIconAt(0);
                            ResetAnimator();
                            _autoPlayTimer = AutoPlayInterval;
                            _state = State.PlayAuto;
                        }
                    }
                    break;
                }
            }
        }

        /// <summary>
        /// After RemoveIconAt(0), index 0 is the icon that was placed at x 200; zeroing both it and
        /// the animator puts it back at the origin for the next slide, so the reel must not be
        /// empty here.
        /// </summary>
        private void ResetAnimator()
        {
            NextMovieAnimator.Stop();
            _iconReel[0].transform.localPosition = Vector3.zero;
            NextMovieAnimator.transform.localPosition = Vector3.zero;
        }

        /// <summary>
        /// Returns true once the icon is fully transparent and has gone back to its pool. The speed
        /// argument is not used.
        /// </summary>
        private bool FadeOutIcon(Sprite icon, float speed)
        {
            icon.OpacityPercent -= RTime.SmoothDelta;
            if (icon.Opacity == 0)
            {
                icon.GetComponent<PooledObject>().DeSpawn();
                return true;
            }
            return false;
        }

        private Sprite SpawnGetIcon(MovieInfo movie)
        {
            // Reel icons start invisible at the origin of the animator; callers fade them in, and
            // NextMovie moves the new one aside.
            IPooled pooled = MovieIconNoBtn.SpawnGet();
            pooled.transform.parent = NextMovieAnimator.transform;
            pooled.transform.localPosition = Vector3.zero;
            Sprite child = pooled.GetComponent<Sprite>();
            child.SetType(movie.Icon);
            child.Opacity = 0;
            return child;
        }

        /// <summary>
        /// Despawns and drops the icon, so later entries shift down by one.
        /// </summary>
        private void RemoveIconAt(int index)
        {
            Sprite toRemove = _iconReel[index];
            toRemove.GetComponent<PooledObject>().DeSpawn();
            _iconReel.RemoveAt(index);
        }

        private void UpdateNextMovieLabel(string id)
        {
            NextMovieText.text = LanguageDatabase.GetText(id);
        }

        /// <summary>
        /// Stop the autoplay.
        /// </summary>
        public void CloseAutoPlay()
        {
            // MoveAutoPlayIndex can leave the index at Movies.Length after running off the end;
            // resetting it to -1 lets the next AutoPlay search from the start.
            if (_autoPlayIndex >= Movies.Length)
            {
                _autoPlayIndex = -1;
            }

            _state = State.None;
            for (int i = 0; i < _iconReel.Count; ++i)
            {
                _iconReel[i].DeSpawn();
            }
            _iconReel.Clear();
            AutoPlayScreen.SetActive(false);
            // -1 has every bit set, so all layers take GUI hits again, undoing the mask that
            // AutoPlay set.
            Control.HitMask = -1;
        }

        /// <returns>True iff a new index was set.</returns>
        private bool MoveAutoPlayIndex(int direction)
        {
            // Moves the field itself; with a direction of 1 or -1 it is left just outside the
            // array, at -1 or Movies.Length, when no playable movie is found.
            direction = Mathr.Sign(direction);
            _autoPlayIndex += direction;
            while (_autoPlayIndex >= 0 && _autoPlayIndex < Movies.Length)
            {
                if (Movies[_autoPlayIndex].CanPlay)
                {
                    return true;
                }
                _autoPlayIndex += direction;
            }
            return false;
        }

        /// <summary>
        /// Unlike MoveAutoPlayIndex, this leaves the field alone and returns -1 when no playable
        /// movie lies in that direction. Example: with playable indices 0, 2 and 5, going forward
        /// from 2 gives 5, and going forward from 5 gives -1.
        /// </summary>
        private int GetNextMovie(int fromIndex, int direction)
        {
            direction = Mathr.Sign(direction);
            fromIndex += direction;
            for (; fromIndex >= 0 && fromIndex < Movies.Length; fromIndex += direction)
            {
                if (Movies[fromIndex].CanPlay)
                {
                    return fromIndex;
                }
            }
            return -1;
        }

        /// <summary>
        /// Load next movie in line.
        /// </summary>
        public void NextMovie()
        {
            // Ignored while a slide is still animating, so a second call cannot start another
            // transition mid-slide.
            if (NextMovieAnimator.IsPlaying)
            {
                return;
            }

            // Past the last playable title, StopAutoPlay runs with the index already at -1, so the
            // next AutoPlay starts over from the first.
            _autoPlayIndex = GetNextMovie(_autoPlayIndex, 1);
            if (_autoPlayIndex < 0)
            {
                // No more movies to render.
                StopAutoPlay(false);
                return;
            }

            // To wait for next frame to display next icon.
            _autoPlayTimer = 1f;

            _state = State.NextMovie;

            UpdateNextMovieLabel(Movies[_autoPlayIndex].Id);
            Sprite icon = SpawnGetIcon(Movies[_autoPlayIndex]);

            // Remove fading icon.
            if (_iconReel.Count >= 2)
            {
                // A leftover incoming icon at index 1 is dropped so the new one takes that slot.
                RemoveIconAt(1);
            }

                // Add so it fades in.
            _iconReel.Add(icon);
            // Starts the new icon 200 units to the side of the current one; ResetAnimator returns
            // it to the origin after the slide.
            icon.transform.SetLocalPosition(200, 0);
        }

        /// <summary>
        /// Start the auto play mode.
        /// </summary>
        public void AutoPlay()
        {
            // With no playable title left, the index goes back before the first and autoplay does
            // not start.
            if (!MoveAutoPlayIndex(1))
            {
                _autoPlayIndex = -1;
                return;
            }
            // Block all gui input
            Control.HitMask = Mask.SetFlagAt(0, LayerMask.NameToLayer("GuiLayer2"), true);

            // The mask set above stays until CloseAutoPlay restores it; from here Update drives
            // the phases, starting with the fade-in of the icon added below.
            _state = State.StartAutoPlay;
            UpdateNextMovieLabel(Movies[_autoPlayIndex].Id);
            // The countdown shows the full interval, for example 3 for 3 seconds, but stays hidden
            // until the first icon has faded in.
            _countDown = Mathr.CeilInt(AutoPlayInterval);
            CountDown.text = _countDown.ToString();
            CountDown.gameObject.SetActive(false);
            _iconReel.Add(SpawnGetIcon(Movies[_autoPlayIndex]));
            AutoPlayScreen.SetActive(true);

            Fade.In();
        }

        public void StopAutoPlay(bool userCancel)
        {
            // During a slide the outgoing icon is removed, so ResetAnimator zeroes the incoming
            // one.
            if (_state == State.NextMovie)
            {
                RemoveIconAt(0);
            }

            // Stepping back to the previous playable title makes the next AutoPlay, which moves
            // forward first, resume at the interrupted movie. With playable indices 0, 2 and 5,
            // cancelling at 2 stores 0 and AutoPlay resumes at 2, while cancelling at 0 stores -1.
            if (userCancel && _autoPlayIndex >= 0)
            {
                // Get the last playbackable point in time
                _autoPlayIndex = GetNextMovie(_autoPlayIndex, -1);
            }

            CountDown.gameObject.SetActive(false);


            ResetAnimator();

            _state = State.Close;
            _autoPlayTimer = FadeSpeed;
            Fade.Out();
            Debug.Log("Stopped playback");
        }

        /// <summary>
        /// Refreshes each movie's state (nothing else initializes these movies) and lays out an
        /// icon per shown movie, PageRows x PageColumns a page, centred on the page plus
        /// PageCenterOffset; a locked movie gets a lock icon on top. Both carry the MovieInfo that
        /// OnClick reads.
        /// </summary>
        private void UpdatePages()
        {
            // Icons of the previous layout go back to their pools.
            foreach (IPooled old in _pageIcons)
                old.DeSpawn();
            _pageIcons.Clear();

            int perPage = PageRows * PageColumns;
            int n = 0;
            foreach (MovieInfo movie in Movies)
            {
                movie.Initialize();
                movie.UpdateState();
                if (movie.Hidden)
                    continue;

                // Only shown movies advance n, so hidden ones leave no gap; n / perPage picks the
                // page and the remainder picks the cell. For example, with a 3 x 3 grid the
                // eleventh shown movie, n = 10, goes to page 1, cell 1.
                Transform page = Pages[n / perPage];
                int cell = n++ % perPage;
                Sprite icon = SpawnPageIcon(MovieIconPool, movie, page).GetComponent<Sprite>();
                icon.SetType(movie.Icon);
                Vector2 size = icon.Size2;
                // Cells are centred on the page: in a 3 x 3 grid, cell 1 is column 1 and row 0,
                // giving an x offset of 0 widths and a y offset of +1 height, the top middle slot.
                // Spacing uses the size of each icon after SetType.
                icon.transform.localPosition = new Vector3(PageCenterOffset.x + (cell % PageColumns - (PageColumns - 1) * 0.5f) * size.x,
                    PageCenterOffset.y + ((PageRows - 1) * 0.5f - cell / PageColumns) * size.y, 0f);
                // The lock icon sits at the same x and y with z one less, and it carries the same
                // MovieTag, so clicking it also reaches PlayMovie.
                if (movie.Locked)
                    SpawnPageIcon(LockIconPool, movie, page).transform.localPosition = icon.transform.localPosition - Vector3.forward;
            }
        }

        private IPooled SpawnPageIcon(PoolReference pool, MovieInfo movie, Transform page)
        {
            // Each spawned icon is tagged with its movie, sends its GUI events to the OnClick of
            // this object, and is recorded in _pageIcons so the next rebuild despawns it.
            IPooled icon = pool.SpawnGet();
            icon.transform.parent = page;
            icon.GetComponent<MovieTag>().Data = movie;
            icon.GetComponent<Control>().ReciverObject = gameObject;
            _pageIcons.Add(icon);
            return icon;
        }

        /// <summary>
        /// Wait this time until the video is loaded, this is unfortunately, since we cannot
        /// rely on any callback from the video player.
        /// </summary>
        /// <param name="delay"></param>
        /// <returns></returns>
        private IEnumerator LaunchMovie(float delay)
        {
            // Wait at least 2 frame before loading a video stream.
            yield return new WaitForEndOfFrame();
            // PlayMovie passes 0.5, so launch comes half a second after the end-of-frame wait.
            yield return new WaitForSeconds(delay);

            // The queued movie is taken and cleared only after the wait, so the movie queued last
            // is the one launched.
            MovieInfo video = _queuedMovie;
            _queuedMovie = null;


            // Local movies stream with true as the second argument. Free movies not marked
            // FreeStreaming stream once, with StreamedFree recording that, and are downloaded on
            // later plays. All other movies stream with false.
            if (video.Local)
            {
                // Play case 3.
                MovieLinker.Instance.StreamMovie(video.Id, true);
            }
            else if (video.Free && !video.FreeStreaming)
            {
                // Case 1
                // Not yet streamed, stream first time.
                if (!video.HasStreamedFree)
                {
                    video.StreamedFree();
                    MovieLinker.Instance.StreamMovie(video.Id, false);
                }
                else
                {
                    MovieLinker.Instance.Download(video);
                }
            }
            else
            {
                // Play case 2.
                MovieLinker.Instance.StreamMovie(video.Id, false);
            }
        }

        private void PlayMovie(MovieInfo video)
        {
            if (Application.isEditor)
            {
                Debug.Log("Clicked " + video.Id + " " + MovieLinker.Instance.GetServerUrl(video.Id));
                // In the editor, holding Left Alt opens the LocalPath of MovieLinker instead of
                // playing.
                if (Input.GetKey(KeyCode.LeftAlt))
                {
                    Application.OpenURL(MovieLinker.Instance.LocalPath);
                    return;
                }
            }

            // A movie that is already downloading ignores the click.
            if (video.Downloading)
            {
                return;
            }

            if (video.Locked)
            {
                // Locked movies show the LockedMovies text on the error popup for 2 seconds, play
                // LockedSound and are not queued.
                PopupDialog.ShowPopup(LanguageDatabase.GetText("LockedMovies"), 2f, true);
                LockedSound.Play();
                return;
            }

            _queuedMovie = video;
            StartCoroutine(LaunchMovie(0.5f));
        }

        #region IGuiEventReciever implementation

        public void OnClick(IGuiClickable sender, WorldPointer pointer)
        {
            // Also handle lock icons pressed events.
            Control control = sender as Control;
            // Movie icons and lock icons both carry a MovieTag set by SpawnPageIcon, so either one
            // leads to the same movie.
            MovieTag movieTag = control.GetComponent<MovieTag>();
            MovieInfo movie = movieTag.Data;

            // Ok, lets play the movie.
            PlayMovie(movie);
        }

        /// <summary>
        /// Left empty; only clicks are handled.
        /// </summary>
        public void OnSubmit(TextInput sender)
        {
        }

        public void OnSnap(ScrollList sender)
        {
        }

        #endregion
    }
}

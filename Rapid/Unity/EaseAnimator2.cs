using UnityEngine;
using System;
using System.Xml.Serialization;
using Rapid.Collections;
using Rapid.Xml;
using Object = UnityEngine.Object;


namespace Rapid.Unity
{
    /// <summary>
    /// Ease animator is a `script` component that runs a series of transition animations.
    /// </summary>
    [AddComponentMenu("Rapid/Animation/Ease animator 2D")]
    public class EaseAnimator2 : MonoExtended, IObject, IAnimator, IEaseAnimator
	{
        /// <summary>
        /// The using real-time for the animator.
        /// </summary>
        public static bool UseRealTime = false;

        /// <summary>
        /// The animations that this animator will use.
        /// </summary>
		[SerializeField]
        private EaseAnimationCollection2 _animations;

        /// <summary>
        /// The animations that this animator will use.
        /// </summary>
        public EaseAnimationCollection2 Animations { get { return _animations; } }

        /// <summary>
        /// The current animation that is playing or null if only updating.
        /// </summary>
        private EaseAnimation2 _currentAnimation = null;

        /// <summary>
        /// The default animation that will be played if auto playing is on and no other animation is specified
        /// </summary>
        [SerializeField]
        private int _defaultAnimation = 0;

        /// <summary>
        /// Whether or not to play proper animation automatically at startup.
        /// </summary>
        [SerializeField]
        private bool _autoPlay = true;

        /// <summary>
        /// Delay before the animator should actually start animating
        /// </summary>
        [SerializeField]
        private float _delay = 0f;

        /// <summary>
        /// Current time before the animation starts
        /// </summary>
        private float _delayTimer = 0f;

        /// <summary>
        /// Last real world time if the animator is using real-time animation
        /// </summary>
        private double _lastRealTime = 0.0;

        /// <summary>
        /// The time in the animation (not percent)
        /// </summary>
        private float _runningTime = 0f;

        /// <summary>
        /// The animation progress from 0 to 1.0
        /// </summary>
        private float _percentage = 0f;

        /// <summary>
        /// The speed factor of the animation that scales the current returned delta - this could be used to artificially add more can less time to the clock. 
        /// </summary>
        [SerializeField]
        private float _speedScale = 1f;

        /// <summary>
        /// true if animation should use local (parent related) positions, false if it should use game-world (global) positions.
        /// </summary>
        [SerializeField]
        private bool _useLocal = false;

        /// <summary>
        /// true if animations origin (start like alpha = 0) should be add to the current position of this object., false if it should not.
        /// </summary>
        [SerializeField]
        private bool _startFromOrigin = false;

        /// <summary>
        /// If true, it will move instead of transform. so if in the first frame an eased object is at 0.2,0,0 and in the second frame its at 0.4,0,0, then in the next frame it is still 0.2 away but at 0.6,0,0.
        /// </summary>
        [SerializeField]
        private bool _relativeTransformation = false;

        /// <summary>
        /// The last position of the eased object
        /// </summary>
        private Vector2 _lastPosition = Vector2.zero;

        /// <summary>
        /// The loop setting for the animator.
        /// </summary>
        [SerializeField]
        private LoopMode _loop = LoopMode.None;

        /// <summary>
        /// If true, the animator should traverse the animation in the returned direction, restarting at the start rather then at the end once done.
        /// </summary>
        [SerializeField]
        private bool _reverse = false;

        /// <summary>
        /// Whether or not to flip in x direction
        /// </summary>
        [SerializeField]
        private bool _flipX = false;

        /// <summary>
        /// Whether or not to flip in y direction.
        /// </summary>
        [SerializeField]
        private bool _flipY = false;

        /// <summary>
        /// True if anything should be animated accordingly
        /// </summary>
        public bool UsePosition = true;
        /// <summary>
        /// True if anything should be animated accordingly
        /// </summary>
        public bool UseRotation = true;
        /// <summary>
        /// True if anything should be animated accordingly
        /// </summary>
        public bool UseScale = true;

        /// <summary>
        /// Flags for the animator settings
        /// </summary>
        [SerializeField, HideInInspector]
        private Options _flags = Options.Defaut;

        /// <summary>
        /// Options as bit flags.
        /// </summary>
        [Flags]
        public enum Options
        {     
            None = 0,
            /// <summary>
            /// Use position in the spawned effects.
            /// </summary>
            UsePosition = 1 << 0,
            /// <summary>
            /// Use rotation in the spawned effects.
            /// </summary>
            UseRotation = 1 << 1,
            /// <summary>
            /// Use scale in the spawned effects.
            /// </summary>
            UseScale = 1 << 2,
            /// <summary>
            /// Should the effects use local positions (parented) rather then world positions.
            /// </summary>
            Local = 1 << 3,
            /// <summary>
            /// Should the effects flip in x coordinatse.
            /// </summary>
            FlipX = 1 << 4,
            /// <summary>
            /// Should the effects flip in y coordinates.
            /// </summary>
            FlipY = 1 << 5,
            /// <summary>
            /// Should the owner be deactivated when the animation is done.
            /// </summary>
            DisableWhenDone = 1 << 6,
            /// <summary>
            /// Should the owner be activated when animation starts.
            /// </summary>
            ActivateOnPlay = 1 << 7,
            /// <summary>
            /// Should the position be offset by its origin position (to move-from move-to).
            /// </summary>
            StartFromOrigin = 1 << 8,
            /// <summary>
            /// Should the effect be de-activated on startup.
            /// </summary>
            DisableOnAwake = 1 << 9,

            /// <summary>
            /// Only the three channel bits are on by default; the activation and despawn behaviours
            /// start off.
            /// </summary>
            Defaut = UsePosition | UseRotation | UseScale
        }

        public bool IsPlaying { get { return enabled; } }

        public float Delay { get { return _delay; } set { _delay = value; } }

        /// <summary>
        /// The setter assigns the field and then passes the same value to SetTime, which assigns it
        /// again and re-samples the pose.
        /// </summary>
        public float AnimationTime { get { return _runningTime; } set { SetTime(_runningTime = value); } }

        public float AnimationPercent { get { return _percentage; } set { SetPercent(value); } }

        public EaseAnimation2 CurrentAnimation { get { return _currentAnimation; } }


        private Vector3 _startPosition = Vector3.zero;
        public Vector3 Origin{ get { return _startPosition; } set{ _startPosition = value; } }

        public LoopMode LoopMode { get { return _loop; } set { _loop = value; } }
        public bool Reverse { get { return _reverse; } set { _reverse = value; } }
        public bool FlipX { get { return _flipX; } set { _flipX = value; } }
        public bool FlipY { get { return _flipY; } set { _flipY = value; } }

        public bool UseLocal { get { return _useLocal; } set { _useLocal = value; } }
        public bool StartFromOrigin { get { return _startFromOrigin; } set { _startFromOrigin = value; } }


        /// <summary>
        /// Should the owner be deactivated when the animation is done.
        /// </summary>
        /// <value>True if the the owner should be deactivated when animation is done.</value>
        public bool DisableWhenDone { get { return GetFlags(Options.DisableWhenDone); ; } set { SetFlags(Options.DisableWhenDone, value); ; } }

        /// <summary>
        /// Should the owner be activated when animation starts.
        /// </summary>
        /// <value>True if the the owner should be activated.</value>
        public bool ActivateOnPlay { get { return GetFlags(Options.ActivateOnPlay); } set { SetFlags(Options.ActivateOnPlay, value); } }

        /// <summary>
        /// Should the effect be de-activated on startup.
        /// </summary>
        /// <value>True if the owner should be de-activated on startup.</value>
        public bool DisableOnAwake { get { return GetFlags(Options.DisableOnAwake); } set { SetFlags(Options.DisableOnAwake, value); } }


        public Options Flags { get { return _flags; } set { _flags = value; } }

        #region Flags

        /// <summary>
        /// Gets whether or not the given flags is on (checks binary mask).
        /// </summary>
        /// <returns><c>true</c>, if flags is on, <c>false</c> otherwise.</returns>
        /// <param name="flags">True if --flags-- is on and false if it is off.</param>
        public bool GetFlags(Options flags)
        {
            // True only when every bit in the mask is set, so a combined mask needs all of its
            // bits.
            return (_flags & flags) == flags;
        }

        /// <summary>
        /// Sets whether or not the given flags should be on.
        /// </summary>
        /// <returns><c>true</c>, if flags is on, <c>false</c> otherwise.</returns>
        /// <param name="flags">True if --flags-- should be on and false if they should be off (checks binary mask)..</param>
        public void SetFlags(Options flags, bool on)
        {
            if (on) _flags |= flags; else _flags &= ~flags;
        }

        /// <summary>
        /// Toggles the given flag.
        /// </summary>
        /// <param name="flag">Flag.</param>
        public void ToggleFlag(Options flag)
        {
            _flags ^= flag;
        }

        #endregion

        /// <summary>
        /// Init must run before Play so the origin is captured before the first Animate moves the
        /// transform.
        /// </summary>
        protected override void Awake()
        {
            base.Awake();
            Init();
            if (_autoPlay)
                Play(_defaultAnimation, _reverse, _delay);
            else
            {
                _currentAnimation = GetAnimation(_defaultAnimation);
                if (_currentAnimation != null)
                {
                    _runningTime = 0f;
                    // In reverse the idle pose is held at the end of the animation.
                    _percentage = !_reverse ? 0f : 1f;
                }
                // Disabling stops Update; the animator stays idle until Play or SetAnimation
                // re-enables it.
                enabled = false;
            }

            if (DisableOnAwake)
                SetActive(false);
        }

        /// <summary>
        /// Should be called to initilize before first use - a second call will reset ALL values - is called at startup automatically in Awake()
        /// </summary>
        protected void Init()
        {
            // The origin is read in the same space that Animate later writes, world or local.
            _startPosition = (!_useLocal) ? transform.position : transform.localPosition;

            if (_animations == null) return;

            // Go through all animations and initialize it.
            for (var i = 0; i < _animations.Animations.Count; ++i)
            {
                if (_animations.Animations[i] != null)
                    _animations.Animations[i].Initialize(null);
            }
        }

        /// <summary>
        /// Ons the start.
        /// </summary>
        protected virtual void Start()
        {

        }

        /// <summary>
        /// Ons the update.
        /// </summary>
        protected virtual void Update()
        {
            float delta;

            if (UseRealTime)
            {
                // Real-time mode measures the gap since the previous frame, or since the animator
                // was enabled.
                delta = (float)(RTime.RealTimeSinceStartup - _lastRealTime) * _speedScale;
                _lastRealTime = RTime.RealTimeSinceStartup;
            }
            else
                delta = RTime.SmoothDelta * _speedScale;

            Step(delta);
        }

        /// <summary>
        /// Starts the real-time count here, so time spent disabled is not played through.
        /// </summary>
        void OnEnable()
        {
            _lastRealTime = RTime.RealTimeSinceStartup;
        }

        /// <summary>
        /// Step the specified delta that is the deltatime.
        /// </summary>
        /// <param name="delta">The delta time.</param>
        public void Step(float delta)
        {
            // Delay stuff first
            if (_delayTimer < _delay)
            {
                // The frame that ends the delay also advances the animation, by its whole delta
                // rather than by the time left over.
                _delayTimer += delta;
                if (_delayTimer < _delay) return;
            }

            #region Animating

            // Without an animation the component disables itself rather than failing every frame.
            if (_currentAnimation == null)
            { enabled = false; return; }

            _runningTime += delta;
            // Example: 0.5 s run into a 2 s animation gives t = 0.25, so the percentage is 0.25
            // forward or 0.75 in reverse.
            var t = _runningTime * _currentAnimation.TimeLengthInverse;

            _percentage = _reverse ? (1.0f - t) : t;
            // The end is judged on the raw t, so reverse playback ends when its percentage reaches
            // 0.
            if (t >= 1.0f)
                ReachedEnd(); // Calls Animate() on its own
            else
                Animate();

            #endregion
        }

        /// <summary>
        /// Changes the animation to the given time
        /// </summary>
        /// <param name="time">Time.</param>
        public void SetTime(float time)
        {
            _runningTime = time;
            // Needs a current animation; with none it throws on the inverse.
            var t = _runningTime * _currentAnimation.TimeLengthInverse;

            _percentage =  _reverse ? (1.0f - t) : t;
            Animate();
        }

        /// <summary>
        /// Changes the animation to the given percentage.
        /// </summary>
        /// <param name="percent">Percent.</param>
        public void SetPercent(float percent)
        {
            _percentage = percent;
            // The percent is the pose's, as the getter gives it; in reverse the running time is
            // measured from the far end.
            _runningTime = (_reverse ? (1.0f - percent) : percent) * _currentAnimation.TimeLength;
            Animate();
        }

        /// <summary>
        /// This function performs the actual animating at the current time and percentage - this functions call the required eases on the target properties.
        /// </summary>
        public void Animate()
        {
            if (UsePosition)
            {
                var pos = _currentAnimation.GetPosition(_percentage);

                // Apply flip
                pos.x = _flipX ? (-pos.x) : pos.x;
                pos.y = _flipY ? (-pos.y) : pos.y;

                // Relative movement is a bit trickeir
                if (_relativeTransformation)
                {
                    // Relative mode applies only this frame's change, so other movement of the
                    // object is kept and accumulates.
                    var delta = pos - _lastPosition;
                    _lastPosition += delta;

                    if (_useLocal)
                        transform.localPosition += (Vector3)delta;
                    else
                        transform.position += (Vector3)delta;
                }
                else
                {

                    // Example: eased (2, 1) with origin (5, 0, 3) and start-from-origin gives (7,
                    // 1); z is then replaced by the current z.
                    Vector3 position = new Vector3(pos.x, pos.y, 0); // For easy usage


                    // Move from some other starting position?
                    if (_startFromOrigin)
                        position += Origin;

                    // Push-out
                    _lastPosition = position;


                    // Make sure z-order stays the same (auto updated by other animator settings)
                    position.z = (_useLocal) ? transform.localPosition.z : transform.position.z;


                    if (_useLocal)
                        transform.localPosition = position;
                    else
                        transform.position = position;

                }

            }

            if (UseRotation)
            {

                // Rotation is only about z; any x or y rotation on the transform is overwritten.
                var q = Quaternion.Euler(0.0f, 0.0f, _currentAnimation.GetRotation(_percentage));

                if (_useLocal)
                    transform.localRotation = q;
                else
                    transform.rotation = q;

            }

            if (UseScale)
            {

                // z scale is read back and kept so only x and y are animated.
                var scale = transform.localScale;
                var easedScale = _currentAnimation.GetScale(_percentage);

                scale.x = easedScale.x;
                scale.y = easedScale.y;

                transform.localScale = scale;
            }
        }

        public void Rewind()
        {
            _runningTime = 0.0f;
            _percentage = !_reverse ? 0.0f : 1.0f;
        }

        private void MoveToEnd()
        {
            // With no animation the time stays at zero while the percentage is still set to the
            // end.
            _runningTime = (_currentAnimation == null) ? 0f : _currentAnimation.TimeLength;
            _percentage = !_reverse ? 1f : 0f;
        }

        public void Stop()
        {
            // The final pose is applied before disabling so the object rests at the end frame.
            MoveToEnd();
            if (_currentAnimation != null)
                Animate();
            enabled = false;

            if (GetFlags(Options.DisableWhenDone))
                DeSpawn();
        }

        private void ReachedEnd()
        {
            MoveToEnd();

            // Loop must run between MoveToEnd and Animate: a restart or reverse flip changes the
            // pose Animate applies.
            Loop();

            Animate();

        }

        /// <summary>
        /// Do the action specified by the animator loop setting.
        /// </summary>
        public void Loop()
        {
            switch (_loop)
            {

                // Loop endlessly
                case LoopMode.Loop:
                    OnLoop();
                    break;

                case LoopMode.PingPong:
                    // Flipping direction before the restart makes the new pass begin from the side
                    // just reached.
                    _reverse = !_reverse;
                    OnLoop();
                    break;

                default:
                    OnEnd();
                    break;
            }
        }

        /// <summary>
        /// Called when the animation should be looped - default action restarts the animation.
        /// </summary>
        protected virtual void OnLoop()
        {
            RestartAnimation();
        }

        /// <summary>
        /// Called when the animation reach its end and loop setting is set to "Once" - default action calls next animation or stops the animator.
        /// </summary>
        protected virtual void OnEnd()
        {
            // A chained animation always plays forward with no delay, whatever the current
            // direction.
            if (_currentAnimation.Next != null)
            {
                Play(_currentAnimation.Next, false, 0f);
            }
            else
            {
                enabled = false;

                if (DisableWhenDone)
                    DeSpawn();
            }
        }

        /// <summary>
        /// Gets the animation by index
        /// </summary>
        /// <returns>The animation.</returns>
        /// <param name="index">Index.</param>
        public EaseAnimation2 GetAnimation(int index)
        {
            return _animations != null ? _animations.GetAnimation(index) : null;
        }

        /// <summary>
        /// Gets the animation by name
        /// </summary>
        /// <returns>The animation.</returns>
        /// <param name="name">Name.</param>
        public EaseAnimation2 GetAnimation(string name)
        {
            return _animations != null ? _animations.GetAnimation(name) : null;
        }

        /// <summary>
        /// Play the animation specified by index.
        /// </summary>
        /// <param name="anim">Index to animation.</param>
        public void Play(int anim)
        {
            Play(GetAnimation(anim), _reverse, _delay);
        }

        public void Play(int anim, bool reversed)
        {
            Play(GetAnimation(anim), reversed, _delay);
        }

        public void Play(int anim, bool reversed, float delay)
        {
            Play(GetAnimation(anim), reversed, delay);
        }


        public void Play(string anim, bool reversed, float delay)
        {
            var a = GetAnimation(anim);

            if (a == null)
            { Debug.LogWarning("Animation " + anim + " does not exist"); return; }

            Play(a, reversed, delay);
        }

        public void Play(EaseAnimation2 anim, bool reversed, float delay)
        {
            if (anim == null) return;

            _currentAnimation = anim;
            _reverse = reversed;
            _delay = delay;

            // Sampling the first pose, flipped as Animate flips it, gives relative mode a baseline
            // so the first frame moves nothing.
            _lastPosition = _currentAnimation.GetPosition(reversed ? 1f : 0f);
            _lastPosition.x = _flipX ? (-_lastPosition.x) : _lastPosition.x;
            _lastPosition.y = _flipY ? (-_lastPosition.y) : _lastPosition.y;

            StartAnimation();

            if (GetFlags(Options.ActivateOnPlay))
                SetActive(true);
        }

        public void SetAnimation(int index)
        {
            _currentAnimation = GetAnimation(index);
            // An index out of range leaves no animation and stops updates.
            enabled = (_currentAnimation != null);
        }

        public void SetAnimation(EaseAnimation2 anim)
        {
            _currentAnimation = anim;
            enabled = (anim != null);
        }

        private void StartAnimation()
        {
            // The delay countdown restarts only through Play, not through a loop restart.
            _delayTimer = 0f;
            RestartAnimation();
            enabled = true;
        }

        private void RestartAnimation()
        {
            _runningTime = 0f;
            // Restart time is zero in both directions; only the percentage depends on direction.
            _percentage = !_reverse ? 0f : 1f; // If playing backwards start at 100%
            Animate();
        }
    }
}

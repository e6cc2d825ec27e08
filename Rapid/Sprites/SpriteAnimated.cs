namespace Rapid.Sprites {
    using UnityEngine;
    using Rapid;
    using Rapid.Unity;
    using Rapid.Xml;
    
    [AddComponentMenu("Rapid/Sprites/Sprite Animated")]
    public class SpriteAnimated : Sprite {
        [SerializeField]
        protected float _animationSpeedScale = 1;
        
        [SerializeField]
        [HideInInspector]
        protected float _animatorFrame = 0;
        
        [SerializeField]
        [HideInInspector]
        protected int _currentAnimIndex = -1;
        
        protected int _currentFrameIndex = 0;
        
        /// <summary>
        /// -1 forces the next UpdateAnimFrame to push the frame even if the index looks unchanged.
        /// </summary>
        protected int _lastFrameIndex = -1;
        
        protected SpriteAnimation _currentAnim = null;
        
        /// <summary>
        /// _ticker holds the time spent on the current frame; _timer holds the time since the
        /// animation started. _nextFrameTick is the length of the current frame.
        /// </summary>
        protected float   _ticker = 0f;
        protected float   _timer = 0f;
        protected float   _nextFrameTick = 0f;
        protected bool    _animationDirection = true;
        /// <summary>
        /// -1 loops without end, 0 ends at the next ReachEnd, and a positive count is decreased on
        /// each loop.
        /// </summary>
        protected int     _loops = -1;
        protected LoopMode _loopType = LoopMode.Cycle;
        
        private bool      _hasQueued = false;
        private AnimationQueued _queuedAnim;
        
        public ISpriteAnimationListener Listener = null;
        
        /// <summary>
        /// Lower bound on a frame's length. It keeps the stepping loop from spinning on frames of
        /// zero length.
        /// </summary>
        public const float MinFrameTime = 0.0001f;
        
        /// <summary>
        /// Gets the is animating.
        /// </summary>
        /// <value>The is animating.</value>
        public bool IsAnimating {
            get {
                return this.enabled;
            }
        }
        
        /// <summary>
        /// Gets or sets the animation speed scale.
        /// </summary>
        /// <value>The animation speed scale.</value>
        public float AnimationSpeedScale {
            get {
                return _animationSpeedScale;
            }
            set {
                _animationSpeedScale = value;
            }
        }
        
        /// <summary>
        /// Gets or sets the loop count the animation can loop for.
        /// </summary>
        /// <value>The loops count.</value>
        public int Loops {
            get {
                return _loops;
            }
            set {
                // Every negative value is stored as -1, meaning endless looping.
                _loops = value >= 0 ? value : -1;
            }
        }
        
        /// <summary>
        /// Gets or sets the type of the loop.
        /// </summary>
        /// <value>The type of the loop.</value>
        public LoopMode LoopType {
            get {
                return _loopType;
            }
            set {
                _loopType = value;
            }
        }
        
        /// <summary>
        /// Gets or sets the play direction. true for forward, false for reverse.
        /// </summary>
        /// <value><c>true</c> for forward, <c>false</c> for reverse.</value>
        public bool AnimationDirection {
            get {
                return _animationDirection;
            }
            set {
                if(_animationDirection == value) {
                    return;
                }
                _animationDirection = value;
                // Cycle and CycleReverse follow the direction flag. PingPong and other modes are
                // kept as they are.
                if(_animationDirection) {
                    if(_loopType == LoopMode.CycleReverse) {
                        _loopType = LoopMode.Cycle;
                    }
                }
                else { // backwards
                    if(_loopType == LoopMode.Cycle) {
                        _loopType = LoopMode.CycleReverse;
                    }
                }
            }
        }
        
        /// <summary>
        /// Gets the current animation.
        /// </summary>
        /// <value>The current animation.</value>
        public SpriteAnimation CurrentAnimation {
            get {
                return _currentAnim;
            }
        }
        
        /// <summary>
        /// Gets or sets the current index of the animation.
        /// </summary>
        /// <value>The current index of the animation.</value>
        public int CurrentAnimationIndex {
            get {
                return _currentAnimIndex;
            }
            set {
                SetAnimation(value);
            }
        }
        
        /// <summary>
        /// Gets the current animation time.
        /// </summary>
        /// <value>The current animation time.</value>
        public float CurrentAnimationTime {
            get {
                return _timer;
            }
        }
        
        /// <summary>
        /// Gets the current timer percent. From 0 to 1.
        /// </summary>
        /// <value>The timer percent.</value>
        public float CurrentTimePercent {
            get {
                if(_currentAnim == null) {
                    return 0;
                }
                return _currentAnim.GetPercent(_timer);
            }
        }
        
        /// <summary>
        /// Gets the seconds the frame can stay on view before changing to the next frame.
        /// </summary>
        /// <value>The next frame time.</value>
        public float NextFrameTime {
            get {
                return _nextFrameTick;
            }
        }
        
        /// <summary>
        /// Gets or sets the index of the current frame.
        /// </summary>
        /// <value>The index of the current frame.</value>
        public int CurrentFrameIndex {
            get {
                return _currentFrameIndex;
            }
            set {
                SetFrame(value);
            }
        }
        
        /// <summary>
        /// Gets the current amount of frames the animation has.
        /// </summary>
        /// <value>The current frame count.</value>
        public int CurrentFrameCount {
            get {
                return _currentAnim == null ? 0 : _currentAnim.FrameCount;
            }
        }
        
        /// <summary>
        /// Gets the index of the last frame of the current animation.
        /// </summary>
        /// <value>The last index of the frame.</value>
        public int EndFrameIndex {
            get {
                return _currentAnim == null ? 0 : _currentAnim.FrameCount - 1;
            }
        }
        
        /// <summary>
        /// Gets a value indicating whether this instance has a queued animation.
        /// </summary>
        /// <value><c>true</c> if this instance has queued animation; otherwise, <c>false</c>.</value>
        public bool HasQueuedAnimation {
            get {
                return _hasQueued;
            }
        }
        
        /// <summary>
        /// Dequeus the animation.
        /// </summary>
        public void DequeuAnim() {
            _hasQueued = false;
        }
        
        /// <summary>
        /// Sets the sprite type.
        /// </summary>
        /// <param name="type">Type.</param>
        public override void SetType(SpriteType type) {
            base.SetType(type);
            // Selects the first animation but leaves playback stopped. A type without animations
            // keeps the previous _currentAnim.
            if(_spriteType != null && _spriteType.Animations != null && _spriteType.Animations.Count > 0) {
                _currentAnim = _spriteType.GetAnim(0);
            }
            this.enabled = false;
        }
        
        /// <summary>
        /// Clone the specified other.
        /// </summary>
        /// <param name="source">Other.</param>
        public override void Clone(ICloneable source) {
            base.Clone(source);
            var other = source as SpriteAnimated;
            if(other != null) {
                // Playback is only restarted when the source was playing; otherwise the clone
                // stays stopped after SetType.
                if(other.IsAnimating && _spriteType != null) {
                    PlayAnim(other.CurrentAnimationIndex);
                }
            }
        }
        
        /// <summary>
        /// Attempts to initialize a cloned component.
        /// </summary>
        /// <returns><c>true</c>, if initialization succeeded, <c>false</c> otherwise.</returns>
        public override bool TryInitialize() {
            // base.TryInitialize can call SetType, which replaces _currentAnim, so the animation
            // is saved first and resumed afterwards.
            var anim = _currentAnim;
            if(base.TryInitialize()) {
                PlayAnimInternal(anim);
                return true;
            }
            return false;
        }
        
        /// <summary>
        /// Updates the animated properties.
        /// </summary>
        public override void UpdateAnimatedProperties() {
            if(_currentAnim != null) {
                // The animator position is clamped to a valid frame before it is used as an index.
                _currentFrameIndex = _currentAnim.ClampFrame(Mathr.FloorInt(_animatorFrame));
                // update the frame?
                if(_currentFrameIndex != _lastFrameIndex) {
                    if(this.Listener != null) {
                        Listener.OnAnimationFrame(this, _currentFrameIndex);
                    }
                    _frame = _currentAnim.GetFrame(_currentFrameIndex);
                }
                _lastFrameIndex = _currentFrameIndex;
                // A null frame in the animation falls back to frame 0, so the quad does not
                // collapse.
                if(_frame.IsNull) {
                    _frame = _currentAnim.GetFrame(0);
                }
            }
            base.UpdateAnimatedProperties();
        }
        
        /// <summary>
        /// Sets the current animation frame.
        /// </summary>
        /// <param name="f">F.</param>
        public void SetFrame(int f) {
            if(_currentAnim == null) {
                if(UnityEngine.Application.isEditor) {
                    Debug.LogWarning(name + " has no animation assigned");
                }
                return;
            }
            var count = _currentAnim.FrameCount;
            if(count == 0) {
                if(UnityEngine.Application.isEditor) {
                    Debug.LogWarning(name + " has no frames in animation");
                }
                return;
            }
            // An index outside the range is clamped. For example, with 5 frames, 7 becomes 4 and
            // -2 becomes 0.
            SetFrameInternal(Mathr.Clamp(f, 0, count - 1));
        }
        
        protected void SetFrameInternal(int f) {
            _currentFrameIndex = f;
            // The frame's length is reloaded on every frame change, so the ticker is compared with
            // the new length.
            _nextFrameTick = Mathr.Max(_currentAnim.GetFrameLength(f), MinFrameTime);
            UpdateAnimFrame();
        }
        
        /// <summary>
        /// Updates the frame.
        /// 
        /// This is wasteful sometimes. 
        /// Eg: you just set a frame then immediatly update the frame.
        /// </summary>
        public void UpdateAnimFrame(bool forced=false) {
            // Skips the work when the frame index has not changed, unless forced is set.
            if(_currentFrameIndex == _lastFrameIndex && !forced) {
                return;
            }
            base.SetFrameInternal(_currentAnim.GetFrame(_currentFrameIndex));
            _lastFrameIndex = _currentFrameIndex;
            if(this.Listener != null) {
                Listener.OnAnimationFrame(this, _currentFrameIndex);
            }
        }
        
        /// <summary>
        /// Rewind the animation if it isn't already. This sets the current frame.
        /// </summary>
        public void Rewind() {
            if(_currentAnim != null) {
                if(_currentAnim.LoopStart > 0) {
                    Rewind(_currentAnim.LoopCycles, _currentAnim.LoopMode, _currentAnim.LoopStart);
                }
                else {
                    Rewind(_currentAnim.LoopCycles, _currentAnim.LoopMode);
                }
            }
            else {
                Rewind(_loops, _loopType);
            }
        }
        
        /// <summary>
        /// Rewind the animation if it isn't already.
        /// </summary>
        /// <param name="loops">Loops.</param>
        public void Rewind(int loops) {
            if(_currentAnim != null) {
                if(_currentAnim.LoopStart > 0) {
                    Rewind(loops, _currentAnim.LoopMode, _currentAnim.LoopStart);
                }
                else {
                    Rewind(loops, _currentAnim.LoopMode);
                }
            }
            else {
                Rewind(loops, _loopType);
            }
        }
        
        /// <summary>
        /// Rewind the animation. 
        /// </summary>
        /// <param name="loops">Loops.</param>
        /// <param name="loopType">Loop type.</param>
        public void Rewind(int loops, LoopMode loopType) {
            _loops = loops;
            _loopType = loopType;
            var hasAnim = _currentAnim != null;
            // Positive time left over is dropped, but negative time is kept, so a rewind does not
            // skip the first frame.
            _ticker = Mathr.Min(_ticker, 0);
            // When playing in reverse, the timer starts at the total time and the frame at the
            // last index.
            _timer = _animationDirection ? 0 : (hasAnim ? _currentAnim.GetTotalTime() : 0);
            _currentFrameIndex = _animationDirection ? 0 : (hasAnim ? EndFrameIndex : 0);
            if(hasAnim) {
                // SetFrame also loads this frame's length, which the first step waits for.
                SetFrame(_currentFrameIndex);
            }
        }
        
        
        /// <summary>
        /// Rewind the animation. 
        /// </summary>
        /// <param name="loops">Loops.</param>
        /// <param name="loopType">Loop type.</param>
        public void Rewind(int loops, LoopMode loopType, int toFrame) {
            _loops = loops;
            _loopType = loopType;
            var hasAnim = _currentAnim != null;
            _ticker = Mathr.Min(_ticker, 0);
            _timer = 0;
            if(hasAnim) {
                SetFrame(toFrame);
                // The timer is set to the start time of the clamped frame, so CurrentTimePercent
                // stays consistent.
                _timer = _currentAnim.GetTimeToFrame(_currentFrameIndex);
            }
            
        }
        
        public void Sample(float time) {
            if(_currentAnim == null) {
                return;
            }
            SetFrame(_currentAnim.Sample(time));
        }
        
        /// <summary>
        /// Sets whether playback is on or off.
        /// </summary>
        /// <param name="state"></param>
        public void SetPlaying(bool state) {
            // Playback cannot be switched on without an animation.
            this.enabled = state && _currentAnim != null;
        }
        
        /// <summary>
        /// Stops playback and goes back to the first frame.
        /// </summary>
        public void Stop() {
            _hasQueued = false;
            if(_currentAnim != null) {
                SetFrame(0);
            }
            this.enabled = false;
            // A zero tick makes the first step after a restart advance at once.
            _nextFrameTick = 0;
        }
        
        /// <summary>
        /// Set the current frame to the end of the animation.
        /// </summary>
        public void SetEndFrame() {
            SetFrame(EndFrameIndex);
        }
        
        /// <summary>
        /// Sets the current animation by index.
        /// </summary>
        /// <param name="index">zero based animation index.</param>
        /// <returns>Error code.</returns>
        public bool SetAnimation(int index) {
            _currentAnimIndex = index;
            // Does not check the index; a null animation makes SetFrame log and return without
            // changing the frame.
            _currentAnim = _spriteType.GetAnim(index);
            _lastFrameIndex = -1;
            SetFrame(0);
            return true;
        }
        
        /// <summary>
        /// Sets the current animation by id.
        /// </summary>
        /// <param name="id">animation id.</param>
        /// <returns>Error code.</returns>
        public bool SetAnimation(string id) {
            _currentAnim = _spriteType.GetAnim(id);
            if(_currentAnim == null) {
                return false;
            }
            _lastFrameIndex = -1;
            SetFrame(0);
            return true;
        }
        
        /// <summary>
        /// Plays the animation with the specified animation index, using defaults on the fields.
        /// </summary>
        /// <param name="index">index</param>
        /// <returns>Error code.</returns>
        public bool PlayAnim(int index) {
            // _currentAnimIndex only changes when the animation was found and started.
            if(PlayAnimInternal(_spriteType.GetAnim(index))) {
                _currentAnimIndex = index;
                return true;
            }
            return false;
        }
        
        /// <summary>
        /// Plays the animation with the specified animation index.
        /// </summary>
        /// <param name="index">index.</param>
        /// <param name="speedScale">Speed scale.</param>
        /// <returns>Error code.</returns>
        public bool PlayAnim(int index, float speedScale) {
            if(PlayAnimInternal(_spriteType.GetAnim(index))) {
                _currentAnimIndex = index;
                _animationSpeedScale = speedScale;
                return true;
            }
            return false;
        }
        
        /// <summary>
        /// Plays the animation with the specified animation index, looping parameters and speed scale.
        /// This sets animation direction into forward.
        /// </summary>
        /// <param name="index">index.</param>
        /// <param name="speedScale">Speed scale.</param>
        /// <param name="loops">Loops on animation end.</param>
        /// <param name="loop">How loop is made.</param>
        /// <returns>Error code.</returns>
        public bool PlayAnim(int index, float speedScale, int loops, LoopMode loop) {
            _animationDirection = true;
            if(PlayAnimInternal(_spriteType.GetAnim(index), loops, loop)) {
                _currentAnimIndex = index;
                _animationSpeedScale = speedScale;
                return true;
            }
            return false;
        }
        
        /// <summary>
        /// Plays the animation with the specified animation index, looping parameters and speed scale.
        /// This sets animation direction.
        /// </summary>
        /// <param name="index">index.</param>
        /// <param name="speedScale">Speed scale.</param>
        /// <param name="loops">Loops on animation end.</param>
        /// <param name="loop">How loop is made.</param>
        /// <param name="direction">Direction the animation should work.</param>
        /// <returns>Error code.</returns>
        public bool PlayAnim(int index, float speedScale, int loops, LoopMode loop, bool direction) {
            // The direction is set before the rewind, because Rewind picks the start frame and
            // time from it.
            _animationDirection = direction;
            if(PlayAnimInternal(_spriteType.GetAnim(index), loops, loop)) {
                _currentAnimIndex = index;
                _animationSpeedScale = speedScale;
                return true;
            }
            return false;
        }
        
        /// <summary>
        /// Plays the animation with the queued parameter.
        /// </summary>
        /// <param name="index">index.</param>
        /// <param name="speedScale">Speed scale.</param>
        /// <param name="loops">Loops on animation end.</param>
        /// <param name="loop">How loop is made.</param>
        /// <returns>Error code.</returns>
        public bool PlayAnimQueued(int index, float speedScale, int loops, LoopMode loop) {
            // Queues without changing the current animation. Enabling makes Update start the
            // queued animation when there is no current one.
            SetNextAnim(index, speedScale, loops, loop, true);
            this.enabled = true;
            return true;
        }
        
        /// <summary>
        /// Plays the animation with the queued parameter.
        /// </summary>
        /// <param name="index">index.</param>
        /// <param name="speedScale">Speed scale.</param>
        /// <param name="loops">Loops on animation end.</param>
        /// <param name="loop">How loop is made.</param>
        /// <param name="queued">If set to <c>true</c> queued.</param>
        /// <returns>Error code.</returns>
        public bool PlayAnimQueued(int index, float speedScale, int loops, LoopMode loop, bool queued) {
            if(queued) {
                SetNextAnim(index, speedScale, loops, loop, true);
                this.enabled = true;
                return true;
            }
            if(PlayAnimInternal(_spriteType.GetAnim(index), loops, loop)) {
                _currentAnimIndex = index;
                _animationSpeedScale = speedScale;
                return true;
            }
            return false;
        }
        
        /// <summary>
        /// Plays the animation with the specified animation id, using defaults on the fields.
        /// </summary>
        /// <param name="index">index</param>
        /// <returns>Error code.</returns>
        public bool PlayAnim(string id) {
            return PlayAnim(_spriteType.GetAnimationIndex(id));
        }
        
        /// <summary>
        /// Plays the animation with the specified animation id.
        /// </summary>
        /// <param name="index">id.</param>
        /// <param name="speedScale">Speed scale.</param>
        /// <returns>Error code.</returns>
        public bool PlayAnim(string id, float speedScale, int loops, LoopMode loop) {
            return PlayAnim(_spriteType.GetAnimationIndex(id), speedScale, loops, loop);
        }
        
        /// <summary>
        /// Plays the animation with the specified animation id, looping parameters and speed scale.
        /// This sets animation direction into forward.
        /// </summary>
        /// <param name="index">id.</param>
        /// <param name="speedScale">Speed scale.</param>
        /// <param name="loops">Loops on animation end.</param>
        /// <param name="loop">How loop is made.</param>
        /// <param name="queued">If set to <c>true</c>, marks this animation as requested for playback at the end of the current one.</param>
        /// <returns>Error code.</returns>
        public bool PlayAnim(string id, float speedScale, int loops, LoopMode loop, bool queued) {
            if(queued) {
                SetNextAnim(id, speedScale, loops, loop, true);
                this.enabled = true;
                return true;
            }
            return PlayAnim(_spriteType.GetAnimationIndex(id), speedScale, loops, loop);
        }
        
        private bool PlayAnimInternal(SpriteAnimation anim, int loops, LoopMode loop) {
            // The index is reset first, because SwitchAnim shows _currentFrameIndex.
            _currentFrameIndex = 0;
            if(!SwitchAnim(anim)) {
                return false;
            }
            _hasQueued = false;
            Rewind(loops, loop);
            return true;
        }
        
        private bool PlayAnimInternal(SpriteAnimation anim) {
            _currentFrameIndex = 0;
            if(!SwitchAnim(anim)) {
                return false;
            }
            _hasQueued = false;
            Rewind(anim.LoopCycles, anim.LoopMode, anim.LoopStart);
            return true;
        }
        
        /// <summary>
        /// Set next animation to play when this one ends.
        /// </summary>
        /// <param name="id">Animation id.</param>
        public void SetNextAnim(string id) {
            SetNextAnim(_spriteType.GetAnimationIndex(id), _animationSpeedScale);
        }
        
        /// <summary>
        /// Set next animation to play when this one ends.
        /// </summary>
        /// <param name="id">Animation id.</param>
        /// <param name="speedScale">Speed scale.</param>
        public void SetNextAnim(string id, float speedScale) {
            SetNextAnim(_spriteType.GetAnimationIndex(id), speedScale);
        }
        
        /// <summary>
        /// Set next animation to play when this one ends.
        /// </summary>
        /// <param name="id">Animation id.</param>
        /// <param name="speedScale">Speed scale.</param>
        /// <param name="loops">Loops.</param>
        /// <param name="loopType">Loop type.</param>
        /// <param name="direction">Direction.</param>
        public void SetNextAnim(string id, float speedScale, int loops, LoopMode loopType, bool direction=true) {
            SetNextAnim(_spriteType.GetAnimationIndex(id), speedScale, loops, loopType, direction);
        }

        public void SetNextAnim(string id, float speedScale, int loops, LoopMode loopType, bool direction, SpriteFlags flags) {
            SetNextAnim(_spriteType.GetAnimationIndex(id), speedScale, loops, loopType, direction, flags);
        }

        /// <summary>
        /// Set next animation to play when this one ends.
        /// </summary>
        /// <param name="index">Animation index.</param>
        public void SetNextAnim(int index) {
            SetNextAnim(index, _animationSpeedScale);
        }
        
        /// <summary>
        /// Set next animation to play when this one ends.
        /// </summary>
        /// <param name="index">Index.</param>
        /// <param name="speedScale">Speed scale.</param>
        public void SetNextAnim(int index, float speedScale) {
            var anim = _spriteType.GetAnim(index);
            if(anim == null) {
                return;
            }
            _hasQueued = true;
            // The queued animation takes its loops and mode from the animation itself and always
            // plays forward.
            _queuedAnim.Set(index, anim.LoopCycles, anim.LoopMode, speedScale, true);
        }
        
        /// <summary>
        /// Set next animation to play when this one ends.
        /// </summary>
        /// <param name="index">Index.</param>
        /// <param name="speedScale">Speed scale.</param>
        /// <param name="loops">Loops.</param>
        /// <param name="loopType">Loop type.</param>
        /// <param name="direction">Direction.</param>
        public void SetNextAnim(int index, float speedScale, int loops, LoopMode loopType, bool direction=true) {
            _hasQueued = true;
            _queuedAnim.Set(index, loops, loopType, speedScale, direction);
        }

        public void SetNextAnim(int index, float speedScale, int loops, LoopMode loopType, bool direction, SpriteFlags flags) {
            _hasQueued = true;
            _queuedAnim.Set(index, loops, loopType, speedScale, direction, flags);
        }
        
        /// <summary>
        /// Switchs the animation. This sets its frame data, texture and scale.
        /// </summary>
        /// <param name="index">Animation index.</param>
        /// <returns><c>true</c> if the animation was found.</returns>
        public bool SwitchAnim(int index) {
            var found = SwitchAnim(_spriteType.GetAnim(index));
            if(!found) {
                if(UnityEngine.Application.isEditor) {
                    Debug.LogWarning("Couldn't find animation " + index);
                }
            }
            // The index is stored even when the lookup fails.
            _currentAnimIndex = index;
            return found;
        }
        
        /// <summary>
        /// Switchs the animation. This sets its frame data, texture and scale.
        /// </summary>
        /// <param name="id">Animation Id.</param>
        /// <returns><c>true</c> if the animation was found.</returns>
        public bool SwitchAnim(string id) {
            var found = SwitchAnim(_spriteType.GetAnim(id));
            if(!found) {
                if(UnityEngine.Application.isEditor) {
                    Debug.LogWarning("Couldn't find animation " + id);
                }
            }
            return found;
        }
        
        private bool SwitchAnim(SpriteAnimation animation) {
            return SwitchAnim(animation, _currentFrameIndex);
        }
        
        private bool SwitchAnim(SpriteAnimation animation, int frame) {
            // Resetting the last frame index makes SetFrame push the new frame even when its index
            // is the same.
            _lastFrameIndex = -1;
            _currentAnim = animation;
            bool wasEnabled = this.enabled;
            this.enabled = _currentAnim != null;
            if(this.enabled) {
                if(this.Listener != null) {
                    Listener.OnAnimationPlay(this);
                }
                SetFrame(frame);
                return true;
            }
            else if(wasEnabled && this.Listener != null) {
                Listener.OnPlaybackStopped(this);
            }
            return false;
        }
        
        /// <summary>
        /// Updates this animation every frame. It's disabled if it has no animation.
        /// </summary>
        protected void Update() {
            // The global clock is paused, so stepping is skipped but the component stays enabled.
            if(RTime.Clock.Stopped) {
                return;
            }
            if(_currentAnim == null) {
                // check queued
                if(_hasQueued) {
                    PlayQueued();
                }
                else {
                    this.enabled = false;
                }
            }
            else {
                StepAnim(_animationSpeedScale * RTime.SmoothDelta);
            }
        }
        
        /// <summary>
        /// Steps the animation for the specified time.
        /// </summary>
        /// <param name="time">time to step for.</param>
        public bool StepAnim(float time) {
            if(_currentAnim == null) {
                return true;
            }
            // Zero or negative time never moves the animation, so a negative speed scale freezes
            // it.
            if(time <= 0) {
                return false;
            }
            _ticker += time;
            _timer += time;
            if(_ticker < _nextFrameTick) {
                return false;
            }
            if(_animationDirection) {
                int count = _currentAnim.FrameCount - 1;
                // An index already past the end, for example after OnLoop's default case, goes
                // straight to ReachEnd.
                if(_currentFrameIndex > count) {
                    return ReachEnd();
                }
                
                // A large step can pass several frames. Each pass subtracts one frame's length;
                // UpdateAnimFrame runs once at the end.
                while(_ticker >= _nextFrameTick) {
                    _ticker -= _nextFrameTick;
                    _currentFrameIndex++;
                    if(_currentFrameIndex > count) {
                        // A true result means playback ended, so the last frame is shown. A false
                        // result means a loop or switch has already set a new frame.
                        if(ReachEnd()) {
                            _currentFrameIndex = count;
                            UpdateAnimFrame();
                            return true;
                        }
                        else {
                            IncreaseNextTick();
                            return false;
                        }
                    }
                    IncreaseNextTick();
                }
                UpdateAnimFrame();
            }
            else { // backwards
                if(_currentFrameIndex < 0) {
                    return ReachEnd();
                }
                while(_ticker >= _nextFrameTick) {
                    _ticker -= _nextFrameTick;
                    _currentFrameIndex--;
                    if(_currentFrameIndex < 0) {
                        if(ReachEnd()) {
                            _currentFrameIndex = 0;
                            UpdateAnimFrame();
                            return true;
                        }
                        else {
                            IncreaseNextTick();
                            return false;
                        }
                    }
                    IncreaseNextTick();
                }
                UpdateAnimFrame();
            }
            return false;
        }
        
        /// <summary>
        /// Updates the next tick during stepping.
        /// </summary>
        protected void IncreaseNextTick() {
            _nextFrameTick = Mathr.Max(_currentAnim.GetFrameLength(_currentFrameIndex), MinFrameTime);
        }
        
        /// <summary>
        /// Raises the loop event.
        /// 
        /// Note: This isn't called when a queued animation is playing.
        /// </summary>
        protected void OnLoop() {
            // Loops count down only when positive, so -1 keeps looping.
            if(_loops > 0) {
                _loops--;
            }
            switch(_loopType) {
                case LoopMode.Cycle:
                    _currentFrameIndex = _currentAnim.LoopStart;
                    _animationDirection = true;
                    UpdateAnimFrame();
                    break;
                case LoopMode.CycleReverse:
                    _currentFrameIndex = EndFrameIndex;
                    _animationDirection = false;
                    UpdateAnimFrame();
                    break;
                case LoopMode.PingPong:
                    // PingPong only turns around. The next step moves from the edge frame in the
                    // new direction, so the index comes back onto it and the next frame length is
                    // read in range.
                    _animationDirection = !_animationDirection;
                    _currentFrameIndex = _currentAnim.ClampFrame(_currentFrameIndex);
                    break;
                default:
                    // For other modes the index stays on the last frame, and the listener is not
                    // called.
                    _currentFrameIndex = _currentAnim.FrameCount - 1;
                    return;
            }
            if(this.Listener != null) {
                Listener.OnAnimationLooped(this);
            }
        }
        
        public void PlayQueued() {
            if(!_hasQueued) {
                Stop();
                return;
            }
            if(_queuedAnim.UseFlags) {
                // Changing the flags can flip the winding, and the mesh is rebuilt only when it
                // did.
                var oldWinding = ClockwiseWinding;
                _flags = _queuedAnim.Flags;
                // Update winding only if different.
                if(oldWinding != ClockwiseWinding) {
                    UpdateWinding();
                }
            }
            _queuedAnim.UseFlags = false;
            // PlayAnim applies the animation's own loop settings. The queued values are assigned
            // afterwards so they take precedence.
            PlayAnim(_queuedAnim.Index);
            _loops = _queuedAnim.Loops;
            _loopType = _queuedAnim.LoopType;
            _animationSpeedScale = _queuedAnim.SpeedScale;
            _animationDirection = _queuedAnim.Direction;
            // PlayAnim starts at the front; a backwards animation is rewound to its last frame.
            if(!_animationDirection) {
                Rewind(_loops, _loopType);
            }
            _hasQueued = false;
        }
        
        /// <summary>
        /// Raised once the animation reaches its end.
        /// </summary>
        protected bool ReachEnd() {
            // An endless loop gives way to a queued animation at the end of the current cycle.
            // With counted loops, the queue waits until they run out.
            if(_hasQueued && _loops == -1) {              
                PlayQueued();
                return false;
            }
            if(_loops != 0) {
                OnLoop();
                return false;
            }
            if(_hasQueued) {
                PlayQueued();
                return false;
            }
            // check post play animation (anim1 follows anim2)
            if(_currentAnim.Next != null) {
                // A Next animation outside the type's list is still played, without an index.
                int index = _spriteType.Animations.IndexOf(_currentAnim.Next);
                if(index >= 0) {
                    PlayAnim(index);
                }
                else {
                    PlayAnimInternal(_currentAnim.Next);
                }
                return false;
            }

			// The last frame index is kept and playback stops before the listener is told about
			// the end.
			_currentFrameIndex = EndFrameIndex;
			this.enabled = false;
            if(this.Listener != null) {
                Listener.OnAnimationEnd(this);
            }
            return true;
		}
        
        public override XmlNode ToXml() {
            var node = base.ToXml();
            node.Name = "SpriteAnimated";
            node.CreateAttribute("AnimationSpeedScale", _animationSpeedScale);
            return node;
        }
        
        public override void FromXml(XmlNode node) {
            base.FromXml(node);
            _animationSpeedScale = node.TryGetAttributeValue("AnimationSpeedScale", 1f);
            if(_spriteType != null) {
                // AutoPlay is only applied when loading resolved a type, because the animation
                // lookup needs it.
                int autoPlay = node.TryGetAttributeValue("AutoPlay", -1);
                if(autoPlay >= 0) {
                    PlayAnim(autoPlay);
                }
            }
        }
        
        public struct AnimationQueued {
            public int Index;
            public int Loops;
            public LoopMode LoopType;
            public float SpeedScale;
            public bool Direction;
            public SpriteFlags Flags;
            /// <summary>
            /// Flags are applied by PlayQueued only when UseFlags is set, and PlayQueued clears it
            /// after use.
            /// </summary>
            public bool UseFlags;
            
            public void Set(int index, int loops, LoopMode loopType, float speedScale, bool direction) {
                Index = index;
                Loops = loops;
                LoopType = loopType;
                SpeedScale = speedScale;
                Direction = direction;
                UseFlags = false;
            }
            
            public void Set(int index, int loops, LoopMode loopType, float speedScale, bool direction, SpriteFlags flags) {
                Index = index;
                Loops = loops;
                LoopType = loopType;
                SpeedScale = speedScale;
                Direction = direction;
                Flags = flags;
                UseFlags = true;
            }
        }
    }
}

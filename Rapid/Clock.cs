/*
 * Tracks frame time and fixed-step time from the wall clock. FrameTick measures real seconds since
 * the previous tick, clamps them, scales them by TimeScale and feeds two smoothing filters, while
 * FixedFrameTick advances a separate fixed-step total. A clock built as global also copies its
 * results into the static RTime fields on each tick and reset, and constructing another global
 * clock replaces it as RTime.Clock.
 */
using System;

namespace Rapid
{
    public sealed class Clock
    {
        private DateTime _epoch;
        private DateTime _startupTime;
        private bool _utc = true;
        private float _timeScale = 1.0f;
        private double _realTimeSinceStartup = 0.0;
        private double _fixedTime = 0.0;

        public SmoothingFilter DeltaSmoothing;
        public SmoothingFilter RealDeltaSmoothing;

        public bool IsGlobal { get; private set; }
        public double FixedTime = 0.0;
        public double TimeSinceStartup = 0.0;
        public float FixedDelta = 1.0f / 60.0f;
        public float RealDelta = 0.0f;
        public float RealSmoothDelta = 0.0f;
        public float Delta = 0.0f;
        public float DeltaK = 0.0f;
        public float SmoothDelta = 0.0f;
        public float SmoothDeltaK = 0.0f;
        public int FrameCount { get; private set; }
        public float MaxDelta = 0.15f;
        public bool Stopped { get; private set; }
        /// <summary>
        /// A scale of zero marks the clock Stopped; Delta then becomes 0 while RealDelta keeps
        /// measuring wall time.
        /// </summary>
        public float TimeScale {
            get {
                return this._timeScale;
            }
            set {
                this._timeScale = value;
                this.Stopped = value.IsZero();
            }
        }


        public DateTime Now {
            get {
                return _utc ? DateTime.UtcNow : DateTime.Now;
            }
        }
        public double RealTimeSinceStartup {
            get {
                return ( this.Now - this._startupTime ).TotalSeconds;
            }
        }



        /// <summary>
        /// The startup time is captured before Reset, which zeroes the accumulated times but
        /// neither the startup reference nor FrameCount.
        /// </summary>
        public Clock(bool utc, bool globalClock) {
            this.IsGlobal = globalClock;
            if ( this.IsGlobal ) {
                RTime.Clock = this;
            }
            this._utc = utc;
            this._epoch = new DateTime(1970, 1, 1);
            this._startupTime = this.Now;
            this.FrameCount = 0;
            Stopped = false;
            // Both filters get identical settings; one is fed unscaled deltas and the other scaled
            // ones.
            DeltaSmoothing = new SmoothingFilter(11, 2)
                {   LastStepBlend = 0.25f,
                    DriftBlend = 0.125f   };
            RealDeltaSmoothing = new SmoothingFilter(11, 2)
                {   LastStepBlend = 0.25f,
                    DriftBlend = 0.125f   };
            this.Reset();
        }


        public void Reset() {
            if ( this.IsGlobal ) {
                RTime.UnixTime = 0.0;
                RTime.FixedTime = 0.0;
                RTime.TimeSinceStartup = 0.0;
                RTime.RealDelta = 0.0f;
                RTime.RealSmoothDelta = 0.0f;
                RTime.Delta = 0.0f;
                RTime.SmoothDelta = 0.0f;
                RTime.FrameCount = 0;
            }
            this._fixedTime = 0.0;
            this.FixedTime = 0.0;
            this._realTimeSinceStartup = 0.0;
            this.TimeSinceStartup = 0.0;
            this.RealDelta = 0.0f;
            this.Delta = 0.0f;
            this.DeltaK = 0.0f;
            this.SmoothDelta = 0.0f;
            this.SmoothDeltaK = 0.0f;
        }

        /// <summary>
        /// Advances by FixedDelta times TimeScale per call regardless of wall time: at 1/60 and
        /// scale 2 each call adds about 0.0333 seconds.
        /// </summary>
        public void FixedFrameTick() {
            this._fixedTime += this.FixedDelta * this.TimeScale;
            this.FixedTime = this._fixedTime;
            if ( this.IsGlobal ) {
                RTime.FixedTime = this._fixedTime;
            }
        }

        /// <summary>
        /// Meant to run once per frame, since each call measures from the previous call's stored
        /// offset; after Reset that offset is 0, so the next tick measures from startup and is then
        /// capped by MaxDelta.
        /// </summary>
        public void FrameTick() {
            ++this.FrameCount;
            DateTime now = this.Now;
            double previousRealTime = this._realTimeSinceStartup;
            this._realTimeSinceStartup = ( now - this._startupTime ).TotalSeconds;
            double delta = this._realTimeSinceStartup - previousRealTime;
            // Clamping limits a long stall: a 0.5 second gap yields 0.15 with the default
            // MaxDelta, so scaled time advances at most that much per frame.
            this.RealDelta = Mathr.Min((float)delta, this.MaxDelta);
            this.RealDeltaSmoothing.Push( this.RealDelta );
            this.RealSmoothDelta = this.RealDeltaSmoothing.Smoothed;
            this.Delta = this.RealDelta * this.TimeScale;
            // The reciprocal serves per-second rates and stays 0 rather than dividing by zero when
            // the clock is stopped.
            this.DeltaK = this.Delta > 0.0f ? ( 1.0f / this.Delta ) : 0.0f;
            this.TimeSinceStartup += this.Delta;
            this.DeltaSmoothing.Push( this.Delta );
            this.SmoothDelta = this.DeltaSmoothing.Smoothed;
            this.SmoothDeltaK = this.SmoothDelta > 0.0f ? ( 1.0f / this.SmoothDelta ) : 0.0f;
            if ( this.IsGlobal ) {
                RTime.UnixTime = ( now - this._epoch ).TotalSeconds;
                RTime.TimeSinceStartup = this.TimeSinceStartup;
                RTime.RealDelta = this.RealDelta;
                RTime.RealSmoothDelta = this.RealSmoothDelta;
                RTime.Delta = this.Delta;
                RTime.SmoothDelta = this.SmoothDelta;
                RTime.FrameCount = this.FrameCount;
            }
        }
    }
}

/*
 * Drives a normalized 0-to-1 position toward a target at a speed derived from a length in seconds,
 * and turns each arrival into a loop step. Callers run Initialize, then call AdvancePosition with
 * each elapsed time until it returns false, reading the value through Sample. SimpleTween maps the
 * position to a value between Start and End with an easing function or an AnimationCurve. In
 * PingPong mode the stored position runs from 1 down to 0, so the setters mirror what they are
 * given.
 */
using System;
using UnityEngine;

namespace Rapid.Unity
{
    [Serializable]
    public abstract class SimpleAnimator
    {
        public LoopMode Loop = LoopMode.Once;
        /// <summary>
        /// A negative value means no limit; otherwise the run stops on the arrival that makes
        /// _loopCount exceed it, so Loops = 2 gives three passes.
        /// </summary>
        public int      Loops = -1;

        /// <summary>
        /// _speed is not serialized, so after deserialization it stays 1 until Initialize
        /// recomputes it from this length.
        /// </summary>
        [SerializeField]
        protected float _length = 1f;
        protected float _speed  = 1f;
        protected float _target = 1F;
        protected float _current = 0F;
        protected int   _loopCount = 0;

        public float Length
        {
            get { return _length; }
            set
            {
                if (Mathr.Approximately(value, _length))
                    return;

                _length = value;
                UpdateSpeed();
            }
        }
        public float Percent
        {
            get { return _current; }
            set { SetPercent(value); }
        }
        public float Time { get { return _current * _length; } }

        private void UpdateSpeed()
        {
            // Speed is the fraction covered per second: a length of 2 gives 0.5, so a delta of 0.1
            // moves the position by 0.05. A length of zero or less gets a very large speed, so one
            // step reaches the target.
            _speed = (_length > 0F) ? 1F / _length : 100000F;
        }
        protected SimpleAnimator() { }

        /// <summary>
        /// Must run before the first AdvancePosition so _speed matches the serialized length; it
        /// also puts the position at the start end for the current mode.
        /// </summary>
        public void Initialize()
        {
            UpdateSpeed();
            Rewind();
        }

        public abstract float Sample();
        public abstract float Sample(float t);
        /// <summary>
        /// Unlike Rewind, also clears the loop counter, so a limited loop count starts over.
        /// </summary>
        public void Reset()
        {
            _loopCount = 0;
            Rewind();
        }
        public void Reset(float value, float target)
        {
            _loopCount = 0;
            Rewind(value, target);
        }
        public void Rewind()
        {
            if (Loop == LoopMode.PingPong)
            {
                _current = 1F;
                _target  = 0F;
            }
            else 
            {
                _current = 0F;
                _target  = 1F;
            }
        }
        /// <summary>
        /// value and target are in forward terms; in PingPong they are mirrored, so value 0.2 and
        /// target 1 store 0.8 and 0.
        /// </summary>
        public void Rewind(float value, float target)
        {
            if (Loop == LoopMode.PingPong)
            {
                _current = 1f - value;
                _target  = 1f - target;
            }
            else
            {
                _current = value;
                _target  = target;
            }
        }
        public void SetPercent(float value)
        {
            _current = Loop != LoopMode.PingPong 
                     ? value
                     : 1F - value;
        }
        /// <summary>
        /// Returns true while the animation should keep running. SeekLinear moves _current toward
        /// _target by speed times delta; a true result is treated as arrival and handed to
        /// TargetReached, whose answer is inverted.
        /// </summary>
        public bool AdvancePosition(float delta)
        {
            if (Mathr.SeekLinear(ref _current, _target, _speed * delta))
                return !TargetReached();

            return true;
        }
        /// <summary>
        /// Once stops at the first arrival. Other modes count the loop and reposition through
        /// OnLoop, even on the arrival that ends the run.
        /// </summary>
        public virtual bool TargetReached()
        {
            if (Loop == LoopMode.Once)
                return true;

            _loopCount++;

            OnLoop();

            if (Loops >= 0)
                return _loopCount > Loops;

            return false;
        }
        protected void OnLoop()
        {
            // PingPongPong keeps the position and only flips the target, so it travels back the
            // way it came; PingPong and Loop jump back to their start end; any other mode jumps to
            // the end opposite the target, e.g. target 1 puts the position at 0.
            switch (Loop)
            {
                case LoopMode.PingPongPong:
                    _target = _target >= 1F ? 0F : 1F;
                    break;
                case LoopMode.PingPong:
                    _current = 1F;
                    _target = 0F;
                    break;
                case LoopMode.Loop:
                    _current = 0F;
                    _target = 1F;
                    break;
                default:
                    _current = _target >= 1F ? 0F : 1F;
                    break;
            }
        }
    }
    [Serializable]
    public class SimpleTween : SimpleAnimator
    {
        public EaseType         EaseType;
        public AnimationCurve   Curve;
        public float            Start = 0.0F;
        public float            End   = 1.0F;
        public bool             UseCurve = false;

        public SimpleTween() { }
        public override float Sample()
        {
            return Sample(_current);
        }
        public override float Sample(float t)
        {
            // With Start 2, End 6 and a curve value of 0.5 the result is 4; Curve must be set
            // whenever UseCurve is true.
            return UseCurve 
                ? Start + Curve.Evaluate(t) * (End - Start)
                : EaseMath.Animate(EaseType, t, Start, End);
        }
    }
}

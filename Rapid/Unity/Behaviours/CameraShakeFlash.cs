using UnityEngine;
using Rapid.Unity;
using Rapid;

namespace Rapid.Unity.Behaviours
    {
    /// <summary>
    /// Shakes ShakeTransform's local position or Z rotation for a limited time and can play a
    /// ColorTweener flash. The component disables itself when a shake ends, so Update only runs
    /// while shaking.
    /// </summary>
    [AddComponentMenu("Rapid/Camera/Camera Shake Flash")]
    public class CameraShakeFlash : RapidBehaviour
        {
        #region - - - Interface Properties - - -
        /// <summary>
        /// True only between a Shake call and the frame its timer runs out.
        /// </summary>
        public bool IsShaking
        {
        get{ return enabled && _timer > 0; }
        }
        #endregion

        #region - - - Shaking - - -
        public enum ShakeMode : byte
            {
            RandomBox,
            RandomCircle,
            UpDown,
            RotateZ,
            }
        #endregion

        #region Fields
        public ColorTweener ScreenFlash;
        public Transform ShakeTransform;

        private float _timer = 0;
        private float _durationInverse = 1.0f/0.5f;
        private float _shakeAmount = 0.5f;

        public ShakeMode Mode = ShakeMode.RandomBox;
        public float DefaultDuration = 0.2f;
        public float DefaultShakeAmount = 0.5f;
        public float MinShake = 0.2f;
        #endregion

        protected override void Awake ()
            {
            base.Awake();

            _shakeAmount = DefaultShakeAmount;
            _durationInverse = 1.0f/DefaultDuration;
            }

        public override void CacheComponents ()
            {
            base.CacheComponents();
            // Falls back to this object's own transform when no target is assigned, or it is gone.
            ShakeTransform = ShakeTransform != null ? ShakeTransform : transform;
            }

        protected virtual void Update ()
            {
            // Magnitude is computed before the timer is decremented. It scales with the fraction
            // of time left and is clamped between MinShake and the full amount. With duration 0.2,
            // amount 0.5 and 0.1 left, it is 0.1 × 5 × 0.5 = 0.25.
            var shake = Mathr.Clamp(_timer * _durationInverse * _shakeAmount, MinShake, _shakeAmount);
            _timer -= RTime.SmoothDelta;
            // Reset puts the target back at the local origin (and level, for RotateZ) before the
            // component switches off.
            if( _timer <= 0 )
                {
                Reset();
                enabled = false;
                }
            else
                {
                UpdateShake(shake);
                }
            }
            
        private void UpdateShake (float shake)
            {
            switch (Mode)
                {
                case ShakeMode.RandomBox:
                    {
                    Vector3 pos = ShakeTransform.localPosition;
                    float halfShake = shake * 0.5f;

                    pos.x = Random.Range(-shake, shake);
                    pos.y = Random.Range(-shake, shake); 
                    // Offsets under half the amount are pushed outward so the box shake avoids the
                    // centre. With shake 0.5, 0.1 becomes 0.4 and -0.1 becomes -0.6.
                    if (Mathr.Abs(pos.x) < halfShake)
                        pos.x = pos.x < 0 ? pos.x - shake : shake - pos.x;
                    if (Mathr.Abs(pos.y) < halfShake)
                        pos.y = pos.y < 0 ? pos.y - shake : shake - pos.y;

                    ShakeTransform.localPosition = pos;
                    break;
                    }
                    
                    case ShakeMode.RandomCircle:
                    {            
                    Vector3 pos = ShakeTransform.localPosition;
                    // The angle covers only half a turn, and the signed radius mirrors it onto the
                    // other half of the circle.
                    Vector2 offset = Radians2.ToVector(Random.Range(0, Mathf.PI)) * Random.Range(-shake, shake);

                    pos.x = offset.x;
                    pos.y = offset.y;

                    ShakeTransform.localPosition = pos;
                    break;
                    }
                    
                    case ShakeMode.UpDown:
                    {
                    Vector3 pos = ShakeTransform.localPosition;
                    // The sign flips each frame based on the current height, so the target
                    // alternates between +shake and -shake.
                    pos.y = pos.y > 0 ? -shake : shake;

                    ShakeTransform.localPosition = pos;
                    break;
                    }
                    
                    case ShakeMode.RotateZ:
                    {
                    float rot = ShakeTransform.localEulerAngles.z;
                    // This replaces the whole local rotation, clearing any X and Y rotation. The
                    // angle reads 0..360, so a negative turn is above 180 and the sign alternates.
                    ShakeTransform.localRotation = Quaternion.Euler(0, 0, rot > 0 && rot < 180 ? -shake : shake);
                    break;
                    }
                }
            }

        #region - - - Commands - - -
        public void Reset ()
            {
            _timer = 0;
            _shakeAmount = DefaultShakeAmount;
            _durationInverse = 1.0f/DefaultDuration;
            ShakeTransform.localPosition = Vector3.zero;
            if( Mode == ShakeMode.RotateZ )
                ShakeTransform.localRotation = Quaternion.identity;
            }
        /// <summary>
        /// Begin shaking with default duration and shake values.  Also play the screen flash
        /// effect.
        /// </summary>
        public void ShakeFlash ()
            {
            Shake();
            Flash();
            }
        /// <summary>
        /// Begin shaking with custom shake magnitude and flash scale.
        /// </summary>
        public void ShakeFlash (float scale)
            {
            // Scale multiplies the shake magnitude and the flash length. The shake duration stays
            // at the default.
            Shake(DefaultDuration, DefaultShakeAmount * scale);

            if( ScreenFlash )
                ScreenFlash.Play(ScreenFlash.Tweener.Length*scale);
            }
        /// <summary>
        /// Begin shaking with default duration and shake values.
        /// </summary>
        public void Shake ()
            {
            Shake(DefaultDuration, DefaultShakeAmount);
            }
        /// <summary>
        /// Begin shaking with custom duration and shake magnitude.
        /// </summary>
        public void Shake (float duration, float amount)
            {
            // Restarts any shake in progress and re-enables the component so Update resumes.
            _timer = duration;
            _durationInverse = 1.0f/duration;
            _shakeAmount = amount;
            enabled = true;
            }
        /// <summary>
        /// Flash the screen with default hold time and flash color.
        /// </summary>
        public void Flash ()
            {
            if( ScreenFlash == null )
                return;
            ScreenFlash.Play();
            }
        /// <summary>
        /// Flash the screen with custom hold time and default flash color.
        /// </summary>
        public void Flash (float duration)
            {
            if( ScreenFlash == null )
                return;
            ScreenFlash.Play(duration);
            }
        #endregion
        }
    }

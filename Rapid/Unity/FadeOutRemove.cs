using System;
using Rapid.Unity;
using UnityEngine;

namespace Rapid.Unity
{
	public class FadeOutRemove : PooledObject, IEffect
    {
        /// <summary>
        /// Reference to IColorable component of this object
        /// </summary>
        private IColorable _colorObj;

        /// <summary>
        /// Starting color of fadeout.
        /// </summary>
        public Color32 StartColor;

        /// <summary>
        /// End color of fadeout.
        /// </summary>
        public Color32 EndColor;

        enum State : byte
        {
            Delay,
            Fadeout
        }

        /// <summary>
        /// Current state
        /// </summary>
        State _state = State.Fadeout;

        /// <summary>
        /// How long to wait until the fade out effect has completed.
        /// </summary>
        public float Duration = 4f;

        /// <summary>
        /// Inverse Duration
        /// </summary>
        private float _durationK = 1.0f / 4f;

        /// <summary>
        /// A timer that runs as long as its greater then 0 depending on intensity times durations that then freezes at 0.
        /// </summary>
        private float _timer = 0f;

        /// <summary>
        /// Whether or not the position change on this object should maintain the Z position or override it.
        /// </summary>
        public bool LockZ = true;

        /// <summary>
        /// Id to locate the resource by name
        /// </summary>
        /// <value>The identifier.</value>
        public string Id
        { get { return name; } }      

        /// <summary>
        /// True if this effect can only be used to spawn single effects at a time.
        /// </summary>
        public bool OneShot { get { return true; } }   

        /// <summary>
        /// Returns the full life time of the effect animations - in seconds
        /// </summary>
        /// <value>The life time.</value>
        public float LifeTime { get { return Duration; } }

        /// <summary>
        /// Gets the amount of instances of this effect that will show when spawned
        /// </summary>
        /// <value>The count.</value>
        public int Instances { get { return 1; } }

        /// <summary>
        /// Returns a instance (gameobject) at the given index.
        /// </summary>
        /// <returns>The instance.</returns>
        /// <param name="index">Index.</param>
        public GameObject GetInstance(int index)
        {
            return gameObject;
        }

        /// <summary>
        /// Cache components for better performance
        /// </summary>
        public override void CacheComponents()
        {
            base.CacheComponents();
            _colorObj = this.GetInterface<IColorable>();
        }


        /// <summary>
        /// Awake() in case we derive
        /// </summary>
        protected override void Awake()
        {
            base.Awake();

            // The inverse is set only here, so changing Duration after Awake leaves the fade rate
            // unchanged.
            _durationK = 1.0f / Duration;
        }

        /// <summary>
        /// Spawns it with the default duration
        /// </summary>
        public override void Spawn()
        {
            base.Spawn();
            _timer = Duration;
            // The tint is reset on spawn so a reused object starts fully at the start color.
            _colorObj.Tint = StartColor;
            _state = State.Fadeout;
        }

        /// <summary>
        /// Callback to tell whether or not the effect should be visible. The default behaviour switches off the renderer until the spawted delay is completed
        /// </summary>
        public void SetVisible(bool visible)
        {
            // The renderable is looked up on every call instead of being cached.
            var rend = this.GetInterface<IRenderable>();
            if(rend != null)
            {
                rend.RenderEnabled = visible;
            }
        }

        void Update()
        {
            float delta = RTime.SmoothDelta;
            if(delta <= 0f) return;

            _timer -= delta;
            switch(_state)
            {
                // "Delay" state
                case State.Delay:
                    if(_timer <= 0f)
                    {
                        // show effect! (renderer on again)
                        SetVisible(true);

                        // Spawn it again
                        Spawn();
                    }
                    break;

                case State.Fadeout:
                    // The factor runs from 1 down to 0, so with EndColor first the tint goes
                    // from StartColor to EndColor; with a timer longer than Duration the factor
                    // goes above 1.
                    _colorObj.Tint = ColorExtensions.Lerp(_timer * _durationK, EndColor, StartColor);
                    // The last tint is applied before despawn so the final frame shows the fade's
                    // end.
                    if (_timer <= 0f)
                        DeSpawn();
                break;
            }
        }

        #region SpawnFunctions

        /// <summary>
        /// Sets the position in a way that it will not override the Z value if Keep z is on.
        /// </summary>
        public void SetPosition(Vector3 position)
        {
            if (LockZ)
                position.z = transform.localPosition.z;
            transform.localPosition = position;
        }

        /// <summary>
        /// Will spawn at a position with the default life time
        /// </summary>
        public void Spawn(Vector3 position)
        {
            SetPosition(position);
            Spawn();
        }

        /// <summary>
        /// Will spawn at a position with the default life time
        /// </summary>
        public void Spawn(Vector3 position, Quaternion rotation)
        {
            SetPosition(position);
            transform.rotation = rotation;
            Spawn();
        }

        /// <summary>
        /// Spawn at a position after the given delay - implementing this function can add auto-spawning to an effect
        /// </summary>
        public void SpawnDelayed(Vector3 position, Quaternion rotation, float delay)
        {
            SetPosition(position);
            transform.rotation = rotation;
            // In the delay state the object waits hidden, then shows and spawns when the timer
            // runs out.
            _timer = delay;
            _state = State.Delay;
            SetVisible(false);
            SetActive(true);
        }

        /// <summary>
        ///  Spawn at a position after the given delay - implementing this function can add auto-spawning to an effect
        /// </summary>
        public void SpawnDelayed(Vector3 position, Quaternion rotation, float delay, float intensity)
        {
            SetPosition(position);
            transform.rotation = rotation;
            _timer = delay;
            _state = State.Delay;
            SetVisible(false);
            SetActive(true);
        }

        /// <summary>
        /// Spawn at a poistion with an added timer determend by the given intensity (varius per effect)
        /// </summary>
        public void SpawnIntensity(Vector3 position, float intensity)
        {
            SetPosition(position);
            Spawn();
            // The timer is set after Spawn, because Spawn resets it to the full duration.
            _timer = Duration * intensity;
        }

        /// <summary>
        /// Spawns at a position and rotation with an added timer determend by the given intensity (varius per effect)
        /// </summary>
        public void SpawnIntensity(Vector3 position, Quaternion rotation, float intensity)
        {
            SetPosition(position);
            transform.rotation = rotation;
            Spawn();
            _timer = Duration * intensity;
        }

        /// <summary>
        /// Spawns an effect at a position with the given duration
        /// </summary>
        /// <param name="position"></param>
        /// <param name="duration"></param>
        public void SpawnDuration(Vector3 position, float duration)
        {
            SetPosition(position);
            Spawn();
            _timer = duration;
        }

        /// <summary>
        /// Set an intensity for the effect - varius by effect type - once spawned
        /// </summary>
        public void SetIntensity(float intensity)
        {
            _timer = intensity * Duration;
        }

        /// <summary>
        /// Set the life time for the effect - once spawned
        /// </summary>
        public void SetDuration(float duration)
        {
            _timer = duration;
        }

        /// <summary>
        /// Set the delay time for the effect - once spawned
        /// </summary>
        /// <param name="delay"></param>
        public void SetDelay(float delay)
        {
            _timer = delay;
            // Switching to the delay state makes the next expiry respawn instead of despawning.
            _state = State.Delay;
        }

        #endregion
    }
}

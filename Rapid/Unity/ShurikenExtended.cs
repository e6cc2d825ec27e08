/*
 * Wraps a Unity ParticleSystem as an effect spawner that emits bursts on demand instead of
 * continuously. Awake turns off continuous emission and records the start lifetime. Every Spawn
 * and Emit overload moves the transform through SetPosition, optionally sets rotation, and ends in
 * Emit(int). ScaleLifeTime changes the start lifetime for one burst only, and a flag makes the
 * next Emit restore the recorded value. Disabling the object destroys it, and it reports itself as
 * its own single instance.
 */
using Rapid.Sprites;
using Rapid.Xml;
using UnityEngine;

namespace Rapid.Unity
{
    [AddComponentMenu("Rapid/Particles/Pooled Particle System (Shuriken)")]
    public partial class ShurikenExtended : MonoExtended, Rapid.Collections.IResource, IXmlSerializable, IEffectSpawner, IParticleSystem, ISpawner
    {
        private ParticleSystem  _particleSystem;

        [SerializeField] 
        private int             _defaultEmit    = 1;
        [SerializeField]
        private Vector3         _emitOffset     = Vector3.zero;
        [SerializeField]
        private bool            _lockZ          = false;
        private float           _startLifetime;
        private bool            _tempChanged;

        /// <summary>
        /// The id is the GameObject name, which Prefab also uses to find the matching entry in the
        /// Effects collection.
        /// </summary>
        public string Id { get { return name; } }
        public int DefaultEmit { get { return _defaultEmit; } }
        public ParticleSystem ParticleSystem { get { return _particleSystem; } }

        public bool OneShot { get { return true; } }
        /// <summary>
        /// Reads the live start lifetime, so it reflects a pending ScaleLifeTime until the next
        /// Emit.
        /// </summary>
        public float LifeTime { get { return _particleSystem.startLifetime; } }
        public float AvarageLifeTime { get { return _particleSystem.startLifetime; } }


        public override GameObject Prefab { get { return ResourceCollector.Current.Effects.Find(e => e.name == name); } } 
        public int Instances { get { return 1; } }

        /// <summary>
        /// Ignores the index: there is one instance, the object itself.
        /// </summary>
        public GameObject GetInstance(int index){
            return gameObject;
        }
        public override void CacheComponents()
        {
            base.CacheComponents();
            _particleSystem = GetComponent<ParticleSystem>();
        }
        /// <summary>
        /// _particleSystem must already be assigned by CacheComponents when base.Awake returns. The
        /// lifetime saved here is the base for all later scaling and restores.
        /// </summary>
        protected override void Awake()
        {
            base.Awake();
            _particleSystem.enableEmission = false;
            _startLifetime = _particleSystem.startLifetime;
        }
        /// <summary>
        /// Destroys rather than keeps the object, so disabling it also ends any delayed emission
        /// still waiting.
        /// </summary>
        void OnDisable()
        {
            Destroy(gameObject);
        }
        public IEffect IGetEffect()
        {
            return null;
        }
        /// <summary>
        /// Scales the start lifetime for the next emission only, as ParticleEmitterExtended does.
        /// </summary>
        public void ScaleLifeTime(float scale)
        {
            // Scales from the recorded lifetime, not the current one: with 2 recorded, scale 1.5
            // gives 3 for the next burst, and then Emit resets it to 2.
            _particleSystem.startLifetime = _startLifetime * scale;
            _tempChanged = true;
        }
        /// <summary>
        /// Scales the start lifetime to the time needed to cover the distance.
        /// </summary>
        public void ScaleLifeTimeByDistance(float distance, bool local)
        {
            // Divides the needed time by the recorded lifetime so ScaleLifeTime multiplies back to
            // that time: distance 10 at speed 5 needs 2 seconds, and with 4 recorded the scale is
            // 0.5.
            ScaleLifeTime(CalculateLifeTimeOverDistance(distance, local) / _startLifetime);
        }
        /// <summary>
        /// Returns the time needed to cover the distance at the start speed, which is the same in
        /// local and world space.
        /// </summary>
        public float CalculateLifeTimeOverDistance(float distance, bool local)
        {
            // The local flag is not used; a start speed of zero gives an infinite or NaN result
            // from float division.
            return distance / _particleSystem.startSpeed;
        }
        public void SetPosition(Vector3 position)
        {
            // With _lockZ set, only x and y, each plus the emit offset, go to SetLocalPosition;
            // otherwise the whole offset vector is added. Positions are local to the parent.
            if (_lockZ)
                transform.SetLocalPosition(_emitOffset.x + position.x, _emitOffset.y + position.y);
            else
                transform.localPosition = _emitOffset + position;
        }
        public void Emit(int amount)
        {
            _particleSystem.Emit(amount);
            // Restores after emitting so the scaled lifetime applies to exactly this one burst.
            if (_tempChanged)
            {
                _tempChanged = false;
                _particleSystem.startLifetime = _startLifetime;
            }
        }
        public void Emit(Vector3 position, int amount)
        {
            SetPosition(position);
            Emit(amount);
        }
        public void Emit(Vector3 position, Quaternion rotation, int amount)
        {
            SetPosition(position);
            transform.localRotation = rotation;
            Emit(amount);
        }
        public void Emit()
        {
            Emit(_defaultEmit);
        }
        public void Emit(Vector3 position)
        {
            SetPosition(position);
            Emit(_defaultEmit);
        }
        public void Emit(Vector3 position, Quaternion rotation)
        {
            Emit(position, rotation, _defaultEmit);
        }
        public void Spawn(Vector3 position)
        {
            Emit(position);
        }
        public void Spawn(Vector3 position, Quaternion rotation)
        {
            Emit(position, rotation);
        }
        public void SpawnIntensity(Vector3 position, float intensity)
        {
            // The burst size is the default count times intensity passed through CeilInt, e.g. 3
            // times 0.5 gives 1.5 before rounding.
            Emit(position, Mathr.CeilInt(_defaultEmit * intensity));
        }
        public void SpawnIntensity(Vector3 position, Quaternion rotation, float intensity)
        {
            Emit(position, rotation, Mathr.CeilInt(_defaultEmit * intensity));
        }
        /// <summary>
        /// The emission happens once the delay has passed.
        /// </summary>
        public void SpawnDelayed(Vector3 position, Quaternion rotation, float delay)
        {
            StartCoroutine(EmitDelayed(position, rotation, _defaultEmit, delay));
        }
        public void SpawnDelayed(Vector3 position, Quaternion rotation, float delay, float intensity)
        {
            StartCoroutine(EmitDelayed(position, rotation, Mathr.CeilInt(_defaultEmit * intensity), delay));
        }
        /// <summary>
        /// Position and rotation are applied when the delay ends, not when the call is made.
        /// </summary>
        System.Collections.IEnumerator EmitDelayed(Vector3 position, Quaternion rotation, int amount, float delay)
        {
            yield return new WaitForSeconds(delay);
            Emit(position, rotation, amount);
        }
        /// <summary>
        /// Overrides the lifetime around one Emit and puts back the value that was live before the
        /// call.
        /// </summary>
        public void SpawnDuration(Vector3 position, float duration)
        {
            float savedLifetime = _particleSystem.startLifetime;
            _particleSystem.startLifetime = duration;
            Emit(position);
            _particleSystem.startLifetime = savedLifetime;
        }
        /// <summary>
        /// Always sets only x and y, whatever _lockZ is.
        /// </summary>
        public void SetPosition(Vector2 position)
        {
            transform.SetLocalPosition(_emitOffset.x + position.x, _emitOffset.y + position.y);
        }
    }
}

/*
 * Wraps a legacy ParticleEmitter as a one-shot effect and spawner. CacheComponents finds or adds
 * the emitter, and Awake records its energy range and velocity speeds as baselines. Every Spawn
 * and Emit overload ends in Emit(int), which restores those baselines after emitting, so
 * SetLifeTime and ScaleLifeTime changes last for one burst only.
 */
namespace Rapid.Unity {
   using Rapid.Collections;
   using Rapid.Xml;
   using Rapid.Reflection;
   using UnityEngine;
 
   public class ParticleEmitterExtended : MonoExtended, IResource, IXmlSerializable, IEffect, IEffectSpawner, IParticleSystem, ISpawner {
      [SerializeField]
      private int defaultEmit = 1;

      public bool LockZ = false;
      private ParticleEmitter _emitter = null;

      #region properties
      public string Id { get { return this.name; } }
      public int DefaultEmit { get { return defaultEmit; } }

      public ParticleEmitter Emitter { get { return _emitter; } }

      public bool OneShot { get { return true; } }

      public float LifeTime { get { return _emitter.maxEnergy; } }

      /// <summary>
      /// Midpoint of the current energy range; with min 1 and max 3 it is 2.
      /// </summary>
      public float AvarageLifeTime {
         get {
            return  _emitter.minEnergy + (_emitter.maxEnergy - _emitter.minEnergy) * 0.5f;
         }
      }

      public override GameObject Prefab {
         get {
            // Finds the prefab by matching this object's name against the collector's effect list,
            // so the names must match.
            return ResourceCollector.Current.Effects.Find(e => e.name == this.name);
         }
      }
      #endregion

      #region IEffect implementation

      public int Instances {
         get {
            return 1;
         }
      }

      public void SetIntensity(float intensity) {
      }

      public void SetDuration(float duration) {
      }

      public void SetDelay(float delay) {
      }

      /// <summary>
      /// There is only one instance, so any index yields this GameObject.
      /// </summary>
      public GameObject GetInstance(int index) {
         return gameObject;
      }
      #endregion

      protected override void Awake() {
         // The reads below use _emitter, so CacheComponents must have set it before these lines
         // run.
         base.Awake();
         // The lifetime baselines, from the emitter's energies.
         _minEnergy         = _emitter.minEnergy;
         _maxEnergy         = _emitter.maxEnergy;
         _localVelocity     = _emitter.localVelocity.Magnitude();
         _worldVelocity     = _emitter.worldVelocity.Magnitude();
      }

      public override void CacheComponents() {
         base.CacheComponents();
         _emitter     = this.GetComponent<ParticleEmitter>() ?? this.gameObject.AddComponent<ParticleEmitter>();
      }

      void OnDisable() {
         // Disabling the component tears down the whole object, so the instance cannot be
         // re-enabled afterward.
         Object.Destroy(this.gameObject);
      }

      public IEffect IGetEffect() {
         return this;
      }

      #region IEffect
      public bool TryInitialize(object sender) {
         return true;
      }
      #endregion


      #region methods
      public float CalculateLifeTimeOverDistance(float distance, bool local) {
         // Seconds needed to cover the distance at the baseline speed; e.g. 10 units at 5 units
         // per second gives 2.
         float velocity = local ? _localVelocity : _worldVelocity;
         return distance / velocity;
      }

      public void SetLifeTime(float min, float max) {
         _emitter.minEnergy = min;
         _emitter.maxEnergy = max;
         // Marks the change as temporary so the next Emit(int) restores the baselines.
         _tempChanged = true;
      }
      public void ScaleLifeTime(float scale) {
         // Scales from the Awake baselines, not the current values, so repeated calls do not
         // compound.
         _emitter.minEnergy = _minEnergy * scale;
         _emitter.maxEnergy = _maxEnergy * scale;
         _tempChanged = true;
      }
      /// <summary>
      /// Scales the lifetimes so that the longest is the time needed to cover the distance.
      /// </summary>
      public void ScaleLifeTimeByDistance(float distance, bool local) {
         // Example: distance 10 at world speed 5 gives 2 seconds; with a baseline max of 4 the
         // scale is 0.5, so max becomes 2 and min is halved.
         ScaleLifeTime(CalculateLifeTimeOverDistance(distance, local) / _maxEnergy);
      }


      public void SetPosition(Vector3 position) {
         if(LockZ) {
            // Passes only x and y of the position, dropping its z.
            transform.SetLocalPosition(position.x, position.y);
         }else {
            transform.localPosition = position;
         }
      }

      public void Emit(int amount) {
         _emitter.Emit(amount);
         // Restoring right after the emission keeps a temporary lifetime change to this one burst.
         if(_tempChanged) {
            _tempChanged = false;
            _emitter.minEnergy = _minEnergy;
            _emitter.maxEnergy = _maxEnergy;
         }
      }
      public void Emit(Vector3 position, int amount) {

         SetPosition(position);
         Emit(amount);
      }
      public void Emit(Vector3 position, Quaternion rotation, int amount) {
         SetPosition(position);
         transform.localRotation = rotation;
         Emit(amount);
      }

      public void Emit() {
         Emit(defaultEmit);
      }
      public void Emit(Vector3 position) {
         SetPosition(position);
         Emit(defaultEmit);
      }
      public void Emit(Vector3 position, Quaternion rotation) {
         Emit(position, rotation, defaultEmit);
      }
      
      public void Spawn(Vector3 position) {
         Emit(position);
      }

      public void Spawn(Vector3 position, Quaternion rotation) {
         Emit(position, rotation);
      }
      public void SpawnIntensity(Vector3 position, float intensity) {
         // Rounded up, so with defaultEmit 3 and intensity 0.5 the 1.5 becomes 2 particles.
         Emit(position, Mathr.CeilInt(defaultEmit * intensity));
      }

      public void SpawnIntensity(Vector3 position, Quaternion rotation, float intensity) {
         Emit(position, rotation, Mathr.CeilInt(defaultEmit * intensity));
      }

      public void SpawnDelayed(Vector3 position, Quaternion rotation, float delay) {
         // The emission runs on a coroutine after the delay, so this component must stay active
         // until then.
         StartCoroutine(EmitDelayed(position, rotation, defaultEmit, delay));
      }

      public void SpawnDelayed(Vector3 position, Quaternion rotation, float delay, float intensity) {
         StartCoroutine(EmitDelayed(position, rotation, Mathr.CeilInt(defaultEmit * intensity), delay));
      }

      System.Collections.IEnumerator EmitDelayed(Vector3 position, Quaternion rotation, int amount, float delay) {
         yield return new WaitForSeconds(delay);
         Emit(position, rotation, amount);
      }

      public void SpawnDuration(Vector3 position, float duration) {
         float savedMinEnergy     = _emitter.minEnergy;
         // Overrides only the lower bound for this burst; Emit(int) may first reset both bounds to
         // the baselines if a temporary change was pending, and the saved min is then written
         // back.
         _emitter.minEnergy = duration;
         Emit(position);
         _emitter.minEnergy = savedMinEnergy;
      }

      float _minEnergy           = 0.0f;
      float _maxEnergy           = 0.0f;
      float _localVelocity       = 0.0f;
      float _worldVelocity       = 0.0f;
      /// <summary>
      /// Set by SetLifeTime and ScaleLifeTime, cleared by Emit(int) once it restores the baselines.
      /// </summary>
      bool  _tempChanged         = false;

      #endregion


   }
}

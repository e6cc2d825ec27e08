/*
 * Base for 2D particle emitters: subclasses provide Emit(int) and Step, and this class supplies
 * the Emit, Spawn and SpawnIntensity overloads that place the transform and then call Emit(int).
 * Each frame Update adds to a timer and, while EmitEnabled is set, emits _defaultEmit particles
 * each time the timer passes 1, then calls Step with the smoothed delta. Awake sets a default
 * random generator and the reciprocal of the longest lifetime used by subclasses. Lifetime, speed,
 * direction and rotation settings are stored here for the subclass to read while emitting.
 */
using Rapid.Collections;
using Rapid.Xml;
using UnityEngine;

namespace Rapid.Unity
{
	public abstract class BaseEmitter2 : PooledObject, IResource, IXmlSerializable, IEffectSpawner, IParticleSystem, ISpawner
	{
		public bool PlayOnAwake = false;
		public bool EmitEnabled = false; // continious

		/// <summary>
		/// Fraction of the next emission built up; one emission occurs each time it reaches 1.
		/// </summary>
		protected float _emitTimer = 0;

		[SerializeField] protected float _emitRate = 1.0f;
		[SerializeField] protected Vector2 _startForce;
		[SerializeField] protected Vector2 _force;
		[SerializeField] protected float _damping;

		protected int _activeParticles = 0;

		[SerializeField] protected float _minRandomLifetime = 1.0f;
		[SerializeField] protected float _maxRandomLifetime = 1.0f;
		/// <summary>
		/// Reciprocal of _maxRandomLifetime, kept so the division is done once; Awake and
		/// InitValues recompute it.
		/// </summary>
		protected float _maxRandomLifetimeOver1 = 1.0f;
		[SerializeField] protected float _minRandomSpeed = 1.0f;
		[SerializeField] protected float _maxRandomSpeed = 10.0f;

		[SerializeField] protected float _minRandomDirection = 0.0f; // relative to origin direction
		[SerializeField] protected float _maxRandomDirection = 360.0f;
		[SerializeField] protected float _randomDirectionNudge = 5;
		[SerializeField] protected bool _evenSpreadDirection = true; // evenly spread rather than random

		[SerializeField] protected float _startRotation = 0.0f; // angle
		[SerializeField] protected float _minRandomAngularVelocity = 0.0f; // deg / s
		[SerializeField] protected float _maxRandomAngularVelocity = 0.0f;

		[SerializeField] protected float _zOverLifeTime = 0;

		[SerializeField] protected Space _simulationSpace = Space.Self;

		[SerializeField] protected int _maxParticles = 256;
		[SerializeField] protected float _gravityMultiplier = 1.0f;

		[SerializeField] protected EmitterShape2 _emitterShape = EmitterShape2.Point;

		[SerializeField] protected int _defaultEmit = 1; // emit this number in single Emit() call
		[SerializeField] protected Vector3 _emitOffset = Vector3.zero;

		[SerializeField] protected bool _lockZ = false;

		[SerializeField] protected bool _overrideDirectionOnEmit = false;
		[SerializeField] protected bool _overrideRotationOnEmit = false;

		/// <summary>
		/// Set in Awake to a UnityRandomizer unless one was assigned earlier through Randomizer.
		/// </summary>
		protected IRandomNumberGenerator _randomizer = null;

		public IRandomNumberGenerator Randomizer { get { return _randomizer; } set { _randomizer = value; } }

		public string Id { get { return name; } }

		/// <summary>
		/// Is the emitter emitting once, or streaming it's single emission all the time.
		/// </summary>
		public bool OneShot { get { return !EmitEnabled; } }

		/// <summary>
		/// Randomness influences this.
		/// </summary>
		public float LifeTime { get { return _maxRandomLifetime; } }

		/// <summary>
		/// Looks up the effect resource whose name equals this object's name.
		/// </summary>
		public override GameObject Prefab { get { return ResourceCollector.Current.Effects.Find(e=>e.name == name); } }

		public int Instances { get { return 1; } }

		protected Vector3 SpawnOrigin
		{
			get
			{
				// With world simulation particles start at the emitter's world position; in Self
				// space they start at the local origin.
				return _simulationSpace != Space.Self ? CachedTransform.position : Vector3.zero;
			}
		}

		public abstract void Step(float delta);
		public abstract void Emit(int amount);

		public GameObject GetInstance(int index) { return gameObject; }

		public virtual IEffect IGetEffect() { return null; }

		public void SetPosition(Vector3 position)
		{
			// With _lockZ only x and y go through SetLocalPosition, and _emitOffset.z is not
			// applied.
			if(_lockZ) CachedTransform.SetLocalPosition(_emitOffset.x + position.x, _emitOffset.y + position.y);
			else CachedTransform.localPosition = _emitOffset + position;
		}
		public void SetPosition(Vector2 position)
		{
			CachedTransform.SetLocalPosition(_emitOffset.x + position.x, _emitOffset.y + position.y);
		}

		public void Emit(Vector3 position, int amount){ SetPosition(position); Emit(amount); }
		public void Emit(Vector3 position, Quaternion rotation, int amount){ SetPosition(position); CachedTransform.localRotation = rotation; Emit(amount); }

		public void Emit(){ Emit(_defaultEmit); }
		public void Emit(Vector3 position){ SetPosition(position); Emit(_defaultEmit); }
		public void Emit(Vector3 position, Quaternion rotation){ SetPosition(position); CachedTransform.localRotation = rotation; Emit(_defaultEmit); }

		public void Spawn(Vector3 position){ Emit(position); }
		public void Spawn(Vector3 position, Quaternion rotation){ Emit(position, rotation); }

		/// <summary>
		/// Amount is rounded up: _defaultEmit 3 at intensity 0.5 gives 1.5, so 2 particles.
		/// </summary>
		public void SpawnIntensity(Vector3 position, float intensity) { Emit(position, Mathr.CeilInt(_defaultEmit * intensity)); }
		public void SpawnIntensity(Vector3 position, Quaternion rotation, float intensity) { Emit(position, rotation, Mathr.CeilInt(_defaultEmit * intensity)); }

		/// <summary>
		/// The emission happens once the delay has passed.
		/// </summary>
		public void SpawnDelayed(Vector3 position, Quaternion rotation, float delay) { StartCoroutine(EmitDelayed(position, rotation, _defaultEmit, delay)); }
		public void SpawnDelayed(Vector3 position, Quaternion rotation, float delay, float intensity) { StartCoroutine(EmitDelayed(position, rotation, Mathr.CeilInt(_defaultEmit * intensity), delay)); }
		/// <summary>
		/// Waits on the coroutine and then emits at the given position and rotation.
		/// </summary>
		System.Collections.IEnumerator EmitDelayed(Vector3 position, Quaternion rotation, int amount, float delay) { yield return new WaitForSeconds(delay); Emit(position, rotation, amount); }

		/// <summary>
		/// Both lifetime bounds are set to the duration only for this Emit call and restored
		/// afterwards, so the subclass must read them during Emit.
		/// </summary>
		public void SpawnDuration(Vector3 position, float duration)
		{
			float savedMinLifetime = _minRandomLifetime;
			float savedMaxLifetime = _maxRandomLifetime;

			_minRandomLifetime = duration;
			_maxRandomLifetime = duration;
			Emit(position);
			_minRandomLifetime = savedMinLifetime;
			_maxRandomLifetime = savedMaxLifetime;
		}

		public Vector3 GetRandomSpawnOffset()
		{
			switch(_emitterShape)
			{
				// Every shape falls to the default case, so the offset is always zero.
				default: return Vector3.zero;
			}
		}

		protected override void Awake()
		{
			base.Awake();

			_activeParticles = 0;
			_randomizer = _randomizer ?? new UnityRandomizer();
			// Example: a longest lifetime of 2 s stores 0.5.
			_maxRandomLifetimeOver1 = 1.0f / _maxRandomLifetime;
		}

		void Update()
		{
			float smoothDelta = RTime.SmoothDelta;

			if(EmitEnabled)
			{
				float delta = RTime.Delta;

				// Example: rate 10 and delta 0.05 add 0.5 per frame, so one emission every second
				// frame. At most one emission happens per frame; any surplus stays in the timer.
				_emitTimer += _emitRate * delta;
				if(_emitTimer >= 1.0f)
				{
					_emitTimer -= 1.0f;
					Emit(_defaultEmit);
				}
			}

			// Runs every frame, also when continuous emission is off, so particles already emitted
			// keep moving.
			Step(smoothDelta);
		}

		public virtual void ClearParticles()
		{
			_activeParticles = 0;
		}

		protected virtual void InitValues()
		{
			_maxRandomLifetimeOver1 = 1.0f / _maxRandomLifetime;
		}

		public float GetRandomDirectionNudge()
		{
			// Example: nudge 5 gives an angle offset between -5 and 5.
			return _randomizer.Range(-_randomDirectionNudge, _randomDirectionNudge);
		}
	}
}

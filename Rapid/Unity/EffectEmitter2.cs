using System.Collections.Generic;
using Rapid;
using Rapid.Unity;
using UnityEngine;
using Random = UnityEngine.Random;

namespace Rapid.Unity
{
	[AddComponentMenu("Rapid/Effects/Effect Emitter 2D")]
	public class EffectEmitter2 : BaseEmitter2
    {

        /// <summary>
        /// Id's of the effects that this emitter will spawn
        /// </summary>
        [SerializeField]
        private string[] _effectIds;

        /// <summary>
        ///  Intervals between spawns of the effects that this emitter will spawn
        /// </summary>
        [SerializeField]
        private List<float> _effectIntervals;

        /// <summary>
        /// Pool id of SubEmitterParticle2 prefabs that this effect emitter will use
        /// </summary>
        [SerializeField]
        private string _subEffectParticlePoolId;

        /// <summary>
        /// Pool of SubEmitterParticle2 prefabs that this effect emitter will use
        /// </summary>
        private Pool _subEffectParticlePool;

        /// <summary>
        /// The particles that this emitter are using for emitting.
        /// </summary>
        private List<SubEmitterParticle2> _particles;

        /// <summary>
        /// The last fetch index, that has temporary added forced reuse of the least used sub particles if we have run out if free particles and max is reached.
        /// </summary>
        private int _lastFetchIndex = -1;

        /// <summary>
        /// The last effect index for choosing sub effects in rotating fashion
        /// </summary>
        private int _lastEffectIndex = -1;

        /// <summary>
        /// The maximum step distance in world-space that the effect should move before spawning any sub-effects, due to high speeds that would otherwise leave holes in the effects.
        /// </summary>
        [SerializeField]
        private float _maxStep = -1f;

        [SerializeField]
        private float _durationOverLifeTimeStart = 0.0f;
        [SerializeField]
        private float _durationOverLifeTimeEnd = 0f;

        private List<IEffectSpawner> _effects = null;

        protected override void Awake()
        {
            base.Awake();
            // Capacity is rounded to a power of two to cut regrowth while particles are added up
            // to the maximum.
            _particles = new List<SubEmitterParticle2>(Mathr.ClosestNextPowerOfTwo(_maxParticles));
        }

        void Start()
        {
            _subEffectParticlePool = PoolCollector.Current.FindPool(_subEffectParticlePoolId);

            // Ids that cannot be found are skipped, so later effects move to lower indices and no
            // longer line up with the interval list.
            _effects = new List<IEffectSpawner>(_effectIds.Length);

            for (int i = 0; i < _effectIds.Length; ++i)
            {
                string id = _effectIds[i];
                var eff = ResourceCollector.Current.ResourceDatabase.IEffects.TryFind(id);

                if (eff == null)
                    Debug.LogWarning("Couldn't find effect: " + id);
                else
                    _effects.Add(eff);
            }
        }

        /// <summary>
        /// Step the specified delta u that is the deltatime.
        /// </summary>
        /// <param name="delta">The delta time.</param>
        public override void Step(float delta)
        {
            // A zero or negative delta is ignored so paused frames never age or move particles.
            if (delta <= 0f) return;



            // Check flags
            bool useGravity = !(Mathr.IsZero(_gravityMultiplier));
            bool useForceX = !(Mathr.IsZero(_force.x));
            bool useForceY = !(Mathr.IsZero(_force.y));
            bool useDamping = !(Mathr.IsZero(_damping));
            bool useAngularVelocity = (_maxRandomAngularVelocity > 0f);
            bool useDurationLifetime = !Mathr.IsZero(_durationOverLifeTimeStart);

            // Forces are scaled by delta once per step, so each particle gets the same per-frame
            // increment.
            var gravity = Physics.gravity * (_gravityMultiplier * delta);
            float forceX = _force.x * delta;
            float forceY = _force.y * delta;
            float damping = _damping * delta;


            bool step = (_maxStep > 0f);
            // A max step of zero or less turns substepping off.
            float stepDistSq = _maxStep * _maxStep;



            // The loop stops after the counted number of live particles, so inactive slots past
            // the last live one are not scanned.
            for (int aliveCount = 0, i = 0; i < _particles.Count && aliveCount < _activeParticles; i++)
            {
                var p = _particles[i];

                // Particle expired? Slow...
                if (!p.Active)
                    continue;

                // Update
                // ============================================
                p.LifeTime -= delta;

                // DeSpawn
                if (p.LifeTime <= 0f)
                {
                    // The active count drops here, which also narrows the loop bound for the
                    // remaining entries.
                    _activeParticles--;
                    p.DeSpawn();
                    continue;
                }

                aliveCount++;
                var tr = p.CachedTransform;

                // Apply velocity
                if (useGravity) p.Velocity += gravity;
                if (useForceX) p.Velocity.x += forceX;
                if (useForceY) p.Velocity.y += forceY;
                // Damping is linear in delta: 0.5 damping at 0.1 s removes 5% of the velocity that
                // frame.
                if (useDamping) p.Velocity -= p.Velocity * damping;



                // Step
                if (step)
                {
                    Vector3 vThisFrame = p.Velocity * delta;

                    float distSq = UnityExtensions.SqrMagnitude(vThisFrame);

                    // Only if we are moving "too far"
                    if (distSq >= stepDistSq)
                    {
                        Vector3 pos = tr.position;
                        Quaternion rot = tr.rotation;

                        // Move stepwise
                        for (float sum = 0f; sum * sum < distSq; sum += _maxStep)
                        {
                            // Each substep moves one step length along the frame's movement.
                            pos += (vThisFrame.normalized * _maxStep);

                            // Emit whenever we move too fast
                            if (useDurationLifetime)
                                p.Emitter.SpawnDuration(pos, Mathr.LerpUnclamped(p.LifeTime, _durationOverLifeTimeEnd, _durationOverLifeTimeStart));
                            else
                                p.Emitter.Spawn(pos, rot); // Emit child effects
                        } // End-for

                        // Last move
                        MoveParticle(p, tr, delta);

                        // Rotate
                        if (useAngularVelocity)
                        {
                            p.Rotation2D += p.AngularVelocity * delta;
                            tr.localRotation = Quaternion.Euler(0f, 0f, p.Rotation2D);
                        }

                    } // End-if too far
                    else
                    {
                        MoveParticle(p, tr, delta);

                        // Rotate
                        if (useAngularVelocity)
                        {
                            p.Rotation2D += p.AngularVelocity * delta;
                            tr.localRotation = Quaternion.Euler(0f, 0f, p.Rotation2D);
                        }

                        // Emit child effect if we have passed the interval time
                        p.EmitTimer += delta;
                        if (p.EmitTimer > p.Interval)
                        {
                            p.Emitter.Spawn(tr.position, tr.rotation);
                            p.EmitTimer -= p.Interval;
                        }
                    }
                }
                else
                {
                    // Move particle as usual
                    MoveParticle(p, tr, delta);

                    // Rotate
                    if (useAngularVelocity)
                    {
                        p.Rotation2D += p.AngularVelocity * delta;
                        tr.localRotation = Quaternion.Euler(0f, 0f, p.Rotation2D);
                    }

                    // Emit child effect if we have passed the interval time
                    p.EmitTimer += delta;
                    // Subtracting the interval keeps the remainder, so the spawn rate does not
                    // drift with frame timing; at most one child is spawned per frame.
                    if (p.EmitTimer > p.Interval)
                    {
                        p.Emitter.Spawn(tr.position, tr.rotation);
                        p.EmitTimer -= p.Interval;
                    }

                }
            }

        }


        public virtual void MoveParticle(SubEmitterParticle2 p, Transform t, float delta)
        {
            var localPos = t.localPosition;
            localPos += p.Velocity * delta;

            t.localPosition = localPos;
        }

        /// <summary>
        /// Emit the specified amount of particles.
        /// </summary>
        /// <param name="amount">Amount.</param>
        public override void Emit(int amount)
        {
            // In the editor the values are reread before each burst so inspector edits apply at
            // once.
            if (Application.isEditor)
                InitValues();


            var origin = SpawnOrigin;

            bool useSpeedRandom = (!Mathr.IsZero(_maxRandomSpeed));
            bool useDirectionalRandom = useSpeedRandom && (!Mathr.IsZero(_maxRandomDirection));
            bool useEvenSpread = useDirectionalRandom && _evenSpreadDirection && amount > 1;

            // Even spread starts at the minimum plus a nudge; with amount = 1 it falls back to
            // random directions because the step would divide by zero.
            float nextDirection = useEvenSpread ? (_minRandomDirection + GetRandomDirectionNudge()) : _minRandomDirection;
            // Example: a 0..90 degree range with 4 particles spaces them 30 degrees apart before
            // nudges.
            float directionStep = useEvenSpread ? ((_maxRandomDirection - _minRandomDirection) / (amount - 1)) : 0f;


            for (int i = 0; i < amount; ++i)
            {
                // Get a free particle
                // ============================================
                int pIndex = GetFreeParticle();
                var p = _particles[pIndex];
                // A reused particle is reset before any field is set so no state carries over from
                // its previous use.
                p.Reset();



                // Lifetime
                // ============================================
                p.LifeTime = _randomizer.Range(_minRandomLifetime, _maxRandomLifetime);


                // Angular velocity
                // ============================================

                if (_maxRandomAngularVelocity > 0f)
                    p.AngularVelocity = _randomizer.Range(_minRandomAngularVelocity, _maxRandomAngularVelocity);


                p.Rotation2D = _startRotation;


                // Transform init
                // ============================================

                switch (_simulationSpace)
                {
                    case Space.Self:
                        // In Self space the particle is parented to the emitter and moves with it.
                        p.CachedTransform.parent = CachedTransform;
                        p.CachedTransform.localRotation = Quaternion.Euler(0f, 0f, _startRotation);
                        p.CachedTransform.localPosition = GetRandomSpawnOffset();
                        p.Spawn();
                        break;

                    case Space.World:
                        p.CachedTransform.parent = null;

                        // Rotation on release
                        if (_overrideRotationOnEmit)
                            p.CachedTransform.localRotation = CachedTransform.localRotation * Quaternion.Euler(0f, 0f, _startRotation);
                        else
                            p.CachedTransform.localRotation = Quaternion.Euler(0f, 0f, _startRotation);


                        // In World space the particle is unparented, so its local position is a
                        // world position.
                        p.CachedTransform.localPosition = origin + GetRandomSpawnOffset();
                        p.Spawn();
                        break;
                }

                // Speed
                // ============================================

                if (useSpeedRandom)
                {
                    float speed = _randomizer.Range(_minRandomSpeed, _maxRandomSpeed);

                    if (useDirectionalRandom)
                    {
                        float dir = 0f;

                        if (useEvenSpread)
                        {
                            dir = nextDirection;
                            nextDirection += (directionStep + GetRandomDirectionNudge());
                        }
                        else
                            dir = _randomizer.Range(_minRandomDirection, _maxRandomDirection);

                        p.Velocity = _startForce + Radians2.ToVector(dir * Mathf.Deg2Rad) * speed;
                        // z velocity is set after direction so the z drift is kept apart from the
                        // 2D direction.
                        p.Velocity.z = _zOverLifeTime;
                    }
                    else
                        p.Velocity = new Vector3(_startForce.x, _startForce.y + speed, _zOverLifeTime);

                    // Override second step
                    if (_overrideDirectionOnEmit)
                        p.Velocity = (transform.localRotation * p.Velocity);
                }
                else
                    p.Velocity = new Vector3(0f, 0f, _zOverLifeTime);

                // Init child effect
                // ============================================

                // Increment to next in chain...
                if (++_lastEffectIndex >= _effects.Count)
                    _lastEffectIndex = 0;

                p.Emitter = _effects[_lastEffectIndex];
                // The interval uses the same index as the effect, so the interval list must be at
                // least as long as the effect list.
                p.Interval = _effectIntervals[_lastEffectIndex];

                // The count rises even when a live particle was taken over, so it can exceed the
                // real number of live particles.
                _activeParticles++;
            }// End of For

        }

        /// <summary>
        /// Gets an index of an unused particle from the pool - referncing _particles.
        /// </summary>
        private int GetFreeParticle()
        {
            // Check for dead particles first
            for (int i = 0; i < _particles.Count; ++i)
            {
                if (!_particles[i].Active)
                    return i;
            }

            // We are still not at the max particle count, so we want to create a new one...
            if (_particles.Count < _maxParticles)
            {
                var newParticle = _subEffectParticlePool.GetObject();
                // Reserved particles stay attached so the pool does not reclaim them while this
                // emitter holds them.
                newParticle.Reserved = true; // We don't want it to be removed from hierarchy
                _particles.Add(newParticle as SubEmitterParticle2);
                return _particles.Count - 1;
            }

            // Once at the maximum, live particles are taken over in turn, so the oldest-reused
            // slot cycles.
            if (++_lastFetchIndex >= _particles.Count) _lastFetchIndex = 0;

            return _lastFetchIndex;

        }

        /// <summary>
        /// Removes all particles.
        /// </summary>
        public override void ClearParticles()
        {
            for (int i = 0; i < _particles.Count; ++i)
            {
                var p = _particles[i];
                // Reserved is cleared before despawn so the pool can reclaim the object.
                p.Reserved = false;
                p.DeSpawn();
            }

            _particles.Clear();
            _activeParticles = 0;
        }

    }
}

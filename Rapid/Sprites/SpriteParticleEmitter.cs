/*
 * Runs a sprite particle system from inherited emitter settings. Awake resolves sprite types by
 * ID, and Start finds the particle pool and any sub-emitters. For each particle, Emit claims a
 * slot, cycles through the sprite types, sets animation, lifetime, rotation, position and
 * velocity, and then spawns it. Step advances every live particle: it despawns expired ones,
 * applies gravity, force and damping, moves and rotates them, and fires their sub-emitters. The
 * inherited _activeParticles counter must match the number of active entries in _particles,
 * because Step stops after visiting that many live ones.
 */
using UnityEngine;
using System.Collections.Generic;
using Rapid.Unity;

namespace Rapid.Sprites
{
    [AddComponentMenu("Rapid/Sprites/Sprite Particle Emitter")]
    public class SpriteParticleEmitter : BaseEmitter2
    {
        [SerializeField] string[] _spriteIds;
        [SerializeField] string[] _subEmittersIds;
        /// <summary>
        /// Emit intervals indexed like the resolved sub-emitters; Start pads missing entries.
        /// </summary>
        [SerializeField] List< float> _subEmitterIntervals;
        [SerializeField] string _particlePoolId;

        Pool _particlePool;
        /// <summary>
        /// Round-robin cursors, one for overwriting particles when the list is full and one for
        /// cycling sprite types; starting at -1 makes the first pre-increment pick 0.
        /// </summary>
        int _lastFetchIndex = -1, _lastSpriteIndex = -1;

        /// <summary>
        /// Copied onto each particle at emit.
        /// </summary>
        [HideInInspector]
        [SerializeField]
        SpriteFlags _flags
            = SpriteFlags.AnchorImageCenter |
                SpriteFlags.ClockwiseWinding |
                SpriteFlags.AssignUVs |
                SpriteFlags.AssignColors;

        [SerializeField]
        bool _clockwiseWinding = true;

        /// <summary>
        /// When set, winding follows the emitter's facing, clockwise when transform.up.x is not
        /// negative, instead of using _clockwiseWinding.
        /// </summary>
        [SerializeField]
        bool _overrideWindingOnEmit = false;

        public SpriteFlags Flags
        {
            get { return _flags; }
            set { _flags = value; }
        }

        List<SpriteType> _spriteTypes = null;
        List<SpriteParticleEmitter> _subEmitters = null;
        /// <summary>
        /// Particles this emitter holds, active or not; the list grows up to _maxParticles and
        /// keeps them Reserved until ClearParticles.
        /// </summary>
        List<SpriteParticle> _particles = null;

        bool UseSubEmitters
        {
            get { return _subEmitters != null && _subEmitters.Count > 0; }
        }


        protected override void Awake()
        {
            base.Awake();

            _particles = new List<SpriteParticle>(Mathr.ClosestNextPowerOfTwo(_maxParticles));
            _spriteTypes = new List<SpriteType>(8);

            for (int i = 0; i < _spriteIds.Length; i++)
            {
                // Unknown IDs are skipped with a warning, so _spriteTypes can be shorter than
                // _spriteIds.
                var spriteType = SpriteDatabase.Current.FindSprite(_spriteIds[i]);
                if (spriteType != null)
                {
                    _spriteTypes.Add(spriteType);
                }
                else
                {
                    Debug.LogWarning("Couldn't find sprite " + _spriteIds[i]);
                }
            }

            if (_spriteTypes.Count == 0)
            {
                Debug.LogWarning("No sprites in SpriteParticleEmitter " + name);
                // While the component stays disabled, Unity does not call its Start.
                enabled = false;
            }
        }

        void Start()
        {

            // Looked up once; GetFreeParticle draws from this pool when the list needs to grow.
            _particlePool = PoolCollector.Current.FindPool(_particlePoolId);
            if (_particlePool == null)
            {
                Debug.LogWarning("SpriteParticle object not found in pool " + _particlePoolId + " (" + name + ")");
            }

            if (_subEmittersIds == null || _subEmittersIds.Length <= 0)
            {
                _subEmitters = null;
            }
            else
            {
                _subEmitters = new List<SpriteParticleEmitter>(_subEmittersIds.Length);
                for (int i = 0; i < _subEmittersIds.Length; i++)
                {
                    var subEmitterId = _subEmittersIds[i];
                    var otherEmitter = ResourceCollector.Current.ResourceDatabase.TryFindResource<SpriteParticleEmitter>(subEmitterId);
                    if (otherEmitter == null)
                    {
                        Debug.LogWarning("Couldn't find sub emitter: " + subEmitterId);
                    }
                    else
                    {
                        _subEmitters.Add(otherEmitter);
                        // When there are fewer intervals than resolved sub-emitters, the
                        // sub-emitter's own _minRandomLifetime fills the gap.
                        if (_subEmitterIntervals.Count < _subEmitters.Count)
                        {
                            _subEmitterIntervals.Add(otherEmitter._minRandomLifetime);
                        }
                    }

                }
            }
        }

        public override void Step(float delta)
        {
            // A zero or negative delta leaves all particles untouched.
            if (delta <= 0) return;

            bool applyGravity = !Mathr.IsZero(_gravityMultiplier);
            bool applyForceX = !Mathr.IsZero(_force.x);
            bool applyForceY = !Mathr.IsZero(_force.y);
            bool applyDamping = !Mathr.IsZero(_damping);
            bool applyAngularVelocity = _maxRandomAngularVelocity > 0;

            // Per-step increments are computed once for all particles: gravity (0, -9.81, 0) with
            // multiplier 2 and delta 0.02 adds (0, -0.3924, 0) to each velocity.
            Vector3 gravityMoment = Physics.gravity * (_gravityMultiplier * delta);
            float forceMomentX = _force.x * delta;
            float forceMomentY = _force.y * delta;
            float dampingMoment = _damping * delta;

            var useSubEmitters = UseSubEmitters;

            // aliveCount counts live particles seen so the loop can stop early once all
            // _activeParticles have been processed.
            for (int aliveCount = 0, i = 0; i < _particles.Count && aliveCount < _activeParticles; i++)
            {
                var particle = _particles[i];
                if (!particle.Active) continue;

                // Particles without an animation die when LifeTime runs out; animated ones die
                // when their animation stops, so LifeTime is not read for them.
                if (particle.CurrentAnimation == null)
                {
                    particle.LifeTime -= delta;
                    if (particle.LifeTime <= 0)
                    {
                        // Decremented alongside DeSpawn so the counter keeps tracking active
                        // particles.
                        _activeParticles--;
                        particle.DeSpawn();
                        continue;
                    }
                }
                else
                {
                    if (!particle.IsAnimating)
                    {
                        _activeParticles--;
                        particle.DeSpawn();
                        continue;
                    }
                }

                aliveCount++;
                var t = particle.CachedTransform;

                if (applyGravity)
                {
                    particle.Velocity += gravityMoment;
                }
                if (applyForceX)
                {
                    particle.Velocity.x += forceMomentX;
                }
                if (applyForceY)
                {
                    particle.Velocity.y += forceMomentY;
                }
                if (applyDamping)
                {
                    // Scales velocity by 1 - damping*delta: damping 0.5 and delta 0.1 keep 95%.
                    particle.Velocity -= particle.Velocity * dampingMoment;
                }

                MoveParticle(particle, t, delta);

                if (applyAngularVelocity)
                {
                    particle.Rotation2D += particle.AngularVelocity * delta;
                    t.localRotation = Quaternion.Euler(0, 0, particle.Rotation2D);
                }

                if (useSubEmitters)
                {
                    particle.SubTimer += delta;
                    // Fires at the particle's world pose once the timer exceeds the interval, then
                    // restarts from 0. With interval 0.2 and delta 0.15 it fires on the second
                    // step (0.30), and the 0.10 excess is dropped.
                    if (particle.SubTimer > particle.SubInterval)
                    {
                        particle.SubEmitter.Emit(t.position, t.rotation);
                        particle.SubTimer = 0;
                    }
                }

            }
        }

        /// <summary>
        /// Integrates position in local space: relative to the emitter under Self simulation, world
        /// space when the particle is unparented.
        /// </summary>
        protected virtual void MoveParticle(SpriteParticle p, Transform t, float delta)
        {
            var localPos = t.localPosition;
            localPos += p.Velocity * delta;
            t.localPosition = localPos;
        }

        public override void Emit(int amount)
        {
            if (Application.isEditor)
            {
                InitValues();
            }

            // SpawnOrigin is read once per call, so all particles of one burst share it.
            var spawnOrigin = SpawnOrigin;
            var useSubEmitters = UseSubEmitters;

            for (int i = 0; i < amount; i++)
            {
                var particle = _particles[GetFreeParticle()];

                // Types cycle in order across calls: with three types, 0, 1, 2, 0, and so on.
                if (++_lastSpriteIndex >= _spriteTypes.Count) _lastSpriteIndex = 0;
                var spriteType = _spriteTypes[_lastSpriteIndex];

                particle.SetType(spriteType);
                particle.Flags = _flags;
                particle.Reset();
                if (_overrideWindingOnEmit)
                {
                    particle.ClockwiseWinding = transform.up.x >= 0;
                }
                else if (particle.ClockwiseWinding != _clockwiseWinding)
                {
                    particle.ClockwiseWinding = _clockwiseWinding;
                }

                // A binary sheet gives a static type an empty animation list rather than none.
                var hasAnims = spriteType.Animations != null && spriteType.Animations.Count > 0;

                if (hasAnims)
                {
                    if (spriteType.Animations.Count > 1)
                    {
                        particle.PlayAnim(_randomizer.Range(0, spriteType.Animations.Count - 1));
                    }
                    else
                    {
                        particle.PlayAnim(0);
                    }
                }

                // With a lifetime range, the lifetime is random between min and max, or max when
                // min is not below it; animated particles also get a speed scale from their
                // animation's total time.
                if (_maxRandomLifetime > 0)
                {
                    float randomLifetime =
                        _minRandomLifetime >= _maxRandomLifetime ?
                            _maxRandomLifetime :
                            _randomizer.Range(_minRandomLifetime, _maxRandomLifetime);

                    if (hasAnims)
                    {
                        particle.AnimationSpeedScale = particle.CurrentAnimation.GetTotalTime() * _maxRandomLifetimeOver1;
                    }
                    particle.LifeTime = randomLifetime;
                }
                else
                {
                    // Without a range, the particle lives one pass of its animation at normal
                    // speed, or 1 second when static.
                    particle.AnimationSpeedScale = 1;
                    particle.LifeTime = hasAnims ? particle.CurrentAnimation.GetTotalTime() : 1;
                }


                if (_maxRandomAngularVelocity > 0)
                {
                    particle.AngularVelocity = _randomizer.Range(_minRandomAngularVelocity, _maxRandomAngularVelocity);
                }

                particle.Rotation2D = _startRotation;

                // Position and rotation are set before Spawn. Self parents the particle to the
                // emitter at a local offset; World unparents it at spawnOrigin plus the offset,
                // optionally turned by the emitter's local rotation.
                switch (_simulationSpace)
                {
                    case Space.Self:
                        {
                            particle.transform.parent = transform;
                            particle.CachedTransform.localRotation = Quaternion.Euler(0, 0, _startRotation);
                            particle.CachedTransform.localPosition = GetRandomSpawnOffset();
                            particle.Spawn();
                            break;
                        }
                    case Space.World:
                        {
                            particle.transform.parent = null;
                            if (_overrideRotationOnEmit)
                            {
                                particle.CachedTransform.localRotation = transform.localRotation * Quaternion.Euler(0, 0, _startRotation);
                            }
                            else
                            {
                                particle.CachedTransform.localRotation = Quaternion.Euler(0, 0, _startRotation);
                            }
                            particle.CachedTransform.localPosition = spawnOrigin + GetRandomSpawnOffset();
                            particle.Spawn();
                            break;
                        }
                }

                if (_maxRandomSpeed > 0)
                {
                    if (_maxRandomDirection > 0)
                    {
                        // The direction is in degrees and is converted to radians. The random
                        // speed scales that direction, _startForce is added, and z is then
                        // replaced by _zOverLifeTime.
                        float randomDir = _randomizer.Range(_minRandomDirection, _maxRandomDirection);
                        particle.Velocity = _startForce +
                            (Radians2.ToVector(randomDir * Mathf.Deg2Rad) * _randomizer.Range(_minRandomSpeed, _maxRandomSpeed));
                        particle.Velocity.z = _zOverLifeTime;
                    }
                    else
                    {
                        // With no direction range, the random speed is added only to the y of
                        // _startForce.
                        particle.Velocity = new Vector3(_startForce.x, _startForce.y + _randomizer.Range(_minRandomSpeed, _maxRandomSpeed), _zOverLifeTime);
                    }

                    if (_overrideDirectionOnEmit)
                    {
                        // Turns the velocity by the emitter's local rotation.
                        particle.Velocity = transform.localRotation * particle.Velocity;
                    }
                }
                else
                {
                    // With no speed range, the particle moves only along z.
                    particle.Velocity = new Vector3(0, 0, _zOverLifeTime);
                }

                if (useSubEmitters)
                {
                    // One random index picks both the sub-emitter and its matching interval.
                    int emitterIndex = _randomizer.Range(0, _subEmitters.Count - 1);
                    particle.SubEmitter = _subEmitters[emitterIndex];
                    particle.SubInterval = _subEmitterIntervals[emitterIndex];
                }

                _activeParticles++;
            }
        }

        int GetFreeParticle()
        {
            // The first inactive slot is reused.
            for (int i = 0; i < _particles.Count; i++)
            {
                if (_particles[i].Active) continue;
                return i;

            }
            if (_particles.Count < _maxParticles)
            {
                // Below the cap, a pooled object is claimed and marked Reserved, which keeps
                // IsRecycable false while this emitter holds it.
                var pooled = _particlePool.GetObject();
                pooled.Reserved = true;

                _particles.Add(pooled as SpriteParticle);
                return _particles.Count - 1;
            }
            // At the cap every slot is active, so each is overwritten in turn: with 4 particles,
            // slots 0, 1, 2, 3, 0, and so on.
            if (++_lastFetchIndex >= _particles.Count) _lastFetchIndex = 0;
            return _lastFetchIndex;
        }

        public override void ClearParticles()
        {
            for (int i = 0; i < _particles.Count; i++)
            {
                SpriteParticle p = _particles[i];
                // Clearing Reserved lets IsRecycable turn true once a particle is inactive; the
                // list then drops all particles and the active count returns to zero.
                p.Reserved = false;
                p.DeSpawn();
            }
            _particles.Clear();
            _activeParticles = 0;
        }
    }
}

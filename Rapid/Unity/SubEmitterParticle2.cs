/*
 * Holds per-particle state for a pooled object that moves and emits on behalf of an effect
 * spawner.
 */
using UnityEngine;

namespace Rapid.Unity
{
    /// <summary>
    /// Support emittable for particle particles. Stores velocity and any other required data.
    /// </summary>
    [AddComponentMenu("Rapid/Effects/Sub Emitter Particle 2D")]
    public sealed class SubEmitterParticle2 : PooledObject
    {
        [HideInInspector]
        public IEffectSpawner   Emitter;
        [HideInInspector]
        public Vector3          Velocity        = Vector3.zero;
        [HideInInspector]
        public float            LifeTime        = 0F;
        [HideInInspector]
        public float            Rotation2D      = 0F;
        [HideInInspector]
        public float            AngularVelocity = 0F;
        [HideInInspector]
        public float            EmitTimer       = 0F;
        [HideInInspector]
        public float            Interval        = 0.2F;

        /// <summary>
        /// Clears only the age and emit timer; velocity, rotation, angular velocity, interval and
        /// Emitter stay as they were until assigned.
        /// </summary>
        public void Reset()
        {
            LifeTime    = 0F;
            EmitTimer   = 0F;
        }
    }
}

/*
 * Pooled animated sprite acting as one particle. It only carries per-particle state that
 * SpriteParticleEmitter sets in Emit and advances in Step.
 */
using UnityEngine;
using Rapid.Unity;
using Rapid.Xml;

namespace Rapid.Sprites
{
    [AddComponentMenu("Rapid/Sprites/Sprite Particle")]
    public sealed class SpriteParticle : SpriteAnimated, IXmlSerializable, IPooled
    {
        [HideInInspector] public SpriteParticleEmitter SubEmitter = null;
        [HideInInspector] public Vector3 Velocity = Vector3.zero;
        [HideInInspector] public float LifeTime = 0;
        [HideInInspector] public float Rotation2D = 0;
        [HideInInspector] public float AngularVelocity = 0;
        [HideInInspector] public float SubTimer = 0;
        [HideInInspector] public float SubInterval = 0.2f;

        #region IPooled
        public bool Reserved { get; set; }
        public bool IsRecycable
        {
            // Recyclable only when inactive and not reserved by an emitter.
            get { return !Active && !Reserved; }
        }
        public byte Priority
        {
            get { return 128; }
        }
        #endregion


        /// <summary>
        /// Clears only lifetime and sub-emitter timer; Emit sets the rest.
        /// </summary>
        public void Reset()
        {
            LifeTime = 0;
            SubTimer = 0;
        }

    }
}

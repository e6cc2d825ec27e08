/*
 * Exposes a pooled prefab as an effect spawner, building on the pool reference for IPooled
 * objects. LifeTime and OneShot read the pool's prefab and fall back to 0 and true when the prefab
 * is not an IEffect. GetEffect and IGetEffect take an object from the pool without spawning it,
 * giving null when it is not of the requested type.
 */
using UnityEngine;
using System;


using Rapid;
using Rapid.Collections;
using Rapid.Xml;

namespace Rapid.Unity
{
    [System.Serializable]
    public class PoolEffectReference<TEffect> : PoolReference<IPooled>, IEffectSpawner<TEffect> where TEffect : class, IEffect
	{        
        public PoolEffectReference() : base() 
        {
        }
        public PoolEffectReference(Pool handle) : base(handle)
        {
        }
        public float LifeTime
        {
            get { return AccessPrefab() as IEffect == null ? 0f : ((IEffect)AccessPrefab()).LifeTime; }
        }
        public bool OneShot
        {
            get { return AccessPrefab() as IEffect == null ? true : ((IEffect)AccessPrefab()).OneShot; }
        }
        public IEffect IGetEffect()
        {
            return GetObject() as IEffect;
        }
        public TEffect GetEffect()
        {
            return GetObject() as TEffect;
        }
        public void SpawnDuration(Vector3 position, float duration)
        {
            SpawnGet(position);
        }
        /// <summary>
        /// The explicit IEffectSpawner members forward to the public spawn methods inherited from
        /// the base pool reference.
        /// </summary>
        void IEffectSpawner.SpawnDelayed(Vector3 position, Quaternion rotation, float delay, float intensity)
        {
            SpawnDelayed(position, rotation, delay, intensity);
        }
        void IEffectSpawner.SpawnIntensity(Vector3 position, float intensity)
        {
            SpawnIntensity(position, intensity);
        }
        void IEffectSpawner.SpawnIntensity(Vector3 position, Quaternion rotation, float intensity)
        {
            SpawnIntensity(position, rotation, intensity);
        }
	}
}

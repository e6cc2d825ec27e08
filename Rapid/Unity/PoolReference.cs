/*
 * Gives the pool reference over plain IPooled objects, which resolves its pool on first use.
 * Before each spawn and each GetObject<T>, an uninitialized reference tries TryInitialize once.
 * The base call runs even when that attempt finds no pool, so the spawn then fails through the
 * null PoolHandle. GetObject<T> takes an object without spawning it and gives null when the object
 * is not a T.
 */
using UnityEngine;
using System;

using Rapid;
using Rapid.Xml;
using Rapid.Collections;

namespace Rapid.Unity {
	[System.Serializable]
	public class PoolReference : PoolReference<IPooled>
	{
        public PoolReference() : base() {
        }
        public override IPooled SpawnGet()
        {
            if (!IsInitialized)
                TryInitialize(null);
            return base.SpawnGet();
        }
        public override IPooled SpawnGet(Vector3 position)
        {
            if (!IsInitialized)
                TryInitialize(null);
            return base.SpawnGet(position);
        }
        public override IPooled SpawnGet(Vector3 position, Quaternion rotation)
        {
            if (!IsInitialized)
                TryInitialize(null);
            return base.SpawnGet(position, rotation);
        }
        public override IPooled SpawnGetDelayed(Vector3 position, Quaternion rotation, float delay)
        {
            if (!IsInitialized)
                TryInitialize(null);
            return base.SpawnGetDelayed(position, rotation, delay);
        }
        public T GetObject<T>() where T : class, IPooled
        {
            if (!IsInitialized)
                TryInitialize(null);
            return GetObject() as T;
        }
	}
}

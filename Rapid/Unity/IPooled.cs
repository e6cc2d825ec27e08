using UnityEngine;

namespace Rapid.Unity
{
    /// <summary>
    /// An object that a pool spawns and recycles.
    /// </summary>
    public interface IPooled : IBehaviour, ICloneable
    {
        bool Reserved { get; set; }
        bool IsRecycable { get; }
        byte Priority { get; }
        IComponentCache ComponentCache { get; }

        void Spawn();
        void Spawn(float delay);
        void DeSpawn();
        T GetComponent<T>() where T : Component;
    }
}

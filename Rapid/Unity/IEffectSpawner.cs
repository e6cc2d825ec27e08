using UnityEngine;

namespace Rapid.Unity
{
    /// <summary>
    /// A resource that spawns effects, found by its id.
    /// </summary>
    public interface IEffectSpawner : Rapid.Collections.IResource
    {
        float LifeTime { get; }

        IEffect IGetEffect();
        void Spawn(Vector3 position);
        void Spawn(Vector3 position, Quaternion rotation);
        void SpawnIntensity(Vector3 position, float intensity);
        void SpawnIntensity(Vector3 position, Quaternion rotation, float intensity);
        void SpawnDelayed(Vector3 position, Quaternion rotation, float delay);
        void SpawnDelayed(Vector3 position, Quaternion rotation, float delay, float intensity);
        void SpawnDuration(Vector3 position, float duration);
    }

    /// <summary>
    /// An effect spawner of effects of type TEffect.
    /// </summary>
    public interface IEffectSpawner<TEffect> : IEffectSpawner
    {
    }
}

using UnityEngine;

namespace Rapid.Unity
{
    /// <summary>
    /// Something that spawns instances of game objects.
    /// </summary>
    public interface ISpawner
    {
        int Instances { get; }

        GameObject GetInstance(int index);
    }

    /// <summary>
    /// A spawner of objects of type T.
    /// </summary>
    public interface ISpawner<T> : ISpawner
    {
    }
}

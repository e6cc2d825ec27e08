using UnityEngine;

namespace Rapid.Unity
{
    /// <summary>
    /// A behaviour that is told when its object is spawned.
    /// </summary>
    public interface IBehaviour : IComponent
    {
        Transform transform { get; }
        Renderer renderer { get; }

        void OnSpawn();
    }
}

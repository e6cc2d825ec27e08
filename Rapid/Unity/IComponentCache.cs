using System.Collections.Generic;
using UnityEngine;

namespace Rapid.Unity
{
    /// <summary>
    /// Cached list of an object's components with typed lookups.
    /// </summary>
    public interface IComponentCache
    {
        List<Component> Components { get; }

        T GetComponent<T>() where T : Component;
        T GetOrAddComponent<T>() where T : Component;
        T GetInterface<T>() where T : class;
        void CallSpawnOnBehaviours();
    }
}

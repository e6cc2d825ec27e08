using UnityEngine;
using Rapid.Collections;

namespace Rapid.Unity {
    /// <summary>
    /// Engine assets are identified by their object name.
    /// </summary>
    public class UnityResourceIdLookup<T> : IResourceIdLookup<T> where T : Object
    {
        public UnityResourceIdLookup()
        {
        }
        public string GetResourceId(T resource)
        {
            return resource.name;
        }
    }
}

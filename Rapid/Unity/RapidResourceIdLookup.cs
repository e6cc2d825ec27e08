/*
 * Gives each IResource's own Id as its key, for the resource collections built by the resource
 * collector.
 */
using UnityEngine;
using Rapid.Collections;

namespace Rapid.Unity {
    public class RapidResourceIdLookup<T> : IResourceIdLookup<T> where T : IResource
    {
        public RapidResourceIdLookup()
        {
        }
        public string GetResourceId(T resource)
        {
            return resource.Id;
        }
    }
}

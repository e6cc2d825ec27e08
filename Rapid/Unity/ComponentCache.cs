/*
 * Takes a snapshot of a GameObject's components in Awake and answers typed lookups by scanning
 * that list instead of querying the engine. Components added elsewhere stay unseen until ReCache
 * runs, except those added through GetOrAddComponent, which appends them. Lookups return the first
 * match in list order.
 */
using System.Collections.Generic;
using UnityEngine;

namespace Rapid.Unity
{
	[AddComponentMenu("Rapid/Generic/Component Cache")]
	public class ComponentCache : MonoBehaviour, IComponentCache
	{
		[SerializeIgnore][HideInInspector] public List<Component> Components { get; protected set; }

		protected virtual void Awake()
		{
			Component[] components = gameObject.GetComponents();

			Components = new List<Component>(components);
		}

		public void ReCache()
		{
			Component[] components = gameObject.GetComponents();

			// Reuses the existing list so references held by callers stay current.
			if(Components == null)
				Components = new List<Component>(components);
			else
			{
				Components.Clear();
				Components.AddRange(components);
			}
		}

		public T GetOrAddComponent<T>() where T : Component
		{
			if(Components == null) ReCache();

			for(int i = 0; i < Components.Count; ++i)
			{
				T c = Components[i] as T;
				if(c != null) return c;
			}

			T added = gameObject.AddComponent<T>();
			// Appended so later lookups find it without a ReCache.
			Components.Add(added);
			return added;
		}

		/// <summary>
		/// Hides the inherited Component.GetComponent&lt;T&gt; when called through this type,
		/// answering from the cache.
		/// </summary>
		public T GetComponent<T>() where T : Component
		{
			if(Components == null) ReCache();

			for(int i = 0; i < Components.Count; ++i)
			{
				T c = Components[i] as T;
				if(c != null) return c;
			}
			return null;
		}

		/// <summary>
		/// Unlike the other lookups, T may be an interface, since any class type is allowed.
		/// </summary>
		public T GetInterface<T>() where T : class
		{
			if(Components == null) ReCache();

			for(int i = 0; i < Components.Count; ++i)
			{
				T c = Components[i] as T;
				if(c != null) return c;
			}

			return null;
		}

		/// <summary>
		/// Only components present at the last cache that implement IBehaviour receive OnSpawn.
		/// </summary>
		public void CallSpawnOnBehaviours()
		{
			var components = Components;

			for(int i = 0; i < components.Count; ++i)
			{
				var spawnable = components[i] as IBehaviour;
				if(spawnable == null) continue;
				spawnable.OnSpawn();
			}
		}
	}
}

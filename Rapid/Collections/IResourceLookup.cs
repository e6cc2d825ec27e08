namespace Rapid.Collections {
	/// <summary>
	/// A lookup for resources.
	/// </summary>
	/// <typeparam name="T">Any resource type.</typeparam>
	public interface IStringLookup<T> {
		// Finds a resource of type T from the lookup with the given key.
		T Find(string id);
	}

	/// <summary>
	/// A lookup for resource ids.
	/// </summary>
	/// <typeparam name="TResource">Any resource type.</typeparam>
	public interface IResourceIdLookup<TResource> {
		// Gets the id of the given resource.
		string GetResourceId(TResource resource);
	}
}

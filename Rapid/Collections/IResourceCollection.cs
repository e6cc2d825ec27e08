using System;
using System.Collections;

namespace Rapid.Collections {
	/// <summary>
	/// Interface for a collection containing one type of resource.
	/// </summary>
	public interface IResourceCollection : IEnumerable {
		// Gets the type of resource held by the collection.
		Type ResourceType { get; }

		// Finds a resource with the given id.
		object TryFindResource(string id);

		// Gets the id of a contained resource.
		string GetId(object resource);
	}
}

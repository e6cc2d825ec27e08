using System.Collections;
using System.Collections.Generic;
using System.Reflection;

namespace Rapid.Collections {
	/// <summary>
	/// Interface for a storage collection.
	/// </summary>
	/// <typeparam name="TResource">Type of resource stored in the collection.</typeparam>
	[DefaultMember("Item")]
	public interface IResourceCollection<TResource> : IEnumerable<TResource>, ICollection<TResource>, IResourceCollection where TResource : class {
		// A default resource in the collection used as a placeholder.
		TResource DefaultPlaceholder { get; set; }

		// Finds a resource with the given id.
		TResource Find(string id);
		// Find a resource with the given id or gets the default placeholder.
		TResource TryFind(string id);

		// Gets the id of a contained resource.
		string GetId(TResource resource);
	}
}

namespace Rapid.Collections {
	/// <summary>
	/// A resource with an id.
	/// </summary>
	public interface IResource {
		/// <summary>
		/// Id can only be read.
		/// </summary>
		string Id { get; }
	}
}

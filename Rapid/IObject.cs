namespace Rapid {
	/// <summary>
	/// An object with a name.
	/// </summary>
	public interface IObject {
		/// <summary>
		/// Name can be both read and changed.
		/// </summary>
		string Name { get; set; }
	}
}

namespace Rapid.Xml {
	/// <summary>
	/// The layout for an Xml node.
	/// </summary>
	[System.Flags]
	public enum XmlLayoutOptions : byte {
		/// <summary>
		/// A complete lack of layout options.
		/// </summary>
		None = 0,

		/// <summary>
		/// Auto combines CascadeAttributes and SortAttributes.
		/// </summary>
		Auto = CascadeAttributes | SortAttributes,

		/// <summary>
		/// Make the attribute be written into new lines.
		/// </summary>
		CascadeAttributes = 1 << 0,
		/// <summary>
		/// Sort the attributes inside the parent alphabetically.
		/// </summary>
		SortAttributes = 1 << 1,
		/// <summary>
		/// Put empty lines in between all the children inside the parent.
		/// </summary>
		SeparateChildren = 1 << 2,
		/// <summary>
		/// Sort the children inside the parent alphabetically.
		/// </summary>
		SortChildren = 1 << 3
	}
}

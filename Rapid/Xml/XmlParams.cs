namespace Rapid.Xml {
	/// <summary>
	/// Delegate type to handle an assembled xml node.
	/// </summary>
	/// <param name="node">The assembled node.</param>
	/// <returns>'true' if the node was handled, 'false' if the node should be thrown.</returns>
	public delegate bool XmlParsedNode(XmlNode node);
}

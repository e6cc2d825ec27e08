using System;

namespace Rapid.Xml {
	/// <summary>
	/// Defines the content of this node.
	/// </summary>
	[AttributeUsage(AttributeTargets.Field | AttributeTargets.Property | AttributeTargets.Struct | AttributeTargets.Class, AllowMultiple = true)]
	public class XmlLayout : Attribute {
		/// <summary>What is the node able to contain?</summary>
		public XmlLayoutOptions Layout;
	}
}

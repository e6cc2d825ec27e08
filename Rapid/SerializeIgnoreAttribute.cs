using System;

namespace Rapid {
	/// <summary>
	/// Marks a member that is never serialized.
	/// </summary>
	[AttributeUsage(AttributeTargets.Field | AttributeTargets.Property)]
	public class SerializeIgnoreAttribute : Attribute {
	}
}

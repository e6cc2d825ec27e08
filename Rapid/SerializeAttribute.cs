using System;

namespace Rapid {
	/// <summary>
	/// Marks a member to be serialized, with flags and a default value.
	/// </summary>
	[AttributeUsage(AttributeTargets.Field | AttributeTargets.Property)]
	public class SerializeAttribute : Attribute {
		/// <summary>How the member is serialized.</summary>
		public SerializeFlags Flags;
		/// <summary>The member's default value.</summary>
		public object Default;

		public SerializeAttribute() : this(SerializeFlags.DefaultFlags, null) { }
		public SerializeAttribute(SerializeFlags flags) : this(flags, null) { }
		public SerializeAttribute(SerializeFlags flags, object defaultValue) {
			Flags = flags;
			Default = defaultValue;
		}
	}
}

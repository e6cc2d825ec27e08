using System;

namespace Rapid {
	/// <summary>
	/// Controls how a member is serialized.
	/// </summary>
	[Flags]
	public enum SerializeFlags {
		// No flags are given.
		None = 0,
		// Serialization of this member is not required.
		Optional = 1 << 0,
		// The member is not part of a state save.
		NotSlated = 1 << 1,
		// Default behavior of this member.
		DefaultFlags = 0
	}
}

namespace Rapid.Reflection {
	/// <summary>
	/// Controls the reflection of a member.
	/// </summary>
	[System.Flags]
	public enum ReflectionRequire : int {
		/// <summary>
		/// The member cannot be read nor changed.
		/// </summary>
		None = 0,
		/// <summary>
		/// The member can be read, but not changed.
		/// </summary>
		Read = 1 << 0,
		/// <summary>
		/// The member can be changed, but not read.
		/// </summary>
		Write = 1 << 1,
		/// <summary>
		/// Default grants both Read and Write.
		/// </summary>
		Default = Read | Write
	}
}

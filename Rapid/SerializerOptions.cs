namespace Rapid {
	/// <summary>
	/// Sets a serializer to behave in a type of way.
	/// </summary>
	[System.Flags]
	public enum SerializerOptions {
		// No options are given.
		None = 0,
		// Errors that may occur during serialiazation are thrown.
		ThrowErrors = 1 << 0,
		// Errors that may occur during serialization are collected.
		CollectErrors = 1 << 1,
		// Auto-serialize all public members.
		SerializeAllPublic = 1 << 2,
		// When a serialize request includes attributes, also include default attributes.
		IncludeDefaultAttributes = 1 << 3,
		// Read the members' serialize attributes.
		ReadAttributes = 1 << 4,
		// Auto-serialize all private members.
		SerializeAllPrivateMembers = 1 << 5,
		// Serialize properties that hold their default values.
		SerializeDefaultsProperties = 1 << 6,

		// Standard options.
		DefaultOptions = CollectErrors | SerializeAllPublic | IncludeDefaultAttributes,
		// Options for creating state saves.
		SaveStateOptions = ThrowErrors,
		// All options.
		AllOptions = ThrowErrors | CollectErrors | SerializeAllPublic | IncludeDefaultAttributes
	}
}

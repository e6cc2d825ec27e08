namespace Rapid {
	/// <summary>
	/// Determines how a value is eased when linearly interpolating from one value to another, by acting as an equation parameter.
	/// </summary>
	public enum EaseType : byte {
		/// <summary>Starts out slow and speeds up.</summary>
		QuadIn,

		/// <summary>Starts out fast and slows down.</summary>
		QuadOut,

		/// <summary>Starts out and ends slowly, speeding up to the middle.</summary>
		QuadInOut,

		/// <summary>Starts out slow and speeds up.</summary>
		CubicIn,

		/// <summary>Starts out fast and slows down.</summary>
		CubicOut,

		/// <summary>Starts out and ends slowly, speeding up to the middle.</summary>
		CubicInOut,

		/// <summary>Starts out slow and speeds up.</summary>
		QuartIn,

		/// <summary>Starts out fast and slows down.</summary>
		QuartOut,

		/// <summary>Starts out and ends slowly, speeding up to the middle.</summary>
		QuartInOut,

		/// <summary>Starts out slow and speeds up.</summary>
		QuintIn,

		/// <summary>Starts out fast and slows down.</summary>
		QuintOut,

		/// <summary>Starts out and ends slowly, speeding up to the middle.</summary>
		QuintInOut,

		/// <summary>Starts out slow and speeds up.</summary>
		SineIn,

		/// <summary>Starts out fast and slows down.</summary>
		SineOut,

		/// <summary>Starts out and ends slowly, speeding up to the middle.</summary>
		SineInOut,

		/// <summary>Starts out slow and speeds up.</summary>
		ExpoIn,

		/// <summary>Starts out fast and slows down.</summary>
		ExpoOut,

		/// <summary>Starts out and ends slowly, speeding up to the middle.</summary>
		ExpoInOut,

		/// <summary>Starts out slow and speeds up.</summary>
		CircIn,

		/// <summary>Starts out fast and slows down.</summary>
		CircOut,

		/// <summary>Starts out and ends slowly, speeding up to the middle.</summary>
		CircInOut,

		/// <summary>Constant speed.</summary>
		Linear,

		/// <summary>Overshoots the target, oscillates towards it with spring-like properties.</summary>
		Spring,

		/// <summary>Starts out fast then decelerates like a ball bouncing.</summary>
		Bounce,

		/// <summary>No visible easing.</summary>
		BackIn,

		/// <summary>No visible easing.</summary>
		BackOut,

		/// <summary>No visible easing.</summary>
		BackInOut,

		/// <summary>Acts like a rubber band that has been pulled and then released.</summary>
		Elastic,

		/// <summary>No visible easing.</summary>
		Punch,
	}
}

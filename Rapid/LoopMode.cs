namespace Rapid {
	/// <summary>
	/// Determines how a sequence continues once it reaches its end.
	/// </summary>
	public enum LoopMode : byte {
		/// <summary>
		/// A sequence that ends and does not continue.
		/// </summary>
		None = 0,
		Loop = 1,
		Reverse = 2,
		PingPong = 3,
		PingPongPong = 4,
		Normal = None,
		Once = None,
		Cycle = Loop,
		CycleReverse = Reverse,
	}
}

namespace Rapid {
	/// <summary>
	/// An anchor point on a two-dimensional rectangle.
	/// </summary>
	public enum RectangleAnchor2 : byte {
		/// <summary>
		/// Zero means no anchor.
		/// </summary>
		None = 0,
		Center = 1,
		TopLeft = 2,
		Top = 3,
		TopRight = 4,
		Left = 5,
		Right = 6,
		BottomLeft = 7,
		Bottom = 8,
		BottomRight = 9,
	}
}

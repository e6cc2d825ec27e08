namespace Rapid.Collections {
	/// <summary>
	/// Converts two-dimensional grid positions into element indices.
	/// </summary>
	public interface IGridIndexer2 {
		/// <summary>
		/// Maps a grid position to a flat element index.
		/// </summary>
		int ToIndex(int x, int y);
		int ToIndex(Point2 p);
	}
}

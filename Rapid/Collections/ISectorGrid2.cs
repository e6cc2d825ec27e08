namespace Rapid.Collections {
	/// <summary>
	/// A grid that is part of a larger world, split into sectors.
	/// </summary>
	public interface ISectorGrid2 : IGrid2 {
		/// <summary>
		/// ToSector and ToWorld convert between world and sector-local positions.
		/// </summary>
		Point2 ToSector(Point2 position);
		Point2 ToWorld(Point2 local);
	}
}

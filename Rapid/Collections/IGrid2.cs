/*
 * Exposes a grid's dimensions alongside the position-to-index conversion it inherits.
 */
namespace Rapid.Collections {
	public interface IGrid2 : IGridIndexer2 {
		int Width { get; }
		int Height { get; }
		int Capacity { get; }
		Point2 Size { get; }
	}
}

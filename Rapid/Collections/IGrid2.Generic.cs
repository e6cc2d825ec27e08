using System.Collections;
using System.Collections.Generic;

namespace Rapid.Collections {
	/// <summary>
	/// A typed grid whose elements sit in a flat array addressed through ToIndex.
	/// </summary>
	public interface IGrid2<T> : IEnumerable<T>, IGrid2 {
		#region Elements
		/// <summary>
		/// The flat backing storage that index-based access and Set(int, T) operate on.
		/// </summary>
		T[] Elements { get; }

		/// <summary>Sets the value of all positions out of bounds of the grid. This value is copied into new elements of the grid when the grid is resized and 
		/// the new area of the grid is outside the range of the old grid.</summary>
		T BorderValue { set; }
		/// <summary>
		/// Used by Get when the position is not valid.
		/// </summary>
		T DefaultValue { get; set; }
		#endregion Elements
		#region Indexers
		/// <summary>
		/// Read-only by index; writing by index goes through Set(int, T).
		/// </summary>
		T this[int index] { get; }
		/// <summary>
		/// Unlike Set, this indexer is not documented to ignore positions outside the grid.
		/// </summary>
		T this[Point2 p] { get; set; }
		#endregion Indexers
		#region Methods
		/// <summary>
		/// Tries to get a element in the grid from a position. If the position is not valid, a default value is
		/// returned instead.
		/// </summary>
		T Get(Point2 p);
		/// <summary>
		/// Fills the grid with the given value.
		/// </summary>
		void Fill(T element);
		/// <summary>
		/// Sets a value on the grid. If the position is out of bounds, the element is not set.
		/// </summary>
		/// <param name="p">The position on the grid.</param>
		/// <param name="element">The value to set on the grid.</param>
		void Set(Point2 p, T element);
		/// <summary>
		/// Sets a value on the grid. If the position is out of bounds, the element is not set.
		/// </summary>
		/// <param name="x">The x - coordinate of the position.</param>
		/// <param name="y">The y - coordinate of the position.</param>
		/// <param name="element">The value to set on the grid.</param>
		void Set(int x, int y, T element);
		/// <summary>
		/// Sets a value on the grid at the given index into the element memory array.
		/// </summary>
		/// <param name="index">An index within the range of the grid.</param>
		/// <param name="element">The value to set.</param>
		void Set(int index, T element);
		#endregion Methods
	}
}

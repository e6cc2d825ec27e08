namespace Rapid.Collections {
	/// <summary>
	/// A heap responsible for maintaining the priority of elements pushed.
	/// </summary>
	public interface IHeap<T> {
		/// <summary>
		/// Returns the number of elements in the heap.
		/// </summary>
		int Count { get; }
		/// <summary>
		/// Removes all of the elements of the heap.
		/// </summary>
		void Clear();
		/// <summary>
		/// Adds a new unique object to the heap. Duplicate values are ignored.
		/// </summary>
		/// <param name="item">A value to add.</param>
		void Push(T item);
		/// <summary>
		/// Retrieves and removes the prioritized object currently on the heap.
		/// If the stack is empty an exception is thrown.
		/// </summary>
		/// <returns>The next value on the heap.</returns>
		T Pop();
	}
}

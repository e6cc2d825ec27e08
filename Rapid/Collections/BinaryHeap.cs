/*
 * A min-heap stored level by level in a flat array, with the element that CompareTo ranks lowest
 * at index 0. Push appends and sifts up, Pop moves the last element to the root and sifts down,
 * and both change the shared count. PopAllCopy drains the heap in priority order and then puts
 * back the saved array and count, which ToString uses to print sorted contents without consuming
 * them.
 */
using System;
using System.Collections.Generic;
using System.Text;


namespace Rapid.Collections
{
    // Multi-purpose heap, pop all values for priority.
    // Supports any object by keeping sorted collections as binary tree in flat array.
    public sealed class BinaryHeap<T> : IHeap<T> where T : IComparable<T>
    {
        /// <summary>
        /// Slots at or past _count hold default(T); Add doubles the array when it is full.
        /// </summary>
        private T[] _content = null;
        private int _count = 0;

        public int Count { get { return _count; } }
        public int EndIndex { get { return _count - 1; } }

        public BinaryHeap( int capacity ) {
            _content = new T[capacity];
            _count = 0;
        }

        /// <summary>
        /// Integer shift halves after subtracting one, so nodes 5 and 6 both have parent 2.
        /// </summary>
        private static int GetParentIndex( int index ) {
            return (index - 1) >> 1 ;
        }
        /// <summary>
        /// The right child of i is 2i + 2 and the left child is the index just before it, so node 2
        /// has children 5 and 6.
        /// </summary>
        private static int GetChildIndex2( int index ) {
            return ( index << 1 ) + 2;
        }

        // Clear all items in collection without re-allocation.
        public void Clear() {
            T t = default(T);
            for ( int i = 0; i < this.Count; ++i ) {
                this._content[i] = t;
            }
            this._count = 0;
        }

        // Just add item in collection.
        public void Add( T element ) {
            if ( this._count == this._content.Length ) {
                this._content = this._content.GetExpandedCopy( this._count );
            }
            this._content[this._count] = element;
            ++this._count;
        }


        /// <summary>
        /// Add alone appends without sifting, so heap order holds only for elements entered through
        /// Push; a lone element needs no sift.
        /// </summary>
        public void Push( T element ) {
            Add( element );
            if ( this._count > 1 ) {
                SiftUp( EndIndex );
            }
        }

        // Remove root to keep priority and return it.
        public T Pop() {
            // Needs Count > 0. The root is read before PopLast clears the last slot, and when only
            // one element was left nothing is moved back to the root.
            T root = this._content[0];
            T end = PopLast();
            if ( this._count > 0 ) {
                this._content[0] = end;
                SiftDown( 0 );
            }
            return root;
        }

        // Get priority sorted result without loosing collection data.
        public IEnumerable<T> PopAllCopy() {
            // Pop overwrites vacated slots with default(T), so the whole backing array is copied
            // first, including the empty slots past the count.
            var copy = new List<T>(this._content);
            int count = this._count;
            // The restore sits in finally, so a caller that stops enumerating early also gets
            // the heap back.
            try {
                while(this.Count > 0) {
                    yield return Pop();
                }
            } finally {
                this._content = copy.ToArray();
                this._count = count;
            }
        }


        public override string ToString() {
            var sb = new StringBuilder("BinaryHeap = [" + this._count + "]{\n");
            foreach ( T element in PopAllCopy() ) {
                sb.AppendLine(element.ToString());
            }
            sb.Append("}");
            return sb.ToString();
        }

        /// <summary>
        /// Swaps the element upward while it compares lower than its parent, stopping at the first
        /// parent that is not larger.
        /// </summary>
        private void SiftUp( int nodeIndex ) {
            T element = this._content[ nodeIndex ];
            int parentIndex = 0;
            T parent = default(T);
            while ( nodeIndex > 0 ) {
                parentIndex = GetParentIndex( nodeIndex );
                parent = this._content[ parentIndex ];
                if ( element.CompareTo(parent) < 0 ) {
                    this._content[ parentIndex ] = element;
                    this._content[ nodeIndex ] = parent;
                    nodeIndex = parentIndex;
                } else {
                    break;
                }
            }
        }

        /// <summary>
        /// Swaps the element with its lowest child while that child compares lower than it; stops
        /// when no child within the count is lower.
        /// </summary>
        private void SiftDown( int n ) {
            int len = this._count;
            T element = this._content[n];
            int swapIndex = 0;
            int child1Index = 0, child2Index = 0;
            T child1 = default(T), child2 = default(T);
            while ( true ) {
                child2Index = GetChildIndex2( n );
                child1Index = child2Index - 1;
                swapIndex = -1;
                child1 = default(T);
                child2 = default(T);
                if ( child1Index < len ) {
                    child1 = this._content[child1Index];
                    if ( child1.CompareTo(element) < 0 ) {
                        swapIndex = child1Index;
                    }
                }
                // ..and check the right (index 2) child.
                if ( child2Index < len ) {
                    child2 = this._content[child2Index];
                    // The right child has to beat the lower of the element and the left child, so
                    // the smaller child wins.
                    T smaller = ( swapIndex >= 0 ) ? child1 : element;
                    if ( child2.CompareTo(smaller) < 0 ) {
                        swapIndex = child2Index;
                    }
                } 
                if ( swapIndex >= 0 ) {
                    // Swap the element with the child we found.
                    this._content[n] = this._content[swapIndex];
                    this._content[swapIndex] = element;
                    // Update 'n' for continuation of loop next time.
                    n = swapIndex;
                    continue;
                }
                break;
            }
        }

        /// <summary>
        /// Clears the vacated slot so the array keeps no reference past the count.
        /// </summary>
        private T PopLast() {
            int index = EndIndex;
            T item = this._content[index];
            this._content[index] = default(T);
            this._count--;
            return item;
        }
    }
}

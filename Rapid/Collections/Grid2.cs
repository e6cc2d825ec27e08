/*
 * Two-dimensional grids over a flat row-major array: the non-generic Grid2 keeps width, height and
 * capacity and maps (x, y) to y times width plus x, and Grid2<T> adds the element storage and
 * access. CreateGrid returns the shift-indexed GridSquared2<T> when the size reports IsPowerOfTwo
 * and this multiply-indexed grid otherwise. Indexers and setters here do no bounds checks of their
 * own.
 */
using System.Collections;
using System.Collections.Generic;


namespace Rapid.Collections
{
    public class Grid2 : IGrid2, IGridIndexer2
    {
        protected int _width = -1;
        protected int _widthNonInclusive = -1;
        protected int _height = -1;
        protected int _heightNonInclusive = -1;
        protected int _capacity = 0;


        public Grid2() {
            this._width = 0;
            this._height = 0;
            this._capacity = 0;
        }


        public int Width { get { return this._width; } }
        public int Height { get { return this._height; } }
        public Point2 Size { get { return new Point2( this._width, this._height); } }
        public int Capacity { get { return this._capacity; } }



        public static IGrid2<T> CreateGrid<T>( Point2 size, T[] data ) {
            if ( size.IsPowerOfTwo ) {
                return new GridSquared2<T>( size, data );
            } else {
                return new Grid2<T>( size, data );
            }
        }



        /// <summary>
        /// Keeps the derived values in step with the size; capacity is width times height, so a 5
        /// by 3 grid holds 15 cells.
        /// </summary>
        protected void SetSizeValues( int width, int height ) {
            this._width = width;
            this._height = height;
            this._widthNonInclusive = this._width - 1;
            this._heightNonInclusive = this._height - 1;
            this._capacity = this._width * this._height;
        }

        protected virtual void OnSizeChange() {
            SetSizeValues( this._width, this._height );
        }

        /// <summary>
        /// Row-major: in a width-8 grid, (3, 2) maps to 19, and an x past the width lands in the
        /// next row instead of failing.
        /// </summary>
        public int ToIndex(int x, int y) {
            return y * this._width + x;
        }

        public int ToIndex(Point2 p) {
            return p.y * this._width + p.x;
        }
    }



    public class Grid2<T> : Grid2, IGrid2<T>, IEnumerable<T>, IEnumerable
    {
        private T _borderValue;
        protected T[] _array = null;

        /// <summary>
        /// Calls base.OnSizeChange rather than the override, so the supplied array is stored as
        /// given, neither reallocated nor filled, and the grid shares it with the caller.
        /// </summary>
        public Grid2( Point2 size, T[] data ) {
            this.BorderValue = default(T);
            this.DefaultValue = default(T);
            this._width = size.x;
            this._height = size.y;
            base.OnSizeChange();
            this._array = data;
        }



        public T BorderValue { set { this._borderValue = value; } }
        public T DefaultValue { get; set; }

        /// <summary>
        /// Returns the backing array itself, which can be longer than Capacity.
        /// </summary>
        public T[] Elements { get { return this._array; } }
        /// <summary>
        /// Read-only index access.
        /// </summary>
        public T this[int index] { get { return this._array[index]; } }
        public T this[Point2 p] {
            get { return this._array[ToIndex(p)]; }
            set { this._array[ToIndex(p)] = value; }
        }



        /// <summary>
        /// Reallocates only when the array is missing or too small, keeping a larger one, then
        /// overwrites every cell up to capacity with DefaultValue.
        /// </summary>
        protected override void OnSizeChange() {
            base.OnSizeChange();
            if ( this._array == null || this._array.Length < this._capacity ) {
                this._array = new T[this._capacity];
            }
            Fill( this.DefaultValue );
        }

        public void Fill( T element ) {
            for ( int i = 0; i < this._capacity; ++i ) {
                Set( i, element );
            }
        }

        public T Get( Point2 p ) {
            return this._array[ToIndex(p)];
        }

        public void Set( int index, T element ) {
            this._array[index] = element;
        }

        public void Set( Point2 p, T element ) {
            this._array[ToIndex(p)] = element;
        }
        public void Set( Point2 p, ref T element ) {
            this._array[ToIndex(p)] = element;
        }

        public void Set( int x, int y, T element ) {
            this._array[ToIndex(x, y)] = element;
        }








        //// Enumerator

        public struct Enumerator : IEnumerator<T>
        {
            private IGrid2<T> _list;
            private int _index;

            /// <summary>
            /// The index starts at -1 so the first MoveNext lands on cell 0; enumeration then walks
            /// each cell through the int indexer up to Capacity.
            /// </summary>
            public Enumerator( IGrid2<T> list ) {
                this._list = list;
                this._index = -1;
            }


            object IEnumerator.Current {
                get { return this._list[this._index]; }
            }
            public T Current {
                get { return this._list[this._index]; }
            }


            public void Reset() {
                this._index = -1;
            }

            public bool MoveNext() {
                return ++this._index < this._list.Capacity;
            }

            public void Dispose() {
                this._list = null;
            }
        }

        IEnumerator<T> IEnumerable<T>.GetEnumerator() {
            return new Enumerator(this);
        }

        IEnumerator IEnumerable.GetEnumerator() {
            return new Enumerator(this);
        }
    }
}

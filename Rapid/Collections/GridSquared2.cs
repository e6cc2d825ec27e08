/*
 * Grids whose width and height are both powers of two, so a cell index is (y << log2(width)) + x
 * instead of a multiplication. The non-generic class validates sizes and keeps width, height,
 * capacity, shift and mask, and GridSquared2<T> holds the row-major element array. SetSize calls
 * the virtual OnSizeChange, so the generic override reallocates and fills the array, while the
 * constructor taking existing data bypasses that step.
 */
using System;
using System.Collections;
using System.Collections.Generic;





namespace Rapid.Collections
{
    public class GridSquared2 : IGrid2, IGridIndexer2
    {
        protected int _width;
        protected int _widthNonInclusive;
        protected int _height;
        protected int _heightNonInclusive;
        protected int _capacity;
        /// <summary>
        /// Shift is log2(width) and _mod is width - 1, the mask for the x part of an index.
        /// </summary>
        protected int _shift = 0;
        protected int _mod = 0;


        public GridSquared2() {
            this._width = 0;
            this._height = 0;
            this._widthNonInclusive = 0;
            this._heightNonInclusive = 0;
        }
        /// <summary>
        /// SetSize runs inside this constructor, and its virtual OnSizeChange reaches a derived
        /// override before the derived constructor body has run.
        /// </summary>
        public GridSquared2(int width, int height) {
            this._width = 0;
            this._height = 0;
            this._widthNonInclusive = 0;
            this._heightNonInclusive = 0;
            SetSize( width, height );
        }
        public GridSquared2(Point2 size) {
            this._width = 0;
            this._height = 0;
            this._widthNonInclusive = 0;
            this._heightNonInclusive = 0;
            SetSize( size );
        }


        public int Shift { get { return this._shift; } }
        public int Width { get { return this._width; } }
        public int Height { get { return this._height; } }
        public Point2 Size { get { return new Point2( this._width, this._height ); } }
        public int Capacity { get { return this._capacity; } }


        protected void SetSizeValues( int width, int height ) {
            this._width = width;
            this._height = height;
            this._widthNonInclusive = this._width - 1;
            this._heightNonInclusive = this._height - 1;
            this._capacity = this._width * this._height;
            _shift = Mathr.Log2(this._width);
            _mod = this._width - 1;
        }

        protected virtual void OnSizeChange() {
            SetSizeValues( this._width, this._height );
        }


        /// <summary>
        /// Rejects zero or negative sizes first, then non-powers of two; the exception carries
        /// width when width fails, otherwise height. The new size is stored before OnSizeChange
        /// recomputes the derived values.
        /// </summary>
        public virtual void SetSize( int width, int height ) {
            if ( width <=0 || height <= 0 ) {
                throw new Exception("Width and height must be greater than 0");
            }
            if ( !Mathr.IsPowerOfTwo(width) || !Mathr.IsPowerOfTwo(height) ) {
                throw new NonPowerOfTwoException( ( !Mathr.IsPowerOfTwo(width) ) ? width : height );
            }
            this._width = width;
            this._height = height;
            OnSizeChange();
        }

        public void SetSize( Point2 size ) {
            SetSize( size.x, size.y );
        }

        /// <summary>
        /// With width 16 the shift is 4, so (3, 2) maps to 2 * 16 + 3 = 35; x is not masked, so an
        /// x of 16 or more spills into the next row.
        /// </summary>
        public int ToIndex(int x, int y) {
            return ( y << Shift ) + x;
        }

        public int ToIndex(Point2 p) {
            return ( p.y << Shift ) + p.x;
        }
    }

     


    public class GridSquared2<T> : GridSquared2, IGrid2<T>, IEnumerable<T>, IEnumerable
    {
        private T _borderValue;
        protected T[] _array = null;



        /// <summary>
        /// Leaves the size at 0 and the array null until SetSize is called.
        /// </summary>
        public GridSquared2() {
            this.BorderValue = default(T);
            this.DefaultValue = default(T);
        }
        /// <summary>
        /// The base constructor has already allocated and filled the array through the override,
        /// with DefaultValue still default(T), before these assignments run.
        /// </summary>
        public GridSquared2(int width, int height) : base( width, height ) {
            this.BorderValue = default(T);
            this.DefaultValue = default(T);
        }
        public GridSquared2(Point2 size) : base(size) {
            this.BorderValue = default(T);
            this.DefaultValue = default(T);
        }
        /// <summary>
        /// Only IsPowerOfTwo is checked; base.OnSizeChange computes the size values without the
        /// override, so the given array is kept as is rather than refilled, and stays shared with
        /// the caller.
        /// </summary>
        public GridSquared2( Point2 size, T[] data ) {
            this.BorderValue = default(T);
            this.DefaultValue = default(T);
            if ( !size.IsPowerOfTwo ) {
                throw new NonPowerOfTwoException();
            }
            this._width = size.x;
            this._height = size.y;
            base.OnSizeChange();
            this._array = data;
        }


        public T BorderValue { set { this._borderValue = value; } }
        public T DefaultValue { get; set; }

        public T[] Elements { get { return this._array; } }
        /// <summary>
        /// Read-only index access.
        /// </summary>
        public T this[int index] { get { return this._array[index]; } }
        /// <summary>
        /// Inlines the shift index instead of calling ToIndex, with no bounds check.
        /// </summary>
        public T this[Point2 p] {
            get {
                return this._array[(p.y << Shift) + p.x];
            }
            set {
                this._array[(p.y << Shift) + p.x] = value;
            }
        }


        public void Fill( T element ) {
            for ( int i = 0; i < this._capacity; ++i ) {
                this._array[i] = element;
            }
        }

        /// <summary>
        /// Grows the array only when it is missing or too small, then writes DefaultValue to every
        /// cell up to capacity, discarding previous contents.
        /// </summary>
        protected override void OnSizeChange() {
            base.OnSizeChange();
            if ( this._array == null || this._array.Length < this._capacity ) {
                this._array = new T[this._capacity];
            }
            Fill( this.DefaultValue );
        }

        public void Set( int index, T element ) {
            this._array[index] = element;
        }

        public T Get( Point2 p ) {
            return this._array[(p.y << Shift) + p.x];
        }

        public void Set( Point2 p, T element ) {
            this._array[(p.y << Shift) + p.x] = element;
        }
        public void Set( Point2 p, ref T element ) {
            this._array[(p.y << Shift) + p.x] = element;
        }

        public void Set( int x, int y, T element ) {
            this._array[(y << Shift) + x] = element;
        }









        //// Enumerator

        public Enumerator GetEnumerator() {
            // This public overload returns the struct, so foreach over a GridSquared2<T> variable
            // uses it without boxing; the interface overloads box it.
            return new Enumerator(this);
        }

        public struct Enumerator : IEnumerator<T>
        {
            private GridSquared2<T> _list;
            private int _index;

            public Enumerator(GridSquared2<T> list) {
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

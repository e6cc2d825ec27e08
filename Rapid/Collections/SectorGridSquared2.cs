/*
 * A power-of-two grid split into square sectors of SubSize cells, mapping cell coordinates to
 * sector coordinates by shifting right by log2(SubSize) and back by shifting left.
 */
using System;


namespace Rapid.Collections
{
    public class SectorGridSquared2<T> : GridSquared2<T>, ISectorGridSquared2
    {
        private int _subSize = 32;
        private int _subShift = 4;
        private int _subMod = 31;
        private float _subSizeInverse = 1.0f / 4.0f;

        /// <summary>
        /// SubSize is validated first, then OnSizeChange goes through the override to allocate the
        /// array and fill it with DefaultValue.
        /// </summary>
        public SectorGridSquared2( Point2 size, int subSize ) {
            this.SubSize = subSize;
            if ( !size.IsPowerOfTwo ) {
                throw new NonPowerOfTwoException();
            }
            this._width = size.x;
            this._height = size.y;
            this.OnSizeChange();
        }

        public int SubSize {
            set {
                if ( value < 2 ) {
                    throw new Exception("SubSize can't be less than 2.");
                }
                if ( !Mathr.IsPowerOfTwo(value) ) {
                    throw new NonPowerOfTwoException(value);
                }
                this._subSize = value;
                // For SubSize 32 the shift is 5, so cell (70, 10) falls in sector (2, 0), whose
                // first cell is (64, 0).
                this._subShift = Mathr.RoundInt(Mathr.Log(this._subSize, 2f));
                this._subMod = this._subSize - 1;
                this._subSizeInverse = 1.0f / this._subSize;
            }
        }






        /// <summary>
        /// ISectorGridSquared2
        /// </summary>
        public Point2 ToSector(int x, int y) {
            return new Point2( x >> this._subShift, y >> this._subShift );
        }

        /// <summary>
        /// ISectorGridSquared2
        /// </summary>
        public Point2 ToSector( Point2 position ) {
            return position >> this._subShift;
        }

        /// <summary>
        /// ISectorGridSquared2
        /// </summary>
        public Point2 ToWorld( Point2 local ) {
            return local << this._subShift;
        }
    }
}

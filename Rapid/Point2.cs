/*
 * Holds an integer point or size and gives it value semantics. The float constructor rounds to the
 * nearest integers, and the shift operators act on each coordinate separately. Equality compares
 * both coordinates, and the hash mixes them, so points work as dictionary keys.
 */
using System;

namespace Rapid
{
    /// <summary>
    /// Integer 2-D point or size.
    /// </summary>
    [Serializable]
    public struct Point2 : IEquatable<Point2>
    {
        public static readonly Point2 Zero = new Point2(0, 0);

        public int x;
        public int y;

        public Point2( int x, int y ) {
            this.x = x;
            this.y = y;
        }

        /// <summary>
        /// Rounds each coordinate to the nearest integer.
        /// </summary>
        public Point2( float x, float y ) {
            // Halves round away from zero, so (2.5f, -2.5f) becomes (3, -3).
            this.x = Mathr.RoundInt(x);
            this.y = Mathr.RoundInt(y);
        }

        /// <summary>
        /// True when both coordinates are powers of two.
        /// </summary>
        public bool IsPowerOfTwo {
            get {
                return Mathr.IsPowerOfTwo(this.x) && Mathr.IsPowerOfTwo(this.y);
            }
        }

        public static Point2 operator >>( Point2 p, int shift ) {
            // This is an arithmetic shift, which rounds negatives down: (-5, 7) >> 1 gives (-3,
            // 3).
            return new Point2( p.x >> shift, p.y >> shift );
        }

        public static Point2 operator <<( Point2 p, int shift ) {
            return new Point2( p.x << shift, p.y << shift );
        }

        public static Point2 operator -( Point2 a, Point2 b ) {
            return new Point2( a.x - b.x, a.y - b.y );
        }

        public static bool operator ==( Point2 a, Point2 b ) {
            return a.x == b.x && a.y == b.y;
        }

        public static bool operator !=( Point2 a, Point2 b ) {
            return a.x != b.x || a.y != b.y;
        }

        public bool Equals( Point2 other ) {
            return this == other;
        }

        public override bool Equals( object obj ) {
            return obj is Point2 && this == (Point2)obj;
        }

        public override int GetHashCode() {
            // Scaling x by 397 keeps swapped points apart: (1, 2) hashes to 399 and (2, 1) to 795.
            return ( this.x * 397 ) ^ this.y;
        }

        public override string ToString() {
            // The coordinates are separated by one space, so (3, -4) gives "3 -4".
            return this.x + " " + this.y;
        }
    }
}

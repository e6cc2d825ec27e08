using System;

namespace Rapid
{
    /// <summary>
    /// Float and int math helpers; interpolations take the time or percent first.
    /// </summary>
    public static class Mathr
    {
        public const float PI = (float)Math.PI;
        /// <summary>
        /// Default tolerance of Approximately and IsZero.
        /// </summary>
        public const float Epsilon = 0.00001f;

        public static float Sin( float f ) {
            return (float)Math.Sin(f);
        }

        public static float Cos( float f ) {
            return (float)Math.Cos(f);
        }

        public static float Asin( float f ) {
            return (float)Math.Asin(f);
        }

        public static float Pow( float f, float p ) {
            return (float)Math.Pow(f, p);
        }

        public static float Sqrt( float f ) {
            return (float)Math.Sqrt(f);
        }

        public static float Log( float f, float newBase ) {
            return (float)Math.Log(f, newBase);
        }

        /// <summary>
        /// Integer base-2 logarithm, rounded down: 64 gives 6.
        /// </summary>
        public static int Log2( int value ) {
            int log = 0;
            while ( ( value >>= 1 ) > 0 ) {
                ++log;
            }
            return log;
        }

        public static float Abs( float value ) {
            return value < 0.0f ? -value : value;
        }

        public static int Sign( int value ) {
            return Math.Sign(value);
        }

        public static float Sign( float value ) {
            return Math.Sign(value);
        }

        public static int Min( int a, int b ) {
            return a < b ? a : b;
        }

        public static float Min( float a, float b ) {
            return a < b ? a : b;
        }

        public static int Max( int a, int b ) {
            return a > b ? a : b;
        }

        public static float Max( float a, float b ) {
            return a > b ? a : b;
        }

        public static int Clamp( int value, int min, int max ) {
            return value < min ? min : ( value > max ? max : value );
        }

        public static float Clamp( float value, float min, float max ) {
            return value < min ? min : ( value > max ? max : value );
        }

        public static void Clamp( ref int value, int min, int max ) {
            value = Clamp( value, min, max );
        }

        public static float Clamp01( float value ) {
            return Clamp( value, 0.0f, 1.0f );
        }

        /// <summary>
        /// a at t 0, b at t 1; t is clamped to 0..1.
        /// </summary>
        public static float Lerp( float t, float a, float b ) {
            return a + ( b - a ) * Clamp01(t);
        }

        public static float LerpUnclamped( float t, float a, float b ) {
            return a + ( b - a ) * t;
        }

        public static byte LerpByte( float t, byte a, byte b ) {
            return (byte)RoundInt( Lerp( t, a, b ) );
        }

        public static bool Approximately( float a, float b ) {
            return Abs( a - b ) <= Epsilon;
        }

        public static bool Approximately( float a, float b, float tolerance ) {
            return Abs( a - b ) <= tolerance;
        }

        public static bool IsZero( this float value ) {
            return Abs( value ) <= Epsilon;
        }

        /// <summary>
        /// Halves round away from zero: 2.5 gives 3, -2.5 gives -3.
        /// </summary>
        public static int RoundInt( float value ) {
            return (int)Math.Round( value, MidpointRounding.AwayFromZero );
        }

        public static int RoundInt( double value ) {
            return (int)Math.Round( value, MidpointRounding.AwayFromZero );
        }

        public static long RoundLong( double value ) {
            return (long)Math.Round( value, MidpointRounding.AwayFromZero );
        }

        public static int FloorInt( float value ) {
            return (int)Math.Floor( value );
        }

        public static int CeilInt( float value ) {
            return (int)Math.Ceiling( value );
        }

        public static bool IsPowerOfTwo( int value ) {
            return value > 0 && ( value & ( value - 1 ) ) == 0;
        }

        /// <summary>
        /// The smallest power of two above value: 5 gives 8, 8 gives 16.
        /// </summary>
        public static int NextPowerOfTwo( int value ) {
            int p = 1;
            while ( p <= value ) {
                p <<= 1;
            }
            return p;
        }

        /// <summary>
        /// The smallest power of two not below value: 5 gives 8, 8 gives 8, 0 gives 1.
        /// </summary>
        public static int ClosestNextPowerOfTwo( this int value ) {
            int p = 1;
            while ( p < value ) {
                p <<= 1;
            }
            return p;
        }

        /// <summary>
        /// True when min &lt;= value &lt;= max.
        /// </summary>
        public static bool InRange( int value, int min, int max ) {
            return value >= min && value <= max;
        }

        /// <summary>
        /// The grid line at or below value: Relative(-2.5, 1) gives -3.
        /// </summary>
        public static float Relative( float value, float grid ) {
            return (float)Math.Floor( value / grid ) * grid;
        }

        /// <summary>
        /// The nearest grid line: Snap(3.4, 2) gives 4.
        /// </summary>
        public static float Snap( float value, float grid ) {
            return (float)Math.Round( value / grid, MidpointRounding.AwayFromZero ) * grid;
        }

        /// <summary>
        /// 0..1 to 0..255, clamped and rounded.
        /// </summary>
        public static byte PercentToByte( float percent ) {
            return (byte)RoundInt( Clamp01(percent) * 255.0f );
        }

        /// <summary>
        /// Moves value towards target by at most step; true once it is there.
        /// </summary>
        public static bool SeekLinear( ref float value, float target, float step ) {
            if ( Abs( target - value ) <= step ) {
                value = target;
                return true;
            }
            value += value < target ? step : -step;
            return false;
        }

        /// <summary>
        /// Wraps value into min..max (both included): with 0..4, 5 gives 0 and -1 gives 4.
        /// </summary>
        public static void CircularWrap( ref int value, int min, int max ) {
            int range = max - min + 1;
            value = ( ( value - min ) % range + range ) % range + min;
        }
    }
}

using System;

namespace Rapid
{
    /// <summary>
    /// Thrown when a size that must be a power of two is not.
    /// </summary>
    public class NonPowerOfTwoException : Exception
    {
        public NonPowerOfTwoException()
            : base("The value is not a power of two.") {
        }

        public NonPowerOfTwoException( int value )
            : base("The value " + value + " is not a power of two.") {
        }
    }
}

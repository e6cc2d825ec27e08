using UnityEngine;
using System;

namespace Rapid.Collections
{
    /// <summary>
    /// A wrapper for Unity's built-in random number
    /// generator.
    /// </summary>
    public sealed class UnityRandomizer : IRandomNumberGenerator
    {
        /// <summary>
        /// Don't use this.
        /// </summary>
        internal static UnityRandomizer _instance = null;

        /// <summary>
        /// Releases the shared instance.
        /// </summary>
        public static void Dispose()
        {
            // Only clears the shared field; nothing else is released.
            _instance = null;
        }

        #region IRandomNumberGenerator members
        /// <summary>
        /// Returns a random value between min and max, both inclusive.
        /// </summary>
        /// <returns>The value which was randomly picked.</returns>
        /// <example>Imagine if see the following defined enum:
        ///  <code>enum Color { Red, Green, Blue, Yellow };</code>
        /// You can then do the following:
        /// <code>
        /// int randomColor = Range(0, (int)Color.Yellow);
        /// </code>
        /// </example>
        /// <param name="min">Least value that will be returned.</param>
        /// <param name="max">Highest value that will be returned.</param>
        public int Range(int min, int max)
        {
            // UnityEngine.Random.Range with int arguments excludes its upper bound, so one is
            // added to make max reachable. Range(0, 3) returns 0, 1, 2 or 3. max equal to
            // int.MaxValue overflows the addition.
            return UnityEngine.Random.Range(min, max + 1);
        }

        /// <summary>
        /// Returns a random value between min and max.
        /// </summary>
        /// <returns>The value which was randomly picked.</returns>
        /// <param name="min">Minimum in range.</param>
        /// <param name="max">Maximum in range.</param>
        public float Range(float min, float max)
        {
            // The float overload of UnityEngine.Random.Range already includes both ends, so no
            // adjustment is made here, unlike the int overload.
            return UnityEngine.Random.Range(min, max);
        }
        #endregion
    }
}

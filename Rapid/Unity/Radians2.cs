/*
 * Builds a 2D vector from an angle, with Mathr.Sin of the angle as x and Mathr.Cos as y.
 */
using UnityEngine;

namespace Rapid.Unity {
    public static class Radians2
    {
        public static Vector2 ToVector(float radians)
        {
            return new Vector2(Mathr.Sin(radians), Mathr.Cos(radians));
        }
    }
}

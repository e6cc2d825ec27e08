using UnityEngine;

namespace Rapid.Unity
{
    /// <summary>
    /// Vector helpers for 2D boxes given as min and max corners, with y growing upward.
    /// </summary>
    public static class VMath
    {
        /// <summary>
        /// Cuts the box min..max by a scissor rectangle given in fractions (0..1) of the box: a
        /// scissor of (0, 0, 1, 1) keeps the box, (0.5, 0, 0.5, 1) keeps its right half.
        /// </summary>
        public static void Scissor(ref Vector2 min, ref Vector2 max, Rect scissor)
        {
            Scissor(min, max, scissor, out min, out max);
        }

        public static void Scissor(Vector2 min, Vector2 max, Rect scissor, out Vector2 scissoredMin, out Vector2 scissoredMax)
        {
            scissoredMin = new Vector2(Mathr.Lerp(scissor.xMin, min.x, max.x), Mathr.Lerp(scissor.yMin, min.y, max.y));
            scissoredMax = new Vector2(Mathr.Lerp(scissor.xMax, min.x, max.x), Mathr.Lerp(scissor.yMax, min.y, max.y));
        }

        /// <summary>
        /// The offset from a box's centre to its anchor, given half the box size: TopLeft gives
        /// (-half.x, half.y), Center gives zero.
        /// </summary>
        public static Vector2 GetOffset(RectangleAnchor2 anchor, Vector2 halfSize)
        {
            return new Vector2(anchor.GetOffsetX(halfSize.x), anchor.GetOffsetY(halfSize.y));
        }

        /// <summary>
        /// Edges count as inside.
        /// </summary>
        public static bool PointInsideRect2(Vector2 point, Vector2 min, Vector2 max)
        {
            return point.x >= min.x && point.x <= max.x && point.y >= min.y && point.y <= max.y;
        }

        /// <summary>
        /// True when the boxes overlap; touching edges count as overlap.
        /// </summary>
        public static bool RectIntersectsRect2(Vector2 minA, Vector2 maxA, Vector2 minB, Vector2 maxB)
        {
            return minA.x <= maxB.x && maxA.x >= minB.x && minA.y <= maxB.y && maxA.y >= minB.y;
        }

        public static bool Approximately(Vector2 a, Vector2 b)
        {
            return Mathr.Approximately(a.x, b.x) && Mathr.Approximately(a.y, b.y);
        }

        /// <summary>
        /// The part of a velocity across a surface normal (the slide), as a length: the velocity
        /// minus its part along the normal. The normal is taken to be of unit length.
        /// </summary>
        public static float GetDrag(Vector3 velocity, Vector3 normal)
        {
            float along = velocity.x * normal.x + velocity.y * normal.y + velocity.z * normal.z;
            Vector3 across = velocity - normal * along;
            return across.magnitude;
        }
    }
}

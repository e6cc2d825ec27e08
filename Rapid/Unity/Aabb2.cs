using UnityEngine;

namespace Rapid.Unity
{
    /// <summary>
    /// Axis-aligned 2D box given by its lower-left (Min) and upper-right (Max) corners.
    /// </summary>
    [System.Serializable]
    public struct Aabb2
    {
        public Vector2 Min;
        public Vector2 Max;

        public Aabb2(Vector2 min, Vector2 max)
        {
            Min = min;
            Max = max;
        }

        public Aabb2(float minX, float minY, float maxX, float maxY)
        {
            Min = new Vector2(minX, minY);
            Max = new Vector2(maxX, maxY);
        }

        public Vector2 Center { get { return new Vector2((Min.x + Max.x) * 0.5f, (Min.y + Max.y) * 0.5f); } }

        public Vector2 Size { get { return new Vector2(Max.x - Min.x, Max.y - Min.y); } }

        /// <summary>
        /// Edges count as inside.
        /// </summary>
        public bool Contains(Vector2 point)
        {
            return point.x >= Min.x && point.x <= Max.x && point.y >= Min.y && point.y <= Max.y;
        }
    }
}

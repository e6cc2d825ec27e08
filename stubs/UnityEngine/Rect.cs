// Stand-in for the Unity engine (not the engine): only what the game's code calls.
using System.Globalization;

namespace UnityEngine
{
    public struct Rect
    {
        private float _x;
        private float _y;
        private float _width;
        private float _height;

        public Rect(float left, float top, float width, float height)
        {
            _x = left;
            _y = top;
            _width = width;
            _height = height;
        }

        public static Rect MinMaxRect(float left, float top, float right, float bottom)
        {
            return new Rect(left, top, right - left, bottom - top);
        }

        public float x { get { return _x; } set { _x = value; } }
        public float y { get { return _y; } set { _y = value; } }
        public float width { get { return _width; } set { _width = value; } }
        public float height { get { return _height; } set { _height = value; } }

        // Setting a min keeps the opposite edge in place; setting a max keeps the position.
        public float xMin { get { return _x; } set { float oldMax = xMax; _x = value; _width = oldMax - _x; } }
        public float yMin { get { return _y; } set { float oldMax = yMax; _y = value; _height = oldMax - _y; } }
        public float xMax { get { return _width + _x; } set { _width = value - _x; } }
        public float yMax { get { return _height + _y; } set { _height = value - _y; } }

        public override bool Equals(object other)
        {
            if (!(other is Rect)) return false;
            Rect r = (Rect)other;
            return _x.Equals(r._x) && _y.Equals(r._y) && _width.Equals(r._width) && _height.Equals(r._height);
        }

        public override int GetHashCode()
        {
            return _x.GetHashCode() ^ (_width.GetHashCode() << 2) ^ (_y.GetHashCode() >> 2) ^ (_height.GetHashCode() >> 1);
        }

        public override string ToString()
        {
            return string.Format(CultureInfo.InvariantCulture, "(left:{0:F2}, top:{1:F2}, width:{2:F2}, height:{3:F2})", _x, _y, _width, _height);
        }
    }
}

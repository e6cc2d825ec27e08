namespace Rapid.Unity
{
    /// <summary>
    /// A rectangle in whole pixels: position and size, rounded from the float values given.
    /// </summary>
    [System.Serializable]
    public struct PointRect2
    {
        public int x;
        public int y;
        public int width;
        public int height;

        public PointRect2(float x, float y, float width, float height)
        {
            this.x = Mathr.RoundInt(x);
            this.y = Mathr.RoundInt(y);
            this.width = Mathr.RoundInt(width);
            this.height = Mathr.RoundInt(height);
        }

        public Point2 Size { get { return new Point2(width, height); } }
    }
}

namespace Rapid.Collections
{
    /// <summary>
    /// A sector grid with power-of-two sectors, addressed by shifts.
    /// </summary>
    public interface ISectorGridSquared2 : ISectorGrid2
    {
        Point2 ToSector( int x, int y );
    }
}

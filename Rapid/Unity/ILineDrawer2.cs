namespace Rapid.Unity
{
    /// <summary>
    /// Draws 2D lines.
    /// </summary>
    public interface ILineDrawer2
    {
    }
}

namespace Rapid.Unity
{
    /// <summary>
    /// Draws lines.
    /// </summary>
    public interface ILineDrawer
    {
    }
}

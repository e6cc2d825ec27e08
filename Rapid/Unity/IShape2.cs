namespace Rapid.Unity
{
    /// <summary>
    /// A 2D shape.
    /// </summary>
    public interface IShape2
    {
    }
}

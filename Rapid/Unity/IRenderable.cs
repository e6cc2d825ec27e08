namespace Rapid.Unity
{
    /// <summary>
    /// An object whose rendering can be switched on and off.
    /// </summary>
    public interface IRenderable
    {
        bool RenderEnabled { get; set; }
    }
}

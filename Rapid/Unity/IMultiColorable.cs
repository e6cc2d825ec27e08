namespace Rapid.Unity
{
    /// <summary>
    /// An object with several tint colors.
    /// </summary>
    public interface IMultiColorable
    {
    }
}

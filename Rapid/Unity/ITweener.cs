namespace Rapid.Unity
{
    /// <summary>
    /// An animator that drives a tween.
    /// </summary>
    public interface ITweener
    {
    }
}

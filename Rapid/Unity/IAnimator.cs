namespace Rapid.Unity
{
    /// <summary>
    /// A component that plays an animation.
    /// </summary>
    public interface IAnimator
    {
    }
}

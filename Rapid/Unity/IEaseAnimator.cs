namespace Rapid.Unity
{
    /// <summary>
    /// An animator that plays ease animations.
    /// </summary>
    public interface IEaseAnimator
    {
    }
}

namespace Rapid.Unity
{
    /// <summary>
    /// A spawned effect instance.
    /// </summary>
    public interface IEffect
    {
        bool OneShot { get; }
        float LifeTime { get; }
    }
}

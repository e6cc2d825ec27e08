namespace Rapid.Unity
{
    /// <summary>
    /// Shape that a 2D emitter spawns particles from.
    /// </summary>
    public enum EmitterShape2
    {
        Point
    }
}

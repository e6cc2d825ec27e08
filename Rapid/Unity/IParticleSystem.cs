namespace Rapid.Unity
{
    /// <summary>
    /// A particle emitter.
    /// </summary>
    public interface IParticleSystem
    {
    }
}

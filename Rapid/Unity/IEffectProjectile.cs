namespace Rapid.Unity
{
    /// <summary>
    /// An effect that is a projectile.
    /// </summary>
    public interface IEffectProjectile : IEffect
    {
    }
}

namespace Rapid.Unity
{
    /// <summary>
    /// A spawner of projectile effects.
    /// </summary>
    public interface IEffectProjectileSpawner
    {
    }
}

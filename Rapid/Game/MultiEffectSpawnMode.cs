namespace Rapid.Game
{
    /// <summary>
    /// How a multi effect spawns its sub effects: all of them, one picked at random, or one after
    /// another in turn.
    /// </summary>
    public enum MultiEffectSpawnMode
    {
        All,
        OneRandom,
        One
    }
}

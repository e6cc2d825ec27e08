namespace Rapid.Sprites
{
/// <summary>
/// Receives the playback events of a SpriteAnimated (its Listener field).
/// </summary>
public interface ISpriteAnimationListener
{
    void OnAnimationPlay(SpriteAnimated sprite);
    void OnPlaybackStopped(SpriteAnimated sprite);
    void OnAnimationFrame(SpriteAnimated sprite, int frame);
    void OnAnimationLooped(SpriteAnimated sprite);
    void OnAnimationEnd(SpriteAnimated sprite);
}
}

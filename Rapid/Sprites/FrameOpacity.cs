namespace Rapid.Sprites
{
/// <summary>
/// Opacity of a frame's pixels, as given to SpriteFrameCollection.SetSolid.
/// </summary>
public enum FrameOpacity
{
    Solid,
    NonSolid,
    Unknown,
}
}

using UnityEngine;

namespace Rapid.Sprites
{
/// <summary>
/// A sprite quad whose properties can be cloned to another sprite (SpriteBase has them).
/// </summary>
public interface ISprite : ISpriteQuad
{
    SpriteFrameReference    Frame       { get; set; }
    SpriteFlags             Flags       { get; set; }
    Vector3                 Offset      { get; set; }
    Vector2                 Size2       { get; set; }
    Color32                 Tint        { get; set; }

    bool GetFlags(SpriteFlags flags);
}
}

using System;

namespace Rapid.Sprites
{
/// <summary>
/// Anchor and option bits of a sprite quad (saved by name in xml).
/// </summary>
[Flags]
public enum SpriteFlags
{
    AnchorImageCenter   = 1 << 0,
    AnchorTop           = 1 << 1,
    AnchorLeft          = 1 << 2,
    AnchorCenter        = 1 << 3,
    AnchorRight         = 1 << 4,
    AnchorBottom        = 1 << 5,
    ClockwiseWinding    = 1 << 6,
    AssignUVs           = 1 << 7,
    AssignColors        = 1 << 8,
    FixedSize           = 1 << 9,
    UseScissors         = 1 << 10,
    CastShadows         = 1 << 11,
    ReceiveShadows      = 1 << 12,
}
}

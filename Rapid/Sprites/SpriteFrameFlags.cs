using System;

namespace Rapid.Sprites
{
/// <summary>
/// Per-frame bits, stored as one byte in the binary sheet data.
/// </summary>
[Flags]
public enum SpriteFrameFlags : byte
{
    IsSolid                 = 1 << 0,
    IsTransparentUnknown    = 1 << 1,
}
}

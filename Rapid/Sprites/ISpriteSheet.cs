/*
 * Declares what callers can read from a loaded sprite sheet and how they look things up in it. It
 * exposes its frames, sprite types, animations, main material and texture size. It finds frames
 * and animations by resource id and sprite types by name.
 */
using System.Collections.Generic;
using UnityEngine;

using Rapid.Collections;

namespace Rapid.Sprites
{
/// <summary>
/// A loaded sheet of frames, animations and sprite types (SpriteSheet, SpriteTileSheet).
/// </summary>
public interface ISpriteSheet : IResource
{
    SpriteFrameCollection   Frames              { get; }
    List<SpriteType>        SpriteTypes         { get; }
    List<SpriteAnimation>   Animations          { get; }
    Material                SheetMainMaterial   { get; }
    Vector2                 TextureSize         { get; }

    Material                GetMaterial(int index);
    SpriteFrameReference    FindFrame(string resourceId);
    SpriteType              FindSpriteType(string name);
    SpriteAnimation         FindSpriteAnimation(string resourceId);
    /// <summary>
    /// Takes a frame index and a layer index.
    /// </summary>
    Vector2                 GetSizeWorld(int frame, int layer);
}
}

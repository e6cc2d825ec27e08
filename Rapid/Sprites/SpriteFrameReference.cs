/*
 * Identifies one frame of a sprite sheet by pairing a sheet with an index, and reads that frame's
 * id, UVs, pixel rect and world size from the sheet's frame tables. Equality and hashing use both
 * the sheet identity and the index, and SaveLink writes the frame's id to XML.
 */
using System;
using Rapid.Sprites;
using Rapid.Unity;
using UnityEngine;

namespace Rapid.Sprites {
 public struct SpriteFrameReference : IEquatable<SpriteFrameReference> {
  public const string NullName = "Null";

  public ISpriteSheet Sheet;
  public int Index;

  public SpriteFrameReference(int index, ISpriteSheet sheet) {
   Sheet = sheet;
   Index = index;
  }

  public static readonly SpriteFrameReference Null = new SpriteFrameReference(-1, null);

  /// <summary>
  /// Only the index decides nullness, so index -1 counts as null whatever the sheet.
  /// </summary>
  public bool IsNull => Index == -1;

  /// <summary>
  /// Any index outside the frame range, or a missing sheet, yields NullName; index 5 on a
  /// five-frame sheet gives "Null".
  /// </summary>
  public string Id => Index < 0 || Sheet == null || Index >= Sheet.Frames.Count ? NullName : Sheet.Frames.Ids[Index];

  /// <summary>
  /// This and the accessors below need a non-null sheet and an in-range index.
  /// </summary>
  public Vector2 UvSize => Sheet.Frames.UvSizes[Index];

  public Vector2[] QuadUvs => Sheet.Frames.QuadUvs[Index];

  public PointRect2 PixelRect => Sheet.Frames.PixelRects[Index];

  public Vector2 GetSizeWorld(int layer) => Sheet.GetSizeWorld(Index, layer);

  public static bool operator ==(SpriteFrameReference a, SpriteFrameReference b) => a.Index == b.Index && a.Sheet == b.Sheet;

  public static bool operator !=(SpriteFrameReference a, SpriteFrameReference b) => !(a == b);

  public override int GetHashCode() => (Sheet == null ? 0 : Sheet.GetHashCode()) ^ Index;

  public override bool Equals(object obj) => obj is SpriteFrameReference r && Equals(r);

  public bool Equals(SpriteFrameReference other) => Index == other.Index && Sheet == other.Sheet;

  public Xml.XmlNode SaveLink() => new Xml.XmlNode("Frame", new Xml.XmlAttribute("Frame", Id));
 }
}

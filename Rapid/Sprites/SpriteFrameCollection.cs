/*
 * Stores per-frame sprite data as parallel arrays indexed by frame number, filled from a binary
 * stream, an XML Frames node or tile data. Initialize sizes every array together. The readers then
 * fill ids, flags, UVs and offsets and derive UV sizes. InitializeAtlasSize must run afterwards to
 * build the bleed-corrected UVs, quad UVs and pixel rects that AssignUvs reads. The CalculateEdges
 * overloads turn a frame's offsets or an anchor into quad edges, optionally clipped by a scissor
 * rect and mirrored in x when the winding flag is absent.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using Rapid;
using Rapid.Collections;
using Rapid.Unity;

namespace Rapid.Sprites
{
	/// <summary>
	/// Stores necessary details of sprite frames.
	/// </summary>
	public class SpriteFrameCollection
	{
		public SpriteFrameCollection()
		{}
		
		/// <summary>
		/// A list of frame sprite ids, original 'Id'.
		/// 
		/// This is used reverse lookup the frame's ID, given it's index.
		/// </summary>
		public List<string> Ids { get; internal set; }
		
		public SpriteFrameFlags[] Flags { get; internal set; }
		
		public Rect[] Uvs { get; internal set; }
		
		public Vector2[] UvSizes { get; internal set; }
		
		/// <summary>
		/// Four corner UVs per frame; an entry may be null until CalculateUVs or LoadTileFrame
		/// fills it.
		/// </summary>
		public List<Vector2[]> QuadUvs { get; internal set; }
		
		public Rect[] BleedCorrectedUvs { get; internal set; }
		
		/// <summary>
		/// Values which correct the area of a sprite frame, used in quad clipping.
		/// </summary>
		public Aabb2[] BleedCompensationUVs { get; internal set; }
		
		/// <summary>
		/// Each frame's rectangle in atlas pixels, derived by CalculatePixelRect or given directly
		/// for tiles.
		/// </summary>
		public PointRect2[] PixelRects { get; internal set; }
		/// <summary>
		/// Edge offsets as fractions of the sprite size; CalculateEdges multiplies them by the
		/// size.
		/// </summary>
		public Aabb2[] Offsets { get; internal set; }
		
		/// <summary>
		/// Count of frames contained.
		/// </summary>
		public int Count { get { return Ids.Count; } }
		
		internal void Initialize(int capacity)
		{
			// Clamp capacity of at least one.
			capacity = Mathr.Max(capacity, 1);
			
			// When the frame count already matches, the arrays are kept, so reloading the same
			// count reuses them instead of allocating; a requested capacity of 0 has already
			// become 1.
			if (Ids != null && Ids.Count == capacity)
				return;
			
			Ids = new List<string>(capacity);
			Ids.ExpandCapacity(capacity);
			Flags = new SpriteFrameFlags[capacity];
			Uvs = new Rect[capacity];
			UvSizes = new Vector2[capacity];
			QuadUvs = new List<Vector2[]>(capacity);
			QuadUvs.ExpandCapacity(capacity);
			BleedCorrectedUvs = new Rect[capacity];
			BleedCompensationUVs = new Aabb2[capacity];
			PixelRects = new PointRect2[capacity];
			Offsets = new Aabb2[capacity];
		}
		
		/// <summary>
		/// Grows the frame's UV rect by its bleed compensation. Because the readers set UvSizes to
		/// the rect's size, x = uvs.x + pad.Min.x and xMax = uvs.xMax + pad.Max.x. For example, x
		/// 0.25, width 0.25, Min.x -0.01 and Max.x 0.01 give 0.24 to 0.51. Setting x before xMax
		/// matters: moving x keeps the width, then xMax sets the right edge. Quad corners run
		/// top-left, bottom-left, bottom-right, top-right.
		/// </summary>
		public void CalculateUVs(int frame)
		{
			Rect uvs = Uvs[frame];
			Vector2 uvSize = UvSizes[frame];
			Aabb2 pad = BleedCompensationUVs[frame];
			Rect corrected = default(Rect);
			corrected.x = uvs.xMax + pad.Min.x - uvSize.x;
			corrected.y = uvs.yMax + pad.Min.y - uvSize.y;
			corrected.xMax = uvs.x + pad.Max.x + uvSize.x;
			corrected.yMax = uvs.y + pad.Max.y + uvSize.y;
			BleedCorrectedUvs[frame] = corrected;
			// An existing quad array is reused rather than reallocated.
			Vector2[] quad = QuadUvs[frame] ?? new Vector2[4];
			quad[0] = new Vector2(corrected.xMin, corrected.yMax);
			quad[1] = new Vector2(corrected.xMin, corrected.yMin);
			quad[2] = new Vector2(corrected.xMax, corrected.yMin);
			quad[3] = new Vector2(corrected.xMax, corrected.yMax);
			QuadUvs[frame] = quad;
		}
		
		internal void CalculatePixelRect(int frame, Point2 atlasSize)
		{
			Rect uvs = Uvs[frame];
			Vector2 uvSize = UvSizes[frame];
			// UV fractions are scaled to pixels: x 0.5 in a 256-wide atlas starts at pixel 128,
			// and a width of 0.25 spans 64 pixels.
			PixelRects[frame] = new PointRect2(uvs.x * atlasSize.x, uvs.y * atlasSize.y, uvSize.x * atlasSize.x, uvSize.y * atlasSize.y);
		}
		
		/// CalculateEdges
		/// <summary>
		/// Calculates the bounds of this sprite type given a size.
		/// </summary>
		public void CalculateEdges(int frame, Vector2 size, out Vector2 min, out Vector2 max)
		{
			Aabb2 offsets = Offsets[frame];
			min.x = size.x * offsets.Min.x;
			min.y = size.y * offsets.Min.y;
			max.x = size.x * offsets.Max.x;
			max.y = size.y * offsets.Max.y;
		}
		
		public void CalculateEdges(int frame, Vector2 size, Rect scissor, out Vector2 min, out Vector2 max)
		{
			Aabb2 offsets = Offsets[frame];
			float minX = size.x * offsets.Min.x;
			float minY = size.y * offsets.Min.y;
			float maxX = size.x * offsets.Max.x;
			float maxY = size.y * offsets.Max.y;
			
			// Each scissor bound is passed to Mathr.Lerp together with the unclipped min and max
			// edges, placing the clipped edge within that span.
			min.x = Mathr.Lerp(scissor.xMin, minX, maxX);
			max.x = Mathr.Lerp(scissor.xMax, minX, maxX);
			
			min.y = Mathr.Lerp(scissor.yMin, minY, maxY);
			max.y = Mathr.Lerp(scissor.yMax, minY, maxY);
		}
		
		public void CalculateEdges(int frame, SpriteFlags anchor, Vector2 size, out Vector2 min, out Vector2 max)
		{
			// AnchorImageCenter must be fully set to use the frame's own offsets; other anchors
			// take their edges from SpriteBase.GetAnchorOffset and ignore the frame.
			if ((anchor & SpriteFlags.AnchorImageCenter) == SpriteFlags.AnchorImageCenter)
				CalculateEdges(frame, size, out min, out max);
			else
				SpriteBase.GetAnchorOffset(anchor, size, out min, out max);
			
			// Without ClockwiseWinding, the x edges are negated, mirroring the quad horizontally;
			// y is unchanged.
			if ((anchor & SpriteFlags.ClockwiseWinding) != SpriteFlags.ClockwiseWinding)
			{
				min.x = -min.x;
				max.x = -max.x;
			}
		}
		
		public void CalculateEdges(int frame, SpriteFlags anchor, Vector2 size, Rect scissor, out Vector2 min, out Vector2 max)
		{
			if ((anchor & SpriteFlags.AnchorImageCenter) == SpriteFlags.AnchorImageCenter)
				CalculateEdges(frame, size, scissor, out min, out max);
			else
				SpriteBase.GetAnchorOffset(anchor, size, scissor, out min, out max);
			
			if ((anchor & SpriteFlags.ClockwiseWinding) != SpriteFlags.ClockwiseWinding)
			{
				min.x = -min.x;
				max.x = -max.x;
			}
		}
		
		public void AssignUvs(int frame, Vector2[] uvcoords, int start)
		{
			// A four-entry target receives the whole quad at index 0 and start is ignored; a frame
			// with no quad leaves such a target untouched. A larger target takes four entries from
			// start, which needs the quad to have been built.
			if (uvcoords.Length == 4)
			{
				Vector2[] source = QuadUvs[frame];
				if (source != null)
					source.CopyTo(uvcoords, 0);
				return;
			}
			
			Vector2[] quad = QuadUvs[frame];
			uvcoords[start] = quad[0];
			uvcoords[start + 1] = quad[1];
			uvcoords[start + 2] = quad[2];
			uvcoords[start + 3] = quad[3];
		}
		
		public void AssignUvs(int frame, Vector2[] uvcoords, Rect scissor)
		{
			// Clipping starts from the bleed-corrected rect, so CalculateUVs must have run for
			// this frame; the corners follow the same order as the quad.
			Rect uv = BleedCorrectedUvs[frame];
			Vector2 minUv = new Vector2(uv.xMin, uv.yMin);
			Vector2 maxUv = new Vector2(uv.xMax, uv.yMax);
			VMath.Scissor(ref minUv, ref maxUv, scissor);
			uvcoords[0] = new Vector2(minUv.x, maxUv.y);
			uvcoords[1] = new Vector2(minUv.x, minUv.y);
			uvcoords[2] = new Vector2(maxUv.x, minUv.y);
			uvcoords[3] = new Vector2(maxUv.x, maxUv.y);
		}
		
		public void SetSolid(int frame, FrameOpacity solid)
		{
			// The two flags are kept exclusive: Solid sets IsSolid and clears the unknown flag,
			// Unknown does the reverse, and any other value clears both.
			Flags[frame] = (SpriteFrameFlags)(byte)Mask.SetFlags((byte)Flags[frame], (int)SpriteFrameFlags.IsSolid, solid == FrameOpacity.Solid);
			Flags[frame] = (SpriteFrameFlags)(byte)Mask.SetFlags((byte)Flags[frame], (int)SpriteFrameFlags.IsTransparentUnknown, solid == FrameOpacity.Unknown);
		}
		
		/// <summary>
		/// Supports assigning frame data from tile map atlases.
		/// </summary>
		public void LoadTileFrame(int frame, string id, Rect tileUvs, PointRect2 pixels)
		{
			Ids[frame] = id;
			Uvs[frame] = tileUvs;
			UvSizes[frame] = tileUvs.Size();
			PixelRects[frame] = pixels;
			
			Rect corrected = default(Rect);
			
			// As in CalculateUVs without padding: x and y are set before xMax and yMax, so the
			// corrected rect is the tile's own.
			corrected.x = tileUvs.xMax - tileUvs.width;
			corrected.y = tileUvs.yMax - tileUvs.height;
			corrected.xMax = tileUvs.x + tileUvs.width;
			corrected.yMax = tileUvs.y + tileUvs.height;
			BleedCorrectedUvs[frame] = corrected;
			
			// Create array.
			Vector2[] quad = QuadUvs[frame] ?? new Vector2[4];
			QuadUvs[frame] = quad;
			
			// Assign in manner which will maximize locality of cache for write performance. also prevent extranious writes.
			quad[0].x = tileUvs.x;
			quad[0].y = tileUvs.y;
			quad[1].x = tileUvs.xMax;
			quad[1].y = tileUvs.y;
			quad[2].x = tileUvs.x;
			quad[2].y = tileUvs.yMax;
			quad[3].x = tileUvs.xMax;
			quad[3].y = tileUvs.yMax;
			
			QuadUvs[frame] = quad;
		}

		public void ReadBytes(System.IO.BinaryReader reader)
		{
			// Binary layout: an Int32 frame count, then for each frame a string id, a flags byte,
			// a UV rect and an offset box.
			int capacity = reader.ReadInt32();
			
			Initialize(capacity);
			
			for (int i = 0; i < capacity; ++i)
				ReadFrameBytes(reader, i);
		}
		
		public void ReadFrameBytes(System.IO.BinaryReader reader, int frame)
		{
			Ids[frame] = reader.ReadString();
			
			Flags[frame] = (SpriteFrameFlags)reader.ReadByte();
			
			Uvs[frame] = reader.ReadRect();
			
			Offsets[frame] = reader.ReadAabb2();
			
			// The UV size is derived rather than stored, so it always matches the rect just read.
			UvSizes[frame] = Uvs[frame].Size();
		}
		
		public void InitializeAtlasSize(Point2 atlasSize)
		{
			// Must follow ReadBytes or FromXml, because the derived arrays depend on UVs and UV
			// sizes; the frame count comes from Ids.
			for (int i = 0, l = Count; i < l; ++i)
			{
				CalculateUVs(i);
				CalculatePixelRect(i, atlasSize);
			}
		}
		
		public Rapid.Xml.XmlNode FrameToXml(int frame)
		{
			// Only the read fields are written; the readers rebuild UV sizes, and
			// InitializeAtlasSize rebuilds the other derived arrays.
			Rapid.Xml.XmlNode node = new Rapid.Xml.XmlNode("Frame");
			node.CreateAttribute("Id", Ids[frame]);
			node.CreateAttribute("Flags", Flags[frame]);
			
			Rapid.Xml.XmlAttribute attrUv = node.CreateAttribute("Uvs");
			attrUv.SetRect(Uvs[frame]);
			
			Rapid.Xml.XmlAttribute attrOffsets = node.CreateAttribute("Offset");
			attrOffsets.SetAabb2(Offsets[frame]);
			
			return node;
		}
		
		public Rapid.Xml.XmlNode ToXml()
		{
			Rapid.Xml.XmlNode node = new Rapid.Xml.XmlNode("Frames");
			
			for (int i = 0; i < Count; ++i)
				node.Add(FrameToXml(i));
			
			return node;
		}
		public void ReadFrameXml(Rapid.Xml.XmlNode node, int frame)
		{
			Ids[frame] = node.GetAttribute("Id").Value;
			Flags[frame] = node.GetAttribute("Flags").GetValue<SpriteFrameFlags>(0);
			
			Uvs[frame] = node.GetAttribute("Uvs").GetRect();
			
			Offsets[frame] = node.GetAttribute("Offset").GetAabb2();
			
			UvSizes[frame] = Uvs[frame].Size();
		}
		public void FromXml(Rapid.Xml.XmlNode node)
		{
			// Each child node is one frame, taken in order.
			int capacity = node.Count;
			
			// Initialize frame arrays.
			Initialize(capacity);
			
			// Read frames.
			for (int i = 0; i < capacity; i++)
				ReadFrameXml(node[i], i);
		}
	}
}

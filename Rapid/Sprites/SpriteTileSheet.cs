using System;
using System.Collections.Generic;
using System.IO;
using System.Text;
using UnityEngine;

using Rapid.Unity;
using Rapid.Xml;

namespace Rapid.Sprites
{
public sealed partial class SpriteTileSheet : SpriteSheetBase
{
    // a named range of frame indices belonging to one tile group...
    internal struct TileFrameGroup
    {
        public string Name;
        public int StartIndex;
        public int EndIndex;

        public TileFrameGroup(string name, int startIndex, int endIndex)
        {
            Name = name;
            StartIndex = startIndex;
            EndIndex = endIndex;
        }
    }

    #region Private Members
    private TileFrameGroup[] _tileFrameGroups;

    private int _padding            = 0;            // pixel padding between tiles (none usually)
    private int _tileSize           = 32;           // size of a tile (in pixels)
    private float _tileSizeK        = 0.03125f;     // 1.0f / _tileSize
    private Vector2 _tileUvSize     = Vector2.zero;
    private Vector2 _onePixelUv     = Vector2.zero;
    #endregion

    #region Constructors
    public SpriteTileSheet() { }
    public SpriteTileSheet(SpriteAtlas atlas) { _atlas = atlas; }
    #endregion

    #region Methods
    private void CanInit()
    {
        if (_atlas == null) { throw new Exception("SpriteTileSheet \"" + _name + "\" needs an atlas to initialize"); }
        if (_atlas.MainTexture == null) { throw new Exception("SpriteTileSheet \"" + _name + "\" needs an atlas texture to initialize"); }
    }

    #region Texture
    private void InitSizes()
    {
        // The divisions are done in double and then narrowed. With a 32-pixel tile on a
        // 512-pixel-wide texture, the tile UV width is 0.0625 and one pixel is about 0.00195.
        double size     = _tileSize;
        _tileSizeK      = (float)(1.0d / size);

        double width    = _textureSize.x;
        double height   = _textureSize.y;

        // A zero texture size makes these results infinite, so _textureSize has to be set before
        // this call.
        _tileUvSize      = new Vector2((float)(size / width), (float)(size / height));
        _onePixelUv      = new Vector2((float)(1.0d / width), (float)(1.0d / height));
    }
    #endregion
    #region Frames
    private void CreateFrame(int index, Point2 tile, bool solid, string id)
    {
        Rect uv; PointRect2 px;
        CalculateTileFrame(tile, out uv, out px);
        
        Frames.LoadTileFrame(index, id, uv, px);
        Frames.SetSolid(index, (solid ? FrameOpacity.Solid : FrameOpacity.NonSolid));
    }
    #endregion
    #region Reading/Writing
    public override void ReadBytes(BinaryReader reader)
    {
        _name = reader.ReadString();
        // The name is read first so that the exception raised for a missing atlas can name the
        // sheet.
        CanInit();

        _textureSize = new Vector2(_atlas.MainTexture.width, _atlas.MainTexture.height);

        // load map info...
        _tileSize       = reader.ReadInt32();
        _padding        = reader.ReadInt32();
        int tileOffset  = reader.ReadInt32();
        int tileRows    = reader.ReadInt32();
        int tileColumns = reader.ReadInt32();
        int spriteFrames = reader.ReadInt32();

        // This has to run after _tileSize is read, since the UV sizes come from it.
        InitSizes();

        int frameCount  = tileOffset + tileRows;
        int globalIndex = 0;        // index to determine where the overall index is for sprite frames (not tiles)

        _frames = _frames ?? new SpriteFrameCollection();
        // The frame storage is sized from the header values before any frame is created.
        _frames.Initialize(frameCount);

        // can't really manufacture ids when the file is fully binarized.  i could jam the names in there, but that will bloat file sizes unecessarily.
        StringBuilder frameId = new StringBuilder(64);

        // tiles: tile position (x, y) and solid, stored from frame tileOffset on...
        for (int row = 0; row < tileRows; row++)
        {
            Point2 tile = new Point2(reader.ReadInt32(), reader.ReadInt32());
            CreateFrame(tileOffset + row, tile, reader.ReadBoolean(), null);
        }

        // tile groups: name and frame range (end exclusive); their frames are named name+number, or name for a single frame...
        _tileFrameGroups = new TileFrameGroup[tileColumns];
        for (int j = 0; j < tileColumns; j++)
        {
            TileFrameGroup group = new TileFrameGroup(reader.ReadString(), reader.ReadInt32(), reader.ReadInt32());
            _tileFrameGroups[j] = group;

            for (int k = group.StartIndex; k < group.EndIndex; k++)
            {
                frameId.Length = 0;
                frameId.Append(group.Name);
                if (group.EndIndex - group.StartIndex > 1) { frameId.Append(k - group.StartIndex); }
                _frames.Ids[k] = frameId.ToString();
            }
        }

        for (int index = 0; index < spriteFrames; index++)
        {   // create remaining frames... (sprite frames, as SpriteSheet stores them, from frame 0 up to tileOffset)
            _frames.ReadFrameBytes(reader, globalIndex++);
        }

        // no sprite types or animations in the binary form...
        ReadSpritesNode(null);
    }

    #region Xml
    public void FromXml(XmlNode node, string name)
    {
        _name = name;
        CanInit();
        FromXml(node);
        _name = name;
    }
    public override void FromXml(XmlNode node)
    {
        // FromXml(node, name) overwrites this default or attribute name afterwards.
        _name = node.TryGetAttributeValue<string>("Name", "Unidentified");
        CanInit();

        _textureSize = new Vector2(_atlas.MainTexture.width, _atlas.MainTexture.height);

        // load en/decoding info...

        _tileSize   = node.GetAttribute("TileSize").ValueInt;
        _padding    = node.TryGetAttributeValue<int>("Padding", 0);
        InitSizes();
        
        // columns are a combination of TileType+TileLayer (e.g. "SolidForeground")
        XmlNode columns = node.FindChild("Tiles");
        XmlNode frames  = node.TryFindChild("Frames");
        int tileGroups  = columns.GetAttribute("Count").ValueInt;

        _frames = _frames ?? new SpriteFrameCollection();
        // The capacity is every Position child plus the special frames. Groups with no children
        // also get one frame each, and those are counted through their own Position attribute.
        _frames.Initialize(columns.CountChildrenRecursive("Position") + (frames == null ? 0 : frames.Count));
        // The group array is sized from the Count attribute. The nested loop below runs over the
        // actual children, so they must agree or the index will go out of range.
        _tileFrameGroups = new TileFrameGroup[tileGroups];

        int currentTileGroup = 0;
        int frameIndex = 0;

        // parse all types/layers
        for (int i = 0; i < columns.Count; i++)
        {   // e.g. "Solid"
            XmlNode columnGroup = columns[i];
            string groupName = columnGroup.Name;

            // types/layers...
            for (int j = 0; j < columnGroup.Count; j++)
            {   // e.g. "Foreground"
                XmlNode group = columnGroup[j];

                string id = groupName + group.Name;

                // EndIndex is exclusive. A group with no children still takes one frame. For
                // example, starting at 10 with 3 children gives the range 10 to 13.
                _tileFrameGroups[currentTileGroup++] = new TileFrameGroup(id, frameIndex, frameIndex + (group.Count != 0 ? group.Count : 1));

                if (group.Count > 0)
                {   // multi vectors...

                    for (int k = 0; k < group.Count; k++)
                    {
                        XmlNode position = group[k];
                        Point2 tile = position.GetAttribute("Position").ValuePoint2;
                        // Frame ids are the column name, then the group name, then the child name,
                        // for example "Solid" + "Foreground" + child.
                        CreateFrame(frameIndex++, tile, position.TryGetAttributeValue("Solid", false), id+position.Name);
                    }
                }
                else
                {   // single vector...
                    Point2 tile = group.GetAttribute("Position").ValuePoint2;
                    CreateFrame(frameIndex++, tile, group.TryGetAttributeValue("Solid", false), id);
                }
            }
        }

        // parse all special frames
        if (frames != null)
        {
            for (int i = 0; i < frames.Count; i++)
            {
                XmlNode frame = frames[i];
                // Special frames come after all the tile frames, so tile indices stay stable.
                _frames.ReadFrameXml(frame, frameIndex);
                frameIndex++;
            }
        }

        // parse sprites...
        ReadSpritesNode(node.TryFindChild("Sprites"));

        // The check runs last, so a sheet with no frames still throws even after the other loading
        // is done.
        if (_frames.Count <= 0)
        {
            throw new Exception("SpriteTileSheet \"" + _name + "\" has zero frames.");
        }
    }

    private void ReadSpritesNode(XmlNode node)
    {
        // a tile sheet has no animations: its sprite types are single frames.
        _animations = _animations ?? new List<SpriteAnimation>(0);
        _spriteTypes = _spriteTypes ?? new List<SpriteType>(node != null ? node.Count : 8);
        _spriteTypes.Clear();

        if (node == null) { return; }
        for (int i = 0; i < node.Count; i++)
        {
            XmlNode sprite = node[i];
            _spriteTypes.Add(new SpriteType(sprite, this));
        }
    }
    #endregion
    #endregion

    public override void Deserialized()
    {
        
    }
    #endregion
}
}

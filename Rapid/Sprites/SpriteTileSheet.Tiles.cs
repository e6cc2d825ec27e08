using UnityEngine;

using Rapid.Unity;
using Rapid.Xml;

namespace Rapid.Sprites
{
public sealed partial class SpriteTileSheet
{
    #region Frames
    /// <summary>
    /// Gets the UV and pixel rectangles of a tile. Tile (x, y) is the cell at pixel (x, y) * TileSize,
    /// inset by Padding on each side: with TileSize 32 and Padding 1, tile (2, 1) is pixels (65, 33) 30x30.
    /// </summary>
    private void CalculateTileFrame(Point2 tile, out Rect uv, out PointRect2 pixels)
    {
        float padX = _padding * _onePixelUv.x;
        float padY = _padding * _onePixelUv.y;

        uv = new Rect(tile.x * _tileUvSize.x + padX, tile.y * _tileUvSize.y + padY, _tileUvSize.x - 2 * padX, _tileUvSize.y - 2 * padY);
        pixels = new PointRect2(tile.x * _tileSize + _padding, tile.y * _tileSize + _padding, _tileSize - 2 * _padding, _tileSize - 2 * _padding);
    }
    #endregion

    #region Xml
    /// <summary>
    /// Writes the sheet in the form FromXml reads: Tiles (column groups of tile groups), Frames (the frames
    /// outside the tile groups) and Sprites.
    /// </summary>
    public override XmlNode ToXml()
    {
        XmlNode root = new XmlNode("TileSheet");
        root.CreateAttribute("Name", _name);
        root.CreateAttribute("TileSize", _tileSize);
        root.CreateAttribute("Padding", _padding);

        int groupCount = (_tileFrameGroups == null ? 0 : _tileFrameGroups.Length);
        XmlNode tiles = root.CreateChild("Tiles");
        tiles.CreateAttribute("Count", groupCount);

        bool[] isTile = new bool[_frames.Count];
        XmlNode column = null;

        for (int i = 0; i < groupCount; i++)
        {
            TileFrameGroup group = _tileFrameGroups[i];

            // the group id is column name + group name (e.g. "Solid" + "Foreground"): split before its last capital.
            string id = group.Name;
            int split = id.Length - 1;
            while (split > 1 && !char.IsUpper(id[split])) { split--; }
            string columnName = id.Substring(0, split);

            if (column == null || column.Name != columnName) { column = tiles.CreateChild(columnName); }
            XmlNode groupNode = column.CreateChild(id.Substring(split));

            for (int k = group.StartIndex; k < group.EndIndex; k++)
            {
                isTile[k] = true;

                // a single frame named as its group is a single vector, the others are named by their suffix.
                XmlNode position = groupNode;
                string frameId = _frames.Ids[k] ?? id;
                if (group.EndIndex - group.StartIndex != 1 || frameId != id)
                {
                    position = groupNode.CreateChild(frameId.StartsWith(id) && frameId.Length > id.Length ? frameId.Substring(id.Length) : frameId);
                }

                PointRect2 pixels = _frames.PixelRects[k];
                position.CreateAttribute("Position", new Point2((pixels.x - _padding) / _tileSize, (pixels.y - _padding) / _tileSize));
                position.CreateAttribute("Solid", (_frames.Flags[k] & SpriteFrameFlags.IsSolid) == SpriteFrameFlags.IsSolid);
            }
        }

        XmlNode frames = root.CreateChild("Frames");
        for (int i = 0; i < _frames.Count; i++)
        {
            if (!isTile[i]) { frames.Add(_frames.FrameToXml(i)); }
        }

        XmlNode types = root.CreateChild("Sprites");
        for (int i = 0; _spriteTypes != null && i < _spriteTypes.Count; i++)
        {
            types.Add(_spriteTypes[i].ToXml());
        }

        return root;
    }
    #endregion
}
}

/*
 * Fills a sprite sheet's frame, animation and sprite-type collections from a binary stream or an
 * Xml tree, clearing and reusing existing lists. Both paths need an atlas: the binary path throws
 * without one, and the Xml path reads the atlas texture size for its frames.
 */
using System;
using System.Collections.Generic;
using System.IO;
using UnityEngine;

using Rapid.Xml;
using Rapid.Collections;
using System.IO.Compression;

namespace Rapid.Sprites
{
public sealed class SpriteSheet : SpriteSheetBase
{
    #region Constructors
    public SpriteSheet() { }
    public SpriteSheet(SpriteAtlas atlas) { _atlas = atlas; }
    #endregion

    #region Methods
    public override void ReadBytes(BinaryReader reader)
    {
        if (_atlas == null) { throw new Exception("No atlas assigned."); }

        _name = reader.ReadString();

        // Embedded texture layout is a wrap byte, a filter byte, then an Int32 length and that
        // many encoded image bytes; LoadImage resizes the reused or 2x2 placeholder texture to the
        // image.
        bool includesTexture = reader.ReadBoolean();
        if (includesTexture)
        {
            var tex = _atlas.MainTexture ?? new Texture2D(2, 2);
            tex.wrapMode = (TextureWrapMode)reader.ReadByte();
            tex.filterMode = (FilterMode)reader.ReadByte();

            int len = reader.ReadInt32();
            byte[] image = reader.ReadBytes(len);

            tex.LoadImage(image);
            _atlas.MainTexture = tex;
        }

        // Without an embedded texture, the atlas must already hold a MainTexture.
        Point2 sheetSize = _atlas.MainTexture.GetSize();
        _textureSize = sheetSize.Vector();

        _frames = _frames ?? new SpriteFrameCollection();
        _frames.ReadBytes(reader);
        _frames.InitializeAtlasSize(sheetSize);

        // load animations...
        int count = reader.ReadInt32();

        // The clamp bounds only the initial capacity: 3 animations reserve 8 slots, 5000 reserve
        // 1024, and the list still grows past that.
        _animations = _animations ?? new List<SpriteAnimation>(Mathr.Clamp(count, 8, 1024));
        _animations.Clear();

        // Animations are read before sprite types because SpriteType.ReadBytes resolves its
        // animations by index into this sheet's Animations list.
        for (int i = 0; i < count; i++)
        {
            SpriteAnimation anim = new SpriteAnimation();
            anim.ReadBytes(reader, this);
            _animations.Add(anim);
        }

        // load sprites...
        int typeCount = reader.ReadInt32();
        _spriteTypes = _spriteTypes ?? new List<SpriteType>(Mathr.Clamp(typeCount, 8, 2048));
        _spriteTypes.Clear();

        for (int i = 0; i < typeCount; i++)
        {
            SpriteType type = new SpriteType();
            type.ReadBytes(reader, this);
            _spriteTypes.Add(type);
        }
    }

    public override void Deserialized()
    {
        
    }

    #region Xml
    public override XmlNode ToXml()
    {
        XmlNode root = new XmlNode("SpriteSheet");
        root.CreateAttribute("Name", _name);
        root.Add(_frames.ToXml());

        XmlNode anims = root.CreateChild("Animations");
        XmlNode types = root.CreateChild("Sprites");

        for (int i = 0; i < _animations.Count; i++)
        {
            anims.Add(_animations[i].ToXml());
        }

        for (int i = 0; i < _spriteTypes.Count; i++)
        {
            types.Add(_spriteTypes[i].ToXml());
        }

        return root;
    }

    public void FromXml(XmlNode node, string name)
    {
        // The name is set before loading so warnings can use it, and again afterwards so it
        // replaces any Name attribute read from the node.
        _name = name;
        FromXml(node);
        _name = name;
    }

    public override void FromXml(XmlNode node)
    {   // sheet file naming has priority.
        if (node.HasAttribute("Name"))
        {   // inside file naming
            _name = node.GetAttribute("Name").Value;
        }
        
        // If no Frames child is found and frames is null or empty, a warning is logged and the
        // method returns with frames, animations and sprite types unchanged.
        XmlNode frames;
        if (node.TryFindChild("Frames", out frames)) { }
        else if (frames == null || frames.Count <= 0)
        {   // better not happen...it usually crashes the engine somewhere when it does...
            Debug.LogWarning("SpriteSheet \"" + _name + "\" has zero frames!");
            return;
        }
        _frames = _frames ?? new SpriteFrameCollection();
        _frames.FromXml(frames);
        _frames.InitializeAtlasSize(_atlas.MainTexture.GetSize());
        
        // Sprite types resolve animations by name through FindSpriteAnimation, so animations load
        // first; a missing child leaves its list empty.
        ReadAnimations(node.TryFindChild("Animations"));
        ReadSpriteTypes(node.TryFindChild("Sprites"));
    }
    #endregion
    #endregion
}
}

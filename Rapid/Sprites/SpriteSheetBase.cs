using System.Collections.Generic;
using System.IO;
using System.IO.Compression;
using UnityEngine;

using Rapid.Xml;
using Rapid.Collections;

namespace Rapid.Sprites
{
public abstract class SpriteSheetBase : IResource, IBinarySerializable, ISpriteSheet
{
    #region Public Abstract
    #region Reading/Writing
    public abstract void                        ReadBytes(BinaryReader reader);
    #endregion
    #region Xml
    /// <summary>
    /// Creates an XmlNode structure containing all of the information to be saved and loaded from disk.
    /// </summary>
    /// <returns>An XmlNode structure that represents itself.</returns>
    public abstract XmlNode     ToXml();

    /// <summary>
    /// Loads the instance's values from an XmlNode structure.
    /// </summary>
    /// <param name="node">The XmlNode containing instance's values.</param>
    public abstract void        FromXml(XmlNode node);
    #endregion
    #region Events
    public abstract void Deserialized();
    #endregion
    #endregion

    #region Members
    protected List<SpriteType>          _spriteTypes;
    protected List<SpriteAnimation>     _animations;
    protected SpriteFrameCollection     _frames;
    #endregion

    #region Protected Members
    protected string _name              = "Undefined";
    protected SpriteAtlas _atlas        = null;
    protected Vector2 _textureSize      = Vector2.zero;     // size of the sheet texture (in pixels)
    #endregion

    #region Public Members
    /// <summary>
    /// The identifier of the sprite sheet.
    /// </summary>
    public string                       Id              { get { return _name; } }

    /// <summary>
    /// Gets the collection of smart-frames (they are aware of their UV and world-space sizes).
    /// </summary>
    public SpriteFrameCollection        Frames          { get { return _frames; } }
    
    /// <summary>
    /// Gets the list of all sprite types stored in the sheet.
    /// </summary>
    public List<SpriteType>             SpriteTypes     { get { return _spriteTypes; } }
    
    /// <summary>
    /// Gets the list of all animations stored in the sheet.
    /// </summary>
    public List<SpriteAnimation>        Animations      { get { return _animations; } }

    /// <summary>
    /// Gets the very first sheet material assigned.
    /// </summary>
    public Material                     SheetMainMaterial { get { return _atlas.GetMaterial(0); } }

    /// <summary>
    /// Gets the size (in pixels) of the MainTexture on the atlas.
    /// </summary>
    public Vector2                      TextureSize     { get { return _textureSize; } }

    /// <summary>
    /// Sets the sprite atlas to be referenced by the sheet.
    /// </summary>
    public SpriteAtlas                  SpriteAtlas     { set { _atlas = value; if (_atlas != null && _atlas.MainTexture != null) { _textureSize = _atlas.MainTexture.GetSize().Vector(); } } }
    #endregion

    #region Material Methods
    /// <summary>
    /// Gets the material at the assigned index.
    /// </summary>
    /// <param name="index">The index of the material.</param>
    /// <returns>A Material reference or null.</returns>
    public Material GetMaterial(int index)
    {
        return _atlas.GetMaterial(index);
    }
    #endregion

    #region Frame Methods
    /// <summary>
    /// Finds a frame in this sheet with a matching ID.
    /// </summary>
    /// <param name="resourceId">The ID of a frame to find.  (e.g. "Trans|BGF_Wall")</param>
    /// <returns>A SpriteFrameReference representing the frame or null.</returns>
    public SpriteFrameReference FindFrame(string resourceId)
    {
        for (int i = 0; i < _frames.Count; i++)
        {
            // This is a linear search, so the cost grows with the number of frames. The reference
            // holds the index, not the id string.
            if (_frames.Ids[i] == resourceId) { return new SpriteFrameReference(i, this); }
        }
        return SpriteFrameReference.Null;
    }
    #endregion

    #region SpriteType Methods
    /// <summary>
    /// Finds a SpriteType by the given name.
    /// </summary>
    /// <param name="name">The name of the SpriteType to find.</param>
    /// <returns>A SpriteType reference or null.</returns>
    public SpriteType FindSpriteType(string name)
    {
        for (int i = 0; i < _spriteTypes.Count; i++)
        {
            // Only the first match is returned when names repeat.
            if (_spriteTypes[i].Name == name) { return _spriteTypes[i]; }
        }
        return null;
    }
    #endregion

    #region SpriteAnimation
    /// <summary>
    /// Finds a SpriteAnimation by the given name.
    /// </summary>
    /// <param name="resourceId">The ID of a SpriteAnimation to find.  (e.g. "Trans|Blocks.Destroy")</param>
    /// <returns>A SpriteAnimaion reference or null.</returns>
    public SpriteAnimation FindSpriteAnimation(string resourceId)
    {
        for (int i = 0; i < _animations.Count; i++)
        {
            if (_animations[i].Id == resourceId) { return _animations[i]; }
        }
        return null;
    }
    #endregion

    #region Misc Methods
    /// <summary>
    /// Gets the size of a frame in world units after being modified by the scale of a camera.
    /// Useful for situations such as sorting sprites by their Y coordinates when on a parallax layer.
    /// </summary>
    /// <param name="frame">The frame to use the UV and world size from.</param>
    /// <param name="layer">The zero-based index of a parallax layer to use the scale from.</param>
    /// <returns>A Vector2 containing the frame's scaled world size.</returns>
    public Vector2 GetSizeWorld(int frame, int layer)
    {
        // The pixel size is scaled by the layer's camera scale, then by the frame's UV fraction.
        // For a 512x256 texture at scale 0.01, a frame with UV size (0.25,0.5) gives (1.28,1.28).
        Vector2 texSize = TextureSize * SpriteDatabase.Current.GetCameraSetting(layer).Scale;
        Vector2 uvSize = Frames.UvSizes[frame];
        return new Vector2(texSize.x * uvSize.x, texSize.y * uvSize.y);
    }
    #endregion

    #region Protected Methods
    protected void ReadAnimations(XmlNode node)
    {
        // The list is reused between loads when it exists; the node count only sets the first
        // capacity.
        _animations = _animations ?? new List<SpriteAnimation>(node != null ? node.Count : 8);
        _animations.Clear();

        if (node == null) { return; }
        for (int i = 0; i < node.Count; i++)
        {
            XmlNode anim = node[i];
            _animations.Add(new SpriteAnimation(anim, this));
        }
    }

    protected void ReadSpriteTypes(XmlNode node)
    {
        _spriteTypes = _spriteTypes ?? new List<SpriteType>(node != null ? node.Count : 8);
        _spriteTypes.Clear();

        if (node == null) { return; }
        for (int i = 0; i < node.Count; i++)
        {
            XmlNode typeNode = node[i];
            SpriteType type = new SpriteType(typeNode, this);
            _spriteTypes.Add(type);
        }
    }
    #endregion
}
}

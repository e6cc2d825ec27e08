using System;
using System.Collections.Generic;
using System.IO;

using Rapid.Xml;
using Rapid.Collections;

namespace Rapid.Sprites
{
/// <summary>
/// Represents a sprite that has a finite set of animations, which can possibly be exclusive to other SpriteTypes.
/// </summary>
public sealed class SpriteType : IEnumerable<SpriteAnimation>, IResource
{
    #region Members
    private string _name;

    private List<SpriteAnimation> _animations = null;
    private SpriteFrameReference _singleFrame = SpriteFrameReference.Null;

    private ISpriteSheet _sheet = null;
    #endregion

    #region Constructors
    public SpriteType() { }
    /// <summary>
    /// The sheet is assigned before FromXml, which throws without one.
    /// </summary>
    public SpriteType(XmlNode node, ISpriteSheet sheet) { _sheet = sheet; FromXml(node); }
    #endregion

    #region Properties
    /// <summary>
    /// Gets the identifier of the sprite type.
    /// </summary>
    public string Id        { get { return _name; } }

    /// <summary>
    /// Gets the name of the sprite (if any).
    /// </summary>
    public string Name      { get { return _name; } }

    /// <summary>
    /// Get the sheet that owns the type.
    /// </summary>
    public ISpriteSheet Sheet  { get { return _sheet; } }
    
    /// <summary>
    /// Gets the list of animations in this type.  (null if the type does not have animations)
    /// </summary>
    public List<SpriteAnimation> Animations { get { return _animations; } }

    /// <summary>
    /// Gets the static frame used the type consists of no animations.  Otherwise, the first framereference returned in Animations.
    /// </summary>
    public SpriteFrameReference StaticFrame   { get { return (_singleFrame.IsNull ? _animations[0].Frames[0] : _singleFrame);  } }
    #endregion

    #region Methods
    /// <summary>
    /// Gets the size of the texture in world units after being modified by the assigned camera scale.
    /// Useful for situations such as sorting sprites by their Y coordinates when on a parallax layer.
    /// </summary>
    /// <param name="layer">The zero-based index of a parallax layer to use the scale from.</param>
    /// <returns>A Vector2 containing the texture's scaled world size.</returns>
    public UnityEngine.Vector2 GetTextureSizeWorld(int layer)
    {
        // This scales the whole sheet texture, not one frame, by the layer's camera scale.
        return Sheet.TextureSize * SpriteDatabase.Current.GetCameraSetting(layer).Scale;
    }

    #region Enumeration
    /// <summary>
    /// This throws for a type whose animation list is null.
    /// </summary>
    public List<SpriteAnimation>.Enumerator GetEnumerator() { return _animations.GetEnumerator(); }
    System.Collections.Generic.IEnumerator<SpriteAnimation> System.Collections.Generic.IEnumerable<SpriteAnimation>.GetEnumerator() { return GetEnumerator(); }
    System.Collections.IEnumerator System.Collections.IEnumerable.GetEnumerator() { return GetEnumerator(); }
    #endregion
    #region Animations
    /// <summary>
    /// Gets a SpriteAnimation from its zero-based index.
    /// </summary>
    /// <param name="index">The zero-based index of the animation to get.</param>
    /// <returns>A SpriteAnimation reference or null.</returns>
    public SpriteAnimation GetAnim(int index)
    {
        // Out-of-range indexes and types without animations give null, so the -1 from
        // GetAnimationIndex also gives null.
        return (_animations == null || index < 0 || index >= _animations.Count ? null : _animations[index]);
    }
    /// <summary>
    /// Gets a SpriteAnimation from its name.
    /// </summary>
    /// <param name="name">The name of the animation to get.</param>
    /// <returns>A SpriteAnimation reference or null.</returns>
    public SpriteAnimation GetAnim(string name)
    {
        return GetAnim(GetAnimationIndex(name));
    }
    /// <summary>
    /// Gets the zero-based index of the animation by name.
    /// </summary>
    /// <param name="name">The name of the animation.</param>
    public int GetAnimationIndex(string name)
    {
        if (_animations == null) { return -1; }

        for (int i = 0; i < _animations.Count; i++)
        {
            if (_animations[i].Name == name) { return i; }
        }
        return -1;
    }
    #endregion
    #region Save/Load
    /// <summary>
    /// Reads a SpriteType structure from a BinaryReader.
    /// </summary>
    /// <param name="reader">A BinaryReader that is attached to a valid data source.</param>
    /// <param name="sheet">The SpriteSheet associated with the SpriteType.</param>
    public void ReadBytes(BinaryReader reader, SpriteSheet sheet)
    {
        _sheet = sheet;

        _name = reader.ReadString();

        int frame = reader.ReadInt32();
        // A single-frame reference is always set here, so StaticFrame prefers it over the first
        // animation.
        _singleFrame = new SpriteFrameReference(frame, sheet);

        int animCount = reader.ReadInt32();
        _animations = _animations ?? new List<SpriteAnimation>(animCount);
        _animations.Clear();
        
        for (int i = 0; i < animCount; i++)
        {   // grab all animation references...
            int animIndex = reader.ReadInt32();
            // The indices refer to the sheet's animation list, so the sheet must read its
            // animations before its types.
            _animations.Add(_sheet.Animations[animIndex]);
        }
    }

    /// <summary>
    /// Converts the structure into an XmlNode.
    /// </summary>
    /// <returns>An XmlNode containing all of the attributes of the structure.</returns>
    public XmlNode ToXml()
    {
        XmlNode node = new XmlNode("Sprite");
        if (!String.IsNullOrEmpty(_name))
        {
            node.CreateAttribute("Name", _name);
        }
        if (_animations != null)
        {
            int count = 0;
            foreach (SpriteAnimation anim in _animations)
            {
                XmlNode animNode = new XmlNode("Animation");
                animNode.CreateAttribute("Name", anim.Name);

                node.Add(animNode);
                count++;
            }
        }
        if (!_singleFrame.IsNull)
        {
            // Named "Frame", the child ReadAnimations reads.
            XmlNode frameNode = node.CreateChild("Frame");
            frameNode.CreateAttribute("Frame", _singleFrame.Id);
        }

        return node;
    }

    /// <summary>
    /// Loads the structure from an XmlNode.
    /// </summary>
    /// <param name="node">An XmlNode structured by ToXml().</param>
    public void FromXml(XmlNode node)
    {
        if (_sheet == null)
        {
            throw new Exception("Can't read SpriteType without a sheet assigned!");
        }

        // When there is no Name attribute, the frame id is used as the name.
        _name = (!node.HasAttribute("Name") ? node.GetAttribute("Frame").CombinedValues() : node.GetAttribute("Name").CombinedValues());

        // A node with no children is one static frame; otherwise the children list the animations
        // and frames.
        if (node.Count <= 0)    // static frame...
        {
            ReadStaticFrame(node);
        }
        else                    // animation list...
        {
            ReadAnimations(node);
        }
    }

    public void ReadAnimations(XmlNode node)
    {
        _animations = _animations ?? new List<SpriteAnimation>(Mathr.Max(node.Count - 1, 0));
        _animations.Clear();

        // Animation names are stored in the sheet qualified by the type name. For a type "Blocks",
        // the entry "Destroy" is looked up as "Blocks.Destroy".
        string prefix = _name + ".";
        foreach (XmlNode child in node)
        {
            if (child.Name == "Animation")
            {
                string name = prefix + child.GetAttribute("Name").Value;
                SpriteAnimation anim = _sheet.FindSpriteAnimation(name);

                // An animation that cannot be found stops the load rather than leaving a gap in
                // the list.
                if (anim == null) { throw new Exception("Couldn't locate animation \"" + name + "\" in sheet \"" + _sheet.Id + "\"."); }

                _animations.Add(anim);
            }
            else if (child.Name == "Frame")
            {
                ReadStaticFrame(child);
            }
        }
    }
    public void ReadStaticFrame(XmlNode node)
    {
        string id = node.GetAttribute("Frame").CombinedValues();
        _singleFrame = _sheet.FindFrame(id);
        if (_singleFrame.IsNull) { throw new Exception("Unable to find frame \"" + id + "\"!"); }
    }
    #endregion
    #endregion
}
}

/*
 * Sprite quad that keeps its size and tint in its own serialized fields and pushes them into the
 * base quad, with the overridden getters returning those copies.
 */
using UnityEngine;
using Rapid.Xml;

namespace Rapid.Sprites
{
[AddComponentMenu("Rapid/Sprites/Sprite Quad Edit")]
public class SpriteQuadEdit : SpriteQuad
{
    [SerializeField, HideInInspector]
    protected Vector2 Size = Vector2.one;

    [HideInInspector, SerializeField]
    protected Color32 color = White();
    
    public override Color32 Tint
    {
        get
        {
            return color;
        }
        set
        {
            color = value;
            base.Tint = color;
        }
    }
    
    public override byte Opacity
    {
        get
        {
            return color.a;
        }
        set
        {
            color.a = value;
            // Opacity changes only the cached alpha, then writes the whole color through
            // base.Tint, so every vertex color also takes the cached RGB.
            base.Tint = color;
        }
    }

    public override Vector2 Size2
    {
        get
        {
            return Size;
        }
        set
        {
            Size = value;
            base.Size2 = value;
        }
    }

    protected override void Awake()
    {
        // base.Awake builds the mesh first, and the serialized size and color are applied on top
        // of it.
        base.Awake();

        Size2 = Size;
        Tint = color;
    }

    void OnEnabled()
    {
        Size2 = Size;
        Tint = color;
    }

    public override void EditorInitialize()
    {
        // Writes the size field directly so the quad update inside base.EditorInitialize uses the
        // serialized size.
        _size = Size;
        base.EditorInitialize();
    }

    #region Save/Load
    public override XmlNode ToXml()
    {
        XmlNode node = base.ToXml();
        node.Name = "SpriteQuadEdit";
        return node;
    }

    public override void FromXml(XmlNode node)
    {
        base.FromXml(node);
        color = Tint;
    }
    #endregion
}
}

using System;

using UnityEngine;

using Rapid;
using Rapid.Unity;
using Rapid.Xml;
using Rapid.Collections;

namespace Rapid.Sprites
{
/// <summary>
/// This is the normal in-game sprite.  It renders geometry in 3D space as a mesh.
/// </summary>
/// <remarks>
/// You can disabled the visiblity of the sprite by modifying RenderEnabled or renderer.enabled.
/// </remarks>
[ExecuteInEditMode, AddComponentMenu("Rapid/Sprites/Sprite Quad")]
public class SpriteQuad : SpriteBase, ISpriteQuad
{
    #region Members
    protected MeshFilter _meshFilter = null;
    protected Mesh _mesh = null;
    protected MeshRenderer _renderer = null;

    protected Color32[] _colors = null;
    protected Vector3[] _vertices = null;

    protected Vector2 _min = Vector2.zero;    // minimum local quad vertex (bottom-left)
    protected Vector2 _max = Vector2.zero;    // maximum local quad vertex (top-right)
    #endregion

    #region Properties
    /// <summary>
    /// Gets the MeshRenderer of the sprite.
    /// </summary>
    public override Renderer            renderer        { get { if (_renderer == null) { _renderer = this.GetOrAddComponent<MeshRenderer>(); } return _renderer; } }

    /// <summary>
    /// Gets or sets whether or not the sprite is visible.
    /// </summary>
    public override bool                RenderEnabled   { get { return _renderer.enabled; } set { _renderer.enabled = value; } }

    /// <summary>
    /// Gets whether or not the sprite is visible to any active cameras.
    /// </summary>
    public override bool                IsVisible       { get { return _renderer.isVisible; } }
    
    /// <summary>
    /// Gets the current rendered frame.
    /// </summary>
    public override SpriteFrameReference Frame      { get { return SpriteFrameReference.Null; } set { throw new NotSupportedException(); } }

    /// <summary>
    /// Gets the mesh used by the MeshFilter.
    /// </summary>
    public override Mesh                Mesh        { get { return _mesh; } }

    /// <summary>
    /// Gets the bounds of the sprite relative to the current 2D position.
    /// </summary>
    public override Aabb2               Bounds2     { get { Vector2 pos = Position2; return new Aabb2(pos+_min, pos+_max); } }

    /// <summary>
    /// Gets the current bottom-left corner of the quad in local space.
    /// </summary>
    public Vector2                      QuadMin     { get { return _min; } }

    /// <summary>
    /// Gets the current top-right corner of the quad in local space.
    /// </summary>
    public Vector2                      QuadMax     { get { return _max; } }
    
    /// <summary>
    /// Gets the size (in pixels) of the MainTexture on the assigned Material.
    /// </summary>
    public virtual Point2               SizePixels  { get { Renderer r = renderer; return (r != null && r.sharedMaterial != null && r.sharedMaterial.mainTexture != null ? r.sharedMaterial.mainTexture.GetSize() : Point2.Zero); } }

    /// <summary>
    /// Gets or sets the color tint of the sprite.
    /// </summary>
    public override Color32             Tint        { get
                                                    {
                                                        // An empty or missing color array reads as white; it
                                                        // is only filled in when AssignColors is set, so
                                                        // later writes have four entries to update.
                                                        if (_colors == null || _colors.Length == 0)
                                                        {   // no colors...have we enabled them?
                                                            if (GetFlags(SpriteFlags.AssignColors))
                                                            {   // yep...create new colors
                                                                _colors = new Color32[] { White(), White(), White(), White() };
                                                            }
                                                            else    // nope...use white constant
                                                            {
                                                                return White();
                                                            }
                                                        }

                                                        // Every vertex carries the same tint through this
                                                        // setter, so the first vertex stands for the whole
                                                        // quad.
                                                        return _colors[0];
                                                    }

                                                    set
                                                    {
                                                        // A non-null but empty array is kept as it is, and
                                                        // the loop below then writes nothing.
                                                        if (_colors == null)
                                                        {   // we'll need colors...enable my request
                                                            SetFlags(SpriteFlags.AssignColors, true);
                                                            _colors = new Color32[] { value, value, value, value };
                                                        }

                                                        for (int i = 0; i < _colors.Length; i++)
                                                        {   // copy color to each new color
                                                            _colors[i] = value;
                                                        }

                                                        // Before Setup has run there is no mesh yet; the
                                                        // colors are kept here and Setup pushes them to the
                                                        // mesh later.
                                                        if (_mesh == null) { return; }
                                                        _mesh.colors32 = _colors;
                                                    }
                                                }

    /// <summary>
    /// Gets or sets the opacity (alpha) of the sprite.
    /// </summary>
    public override byte Opacity
    {
        get
        {
            // A sprite without per-vertex colors reports full opacity.
            return (_colors == null ? (byte)255 : _colors[0].a);
        }

        set
        {
            // The color array starts as white so that setting only the alpha still leaves the
            // sprite untinted.
            if (_colors == null)
            {   // we'll need colors...enable my request
                SetFlags(SpriteFlags.AssignColors, true);
                _colors = new Color32[] { White(), White(), White(), White() };
            }

            for (int i = 0; i < _colors.Length; i++)
            {   // copy color to each new color
                // Color32 is a struct, so each element is copied, changed and written back;
                // changing the copy alone would have no effect.
                Color32 c = _colors[i];
                c.a = value;
                _colors[i] = c;
            }

            if (_mesh == null) { return; }
            _mesh.colors32 = _colors;
        }
    }
    
    /// <summary>
    /// Gets the array of individual colors (one for each vertex).
    /// </summary>
    public Color32[]                    Colors      { get { return _colors; } set { SetFlags(SpriteFlags.AssignColors, value != null); _colors = value; if (_mesh != null) { _mesh.colors32 = _colors; } } }

    #endregion

    #region Constructors

    public SpriteQuad() { }
    #endregion
    
    #region Static Methods
    /// <summary>
    /// Generates a Color32 that represents "un-modified" color (255, 255, 255, 255)
    /// </summary>
    /// <returns>An opaque Color32 structure.</returns>
    public static Color32 White()
    {
        return new Color32(255, 255, 255, 255);
    }

    /// <summary>
    /// Generates a default set of colors for a quad with each color being White().
    /// </summary>
    /// <returns>A full Color32[] with 4 array elements.</returns>
    public static Color32[] DefaultColors()
    {
        return new Color32[] { White(), White(), White(), White() };
    }

    /// <summary>
    /// Generates a default set of vertices for a quad.
    /// </summary>
    /// <returns>A Vector3[] with 4 array elements.</returns>
    public static Vector3[] DefaultVerticies()
    {
        // The order is bottom-left, top-left, top-right, bottom-right, centered on the origin. The
        // triangle index arrays and the colors both assume these four corners.
        return new Vector3[] { new Vector3(-0.5f, -0.5f, 0f), new Vector3(-0.5f, 0.5f,  0f),
                               new Vector3( 0.5f,  0.5f, 0f), new Vector3( 0.5f, -0.5f, 0f) };
    }
    #endregion

    #region Initialization
    /// <summary>
    /// Called by the internal MonoBehaviour.Awake method. 
    /// </summary>
    /// <remarks>You can override this method to perform any necessary series of actions after the base.Awake() catches.</remarks>
    protected override void Awake()
    {
        base.Awake();
        // Setup returns early when a mesh already exists, so this check and the one inside Setup
        // keep Awake from rebuilding the mesh.
        if (_meshFilter == null || _mesh == null) { Setup(); }
        UpdateQuad();
    }

    public override bool TryInitialize()
    {
        if (_meshFilter == null || _mesh == null) { Setup(); }
        UpdateQuad();
        // The result reports success only when both the filter and the mesh came out of Setup.
        return (_meshFilter != null && _mesh != null);
    }

    /// <summary>
    /// Causes the sprite to obtain any-all of its required components.
    /// </summary>
    public override void CacheComponents()
    {
        base.CacheComponents();
        _renderer = this.GetOrAddComponent<MeshRenderer>();
        _meshFilter = this.GetOrAddComponent<MeshFilter>();
    }

    /// <summary>
    /// Initializes this instance of the sprite.
    /// </summary>
    public override void Setup()
    {
        // The presence of a mesh marks the sprite as set up, so calling this again does nothing.
        if (_mesh != null) { return; }
        base.Setup();

        if (_cache == null || _renderer == null || _meshFilter == null) { CacheComponents(); }

        // In play mode, MeshFilter.mesh hands back a per-instance copy, while in the editor
        // sharedMesh is read instead so the mesh asset is not duplicated.
        Mesh originalMesh = (Application.isPlaying ? _meshFilter.mesh : _meshFilter.sharedMesh);

        _mesh = new Mesh();
        // The vertices, colors and UVs are rewritten often, so the mesh is marked dynamic.
        _mesh.MarkDynamic();

        Vector2[] uvs = null;

        Vector3[] normals = null;

        if (originalMesh != null)
        {
            _vertices = originalMesh.vertices;
            normals = originalMesh.normals;

            if (GetFlags(SpriteFlags.AssignUVs))
            {
                uvs = originalMesh.uv;
            }
        }
        // Anything other than exactly four vertices is replaced with the default unit quad,
        // because the triangles and colors depend on four corners.
        if (_vertices == null || _vertices.Length != 4) { _vertices = DefaultVerticies(); }

        _mesh.vertices = _vertices;
        _mesh.normals = (normals != null && normals.Length == 4 ? normals : QuadNormals());

        // Triangles have to be set after the vertices, since Unity checks the indices against the
        // vertex count.
        UpdateWinding();

        if (GetFlags(SpriteFlags.AssignUVs))
        {
            if (uvs == null || uvs.Length != 4)
            {
                uvs = FullUVs;
            }
        }
        else
        {
            uvs = null;
        }

        _mesh.uv = uvs;

        if (GetFlags(SpriteFlags.AssignColors))
        {
            if (_colors == null)
            {   // no colors? then give him default colors
                _colors = DefaultColors();
            }

            _mesh.colors32 = _colors;
        }
        else
        {
            // With AssignColors off, any colors held earlier are dropped so the mesh falls back to
            // the material's color.
            _colors = null;
            _mesh.colors32 = null;
        }

        if (Application.isPlaying)
        {   // dynamically assign mesh
            // In play mode the instance mesh is assigned; in the editor the shared slot is used so
            // the quad draws.
            _meshFilter.mesh = _mesh;
        }
        else
        {   // statically assign mesh (needed for rendering!)
            _meshFilter.sharedMesh = _mesh;
        }
    }

    /// <summary>
    /// Clones this into any other ICloneable.
    /// </summary>
    /// <param name="other">An ICloneable to receive this instance's values.</param>
    public override void Clone(Rapid.Unity.ICloneable other)
    {
        // Setup makes sure the mesh and components exist before the base copies values across.
        Setup();
        base.Clone(other);
    }

    /// <summary>
    /// Explicitely used by EditorSprite.
    /// </summary>
    public override void EditorInitialize()
    {
        TryInitialize();
    }
    #endregion

    #region Updating
    /// <summary>
    /// Updates any physics/game-related properties without the need for Update.
    /// </summary>
    public virtual void UpdateAnimatedProperties()
    {
        UpdateQuad();
    }
    #endregion

    /// <summary>
    /// Updates the winding of the quad
    /// </summary>
    public override void UpdateWinding()
    {
        // Throws if the mesh is null, so this may only be called after Setup has created it.
        _mesh.triangles = (ClockwiseWinding ? ClockwiseQuadTris : CounterClockwiseQuadTris);
    }

    /// <summary>
    /// Updates the shape of the quad mesh.
    /// </summary>
    public override void UpdateQuad()
    {
        if (_mesh == null) { return; }

        // A center anchor makes the quad symmetric around the local origin. For a 2x4 size, _min
        // is (-1,-2) and _max is (1,2).
        if ((_flags & SpriteFlags.AnchorImageCenter) == SpriteFlags.AnchorImageCenter)
        {
            _max = Size2*0.5f;
            _min = -_max;
        }
        else
        {
            GetAnchorOffset(_flags, _size, out _min, out _max);
        }

        // _min and _max are passed by ref and can be changed by the offset, so Bounds2 follows the
        // vertices that are finally drawn.
        AssignVertices(_vertices, _offset, ref _min, ref _max);
        _mesh.vertices = _vertices;
        // Bounds have to be recomputed after the vertices move, or culling and IsVisible would use
        // the old extents.
        _mesh.RecalculateBounds();
    }

    #region Save/Load
    /// <summary>
    /// Creates a serializable XmlNode structure for this sprite.
    /// </summary>
    /// <returns>An XmlNode structure containing all the data needed for re-creating the sprite.</returns>
    public override XmlNode ToXml()
    {
        XmlNode node = base.ToXml();
        node.Name = "SpriteQuad";

        if (renderer.sharedMaterial != null)
        {
            node.CreateAttribute("Material", renderer.sharedMaterial.name);
        }
        return node;
    }

    /// <summary>
    /// Reads the sprite values from an XmlNode structure.
    /// </summary>
    /// <param name="node">The XmlNode containing sprite values.</param>
    public override void FromXml(XmlNode node)
    {
        base.FromXml(node);
        // The loaded flags are written straight into the field, so the triangles must follow
        // their winding here.
        UpdateWinding();
        XmlAttribute att = node.TryGetAttribute("Material");
        if (att != null)
        {
            // The material is looked up by the name ToXml wrote out.
            renderer.sharedMaterial = ResourceCollector.Current.ResourceDatabase.IMaterials.Find(att.Value);
        }
    }
    #endregion
}
}

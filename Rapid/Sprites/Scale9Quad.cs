using UnityEngine;
using Rapid.Sprites;
using Rapid.Unity;
using System;
using Rapid.Xml;

namespace Rapid.Sprites
{
    /// <summary>
    /// A class to scale image quads without having to slice them in an image editor.
    /// A source image will have nine regions, but only the center region is stretched when the quad is resized.
    /// There are 16 vertex points that determine the nine quads.
    /// Behavior is set by the anchor and anchor inside settings.
    /// When looking at the texture from the front orientation, the vertex positions are as follows:
    /// 
    ///    26  27  30  31  34  35
    ///    24  25  28  29  32  33
    /// 
    ///    14  15  18  19  22  23
    ///    12  13  16  17  20  21
    /// 
    ///    2   3   6   7   10  11
    ///    0   1   4   5   8   9
    /// </summary>
    [AddComponentMenu("Rapid/Sprites/Scale 9 Quad")]
    public class Scale9Quad : MonoExtended, IObject2D, IColorable
    {
        #region Fields
        // Scale 9 instance settings.
        [SerializeField] private Scale9Grid _grid;


        // Vertex information.
        protected Color32[] _colors;
        /// <summary>
        /// Panel size in world units, including the borders.
        /// </summary>
        [SerializeField] private Vector2 _size = new Vector2(10, 10);
        [SerializeField] private RectangleAnchor2 _anchor = RectangleAnchor2.Center;
        [SerializeField] private float _z = 0;
        [SerializeField] private Color32 _tint = new Color32(255, 255, 255, 255);
        /// <summary>
        /// How much to scale the borders of the texture.
        /// Usually this should be a value of (1,1).
        /// </summary>
        [SerializeField] private Vector2 _edgeScale = Vector2.one;

        /// <summary>
        /// Offsets added to the anchored rectangle's min and max corners in world units before
        /// borders are applied.
        /// </summary>
        [SerializeField] private Vector2 _edgeExpandMin = Vector2.zero;
        [SerializeField] private Vector2 _edgeExpandMax = Vector2.zero;

        /// <summary>
        /// When set, a side anchor moves the rectangle outward by that side's border width.
        /// </summary>
        [SerializeField] private bool _anchorInside = false;
        [SerializeField] private bool _hideCenter = false;

        // Min and max for Aabb2 bounds calculations.
        private Vector2 _min = Vector2.zero;
        /// <summary>
        /// Local-space extents from the last UpdateMesh, used by Bounds2.
        /// </summary>
        private Vector2 _max = Vector2.zero;

        // Mesh information.
        protected Vector2[] _uvs = null;
        protected Vector3[] _vertices = null;
        protected MeshFilter _meshFilter = null;
        protected Mesh _mesh = null;
        protected MeshRenderer _renderer = null;

        #endregion

        #region Properties

        public Scale9Grid Grid
        {
            get { return _grid; }
            set
            {
                _grid = value;

                // A null grid is stored but leaves the material and mesh as they were.
                if (_grid == null) return;

                Renderer rend = renderer;

                // The grid's material replaces any other, as in Setup.
                if (rend != null)
                    rend.sharedMaterial = _grid.Material;

                // Another texture or other borders change the uvs as well as the vertices.
                UpdateMesh();
                UpdateUvs();
            }
        }


        /// <summary>
        /// Transforms position into world coordinates immediately, value is recalculated on every access.
        /// </summary>
        public override Aabb2 Bounds2
        {
            get
            {
                Vector2 position = Position2;

                // Update min and max with new position for calculating bounds.
                return new Aabb2(position + _min, position + _max);
            }
        }

        public Vector2 Size2
        {
            get { return _size; }
            set
            {
                _size = value;
                UpdateMesh();
            }
        }

        public float Width
        {
            get { return _size.x; }
            set
            {
                _size.x = value;
                UpdateMesh();
            }
        }

        public float Height
        {
            get { return _size.y; }
            set
            {
                _size.y = value;
                UpdateMesh();
            }
        }

        public Vector2 EdgeScale
        {
            get { return _edgeScale; }
            set
            {
                _edgeScale = value;
                UpdateMesh();
            }
        }

        /// <summary>
        /// Access to the tint color.
        /// The color is applied to each vertex.
        /// </summary>
        public Color32 Tint
        {
            // Returns the first vertex color rather than _tint, so it can differ from _tint until
            // UpdateTint runs.
            get // Default to white if colors are not initialized.
            { return (_colors == null) ? new Color32(255, 255, 255, 255) : _colors[0]; }
            set
            {
                _tint = value;
                UpdateTint();
            }
        }

        public byte Opacity
        {
            get { return (_colors == null) ? (byte)255 : _colors[0].a; }
            set
            {
                // Reads through Tint, so alpha is applied on the current vertex color's RGB.
                Color32 tint = Tint;
                tint.a = value;
                Tint = tint;
            }
        }

        public float OpacityPercent
        {
            get { return Opacity * (1f / byte.MaxValue); }
            // Input is clamped to [0, 1] and truncated; 0.5 gives 127.
            set { Opacity = (byte)(Mathr.Clamp01(value) * (byte.MaxValue)); }
        }

        #endregion

        #region Helper Functions

        /// <summary>
        /// Create an array of colors all set to the same value.
        /// </summary>
        /// <param name="size">Array size.</param>
        /// <param name="fill">Color to set each array entry to.</param>
        /// <returns>The color array.</returns>
        public static Color32[] CreateColors(int size, Color32 fill)
        {
            Color32[] colors = new Color32[size];

            for (int i = 0; i < size; i++)
                colors[i] = fill;

            return colors;
        }

        /// <summary>
        /// Create an array of vectors all set to the same value.
        /// </summary>
        /// <param name="size">Array size.</param>
        /// <param name="vector">Vector to set each array entry to.</param>
        /// <returns>The vector array.</returns>
        public static Vector3[] CreateVectors(int size, Vector3 vector)
        {
            Vector3[] vectors = new Vector3[size];

            for (int i = 0; i < size; i++)
                vectors[i] = vector;

            return vectors;
        }

        /// <summary>
        /// Create a list of triangles.
        /// Every four indices describes two triangles.
        /// </summary>
        /// <param name="quads">The number of quads.</param>
        /// <returns>The triangle array.</returns>
        public static int[] CreateQuadTriangles(int quads)
        {
            // Six indices per quad: two triangles over four vertices.
            int[] triangles = new int[quads * 6];

            // Starting offset.
            int offset = 0;
            int index = 0;

            for (int i = 0; i < quads; i++)
            {
                // First triangle: 0, 2, 1.
                triangles[index++] = offset;
                triangles[index++] = offset + 2;
                triangles[index++] = offset + 1;

                // Second triangle: 1, 2, 3.
                triangles[index++] = offset + 1;
                triangles[index++] = offset + 2;
                triangles[index++] = offset + 3;

                // Each quad owns four vertices, so indices never share vertices between quads.
                offset += 4;
            }

            return triangles;
        }

        #endregion

        #region MonoBehaviour Functions

        protected override void Awake()
        {
            base.Awake();

            // Builds the mesh arrays before any property setter can update them.
            Setup();
        }

        private void Start()
        {
            UpdateMesh();
            UpdateUvs();
            UpdateTint();
        }
        #endregion

        #region Functions

        public void Flip()
        {
            // Only changes the anchor; the mesh keeps its shape until UpdateMesh runs.
            _anchor = AnchorHelper.GetFlippedHorizontal(_anchor);
        }

        /// <summary>
        /// Update the color value to be set on the mesh.
        /// Prefer setting the Tint property, which calls this function.
        /// </summary>
        public void UpdateTint()
        {
            // Rebuild when the color array does not match the vertex count, so the loop below
            // fills a full-length array.
            if (_mesh == null || _colors == null || _colors.Length != _vertices.Length) Setup();

            for (int i = 0; i < _colors.Length; ++i)
                _colors[i] = _tint;

            _mesh.colors32 = _colors;
        }

        /// <summary>
        /// Update the uv values to be set on the mesh.
        /// Assumes a texture with square pixels.
        /// </summary>
        public void UpdateUvs()
        {
            // Without a texture there is no pixel size to convert borders, so uvs are left as they
            // are.
            if (_grid == null || _grid.Texture == null) return;
            if (_mesh == null) Setup();

            // Size of one texel in uvs; a 64 pixel wide texture gives 1/64.
            float u = 1f / _grid.Texture.width;
            float v = 1f / _grid.Texture.height;

            float uLeft = 0;
            float uRight = 1;
            float vBottom = 0;
            float vTop = 1;

            float uBorderA = _grid.Borders.xMin * u;
            float uBorderB = _grid.Borders.xMax * u;
            float vBorderA = _grid.Borders.yMin * v;
            float vBorderB = _grid.Borders.yMax * v;

            // Inner uv lines: a 64 wide texture with left border 8 and right border 16 gives
            // uInnerLeft 0.125 and uInnerRight 0.75.
            float uInnerLeft = uLeft + uBorderA;
            float uInnerRight = uRight - uBorderB;
            // If opposite borders sum past the texture size these cross and the center samples
            // reversed.
            float vInnerBottom = vBottom + vBorderA;
            float vInnerTop = vTop - vBorderB;

            // Bottom-left quad.
            _uvs[0] = new Vector2(uLeft, vBottom);
            _uvs[1] = new Vector2(uInnerLeft, vBottom);
            _uvs[2] = new Vector2(uLeft, vInnerBottom);
            _uvs[3] = new Vector2(uInnerLeft, vInnerBottom);

            // Bottom-middle quad.
            _uvs[4] = new Vector2(uInnerLeft, vBottom);
            _uvs[5] = new Vector2(uInnerRight, vBottom);
            _uvs[6] = new Vector2(uInnerLeft, vInnerBottom);
            _uvs[7] = new Vector2(uInnerRight, vInnerBottom);

            // Bottom-right quad.
            _uvs[8] = new Vector2(uInnerRight, vBottom);
            _uvs[9] = new Vector2(uRight, vBottom);
            _uvs[10] = new Vector2(uInnerRight, vInnerBottom);
            _uvs[11] = new Vector2(uRight, vInnerBottom);

            // Middle-left quad.
            _uvs[12] = new Vector2(uLeft, vInnerBottom);
            _uvs[13] = new Vector2(uInnerLeft, vInnerBottom);
            _uvs[14] = new Vector2(uLeft, vInnerTop);
            _uvs[15] = new Vector2(uInnerLeft, vInnerTop);

            // Center quad.
            _uvs[16] = new Vector2(uInnerLeft, vInnerBottom);
            _uvs[17] = new Vector2(uInnerRight, vInnerBottom);
            _uvs[18] = new Vector2(uInnerLeft, vInnerTop);
            _uvs[19] = new Vector2(uInnerRight, vInnerTop);

            // Middle-right quad.
            _uvs[20] = new Vector2(uInnerRight, vInnerBottom);
            _uvs[21] = new Vector2(uRight, vInnerBottom);
            _uvs[22] = new Vector2(uInnerRight, vInnerTop);
            _uvs[23] = new Vector2(uRight, vInnerTop);

            // Top-left quad.
            _uvs[24] = new Vector2(uLeft, vInnerTop);
            _uvs[25] = new Vector2(uInnerLeft, vInnerTop);
            _uvs[26] = new Vector2(uLeft, vTop);
            _uvs[27] = new Vector2(uInnerLeft, vTop);

            // Top-middle quad.
            _uvs[28] = new Vector2(uInnerLeft, vInnerTop);
            _uvs[29] = new Vector2(uInnerRight, vInnerTop);
            _uvs[30] = new Vector2(uInnerLeft, vTop);
            _uvs[31] = new Vector2(uInnerRight, vTop);

            // Top-right quad.
            _uvs[32] = new Vector2(uInnerRight, vInnerTop);
            _uvs[33] = new Vector2(uRight, vInnerTop);
            _uvs[34] = new Vector2(uInnerRight, vTop);
            _uvs[35] = new Vector2(uRight, vTop);

            _mesh.uv = _uvs;
        }

        /// <summary>
        /// Rebuilds the 36 vertices so corners keep border size in world units while the center
        /// stretches.
        /// </summary>
        public void UpdateMesh()
        {
            // Without a grid the border sizes are unknown, so the mesh stays as it is.
            if (_grid == null) return;
            if (_mesh == null) Setup();

            // Get the predicted size of the sliced sprite.
            Vector2 size = _size;

            // Get the rectangle's min and max around the origin from the anchor.
            Vector2 center = Vector2.zero;
            float xMin, xMax, yMin, yMax;
            AnchorHelper.GetRectMinMax(_anchor, center.x, center.y, size.x, size.y, out xMin, out xMax, out yMin, out yMax);

            xMin += _edgeExpandMin.x;
            yMin += _edgeExpandMin.y;

            xMax += _edgeExpandMax.x;
            yMax += _edgeExpandMax.y;

            // So that scale 9 slicing only happens in world units, determine how much to shrink the quad by.
            float pixelsToUnits = 1;

            if (SpriteDatabase.Current != null)
            {
                SpriteCameraSetting cameraSetting = SpriteDatabase.Current.GetCameraSetting(Layer);

                if (cameraSetting != null)
                {
                    pixelsToUnits = cameraSetting.Scale;
                }
            }

            // Convert the 9-grid borders from pixels to world units.
            float xBorderA = _grid.Borders.xMin * pixelsToUnits * _edgeScale.x;
            float xBorderB = _grid.Borders.xMax * pixelsToUnits * _edgeScale.x;
            float yBorderA = _grid.Borders.yMin * pixelsToUnits * _edgeScale.y;
            float yBorderB = _grid.Borders.yMax * pixelsToUnits * _edgeScale.y;

            if (_anchorInside)
            {
                // Position the quad on the left anchor instead of being centered.
                if (AnchorHelper.IsLeft(_anchor))
                {
                    xMin -= xBorderA;
                    xMax -= xBorderA;
                }
                // Position the quad on the right anchor instead of being centered.
                else if (AnchorHelper.IsRight(_anchor))
                {
                    xMin += xBorderB;
                    xMax += xBorderB;
                }

                // Position the quad on the bottom anchor instead of being centered.
                if (AnchorHelper.IsBottom(_anchor))
                {
                    yMin -= yBorderA;
                    yMax -= yBorderA;
                }
                // Position the quad on the top anchor instead of being centered.
                else if (AnchorHelper.IsTop(_anchor))
                {
                    yMin += yBorderB;
                    yMax += yBorderB;
                }
            }

            // Calculate middle sections.
            float centerXMin = xMin + xBorderA;
            float centerXMax = xMax - xBorderB;
            float centerYMin = yMin + yBorderA;
            float centerYMax = yMax - yBorderB;

            // Reform the other corners using the new centers, but then with additional borders.
            xMin = centerXMin - xBorderA;
            xMax = centerXMax + xBorderB;
            yMin = centerYMin - yBorderA;
            yMax = centerYMax + yBorderB;

            // Update min and max for calculating bounds.
            _min.x = xMin;
            _min.y = yMin;
            _max.x = xMax;
            _max.y = yMax;

            // Build the vertex array. Refer to the xml doc to see which vertex is where.
            // Bottom-left quad.
            _vertices[0] = new Vector3(xMin, yMin, _z);
            _vertices[1] = new Vector3(centerXMin, yMin, _z);
            _vertices[2] = new Vector3(xMin, centerYMin, _z);
            _vertices[3] = new Vector3(centerXMin, centerYMin, _z);

            // Bottom-middle quad.
            _vertices[4] = new Vector3(centerXMin, yMin, _z);
            _vertices[5] = new Vector3(centerXMax, yMin, _z);
            _vertices[6] = new Vector3(centerXMin, centerYMin, _z);
            _vertices[7] = new Vector3(centerXMax, centerYMin, _z);

            // Bottom-right quad.
            _vertices[8] = new Vector3(centerXMax, yMin, _z);
            _vertices[9] = new Vector3(xMax, yMin, _z);
            _vertices[10] = new Vector3(centerXMax, centerYMin, _z);
            _vertices[11] = new Vector3(xMax, centerYMin, _z);

            // Middle-left quad.
            _vertices[12] = new Vector3(xMin, centerYMin, _z);
            _vertices[13] = new Vector3(centerXMin, centerYMin, _z);
            _vertices[14] = new Vector3(xMin, centerYMax, _z);
            _vertices[15] = new Vector3(centerXMin, centerYMax, _z);

            // Center quad.
            if (_hideCenter)
            {
                // A hacky way to hide the center quad by setting vertices to the same position.
                _vertices[16] = new Vector3(centerXMin, centerYMin, _z);
                _vertices[17] = new Vector3(centerXMin, centerYMin, _z);
                _vertices[18] = new Vector3(centerXMin, centerYMin, _z);
                _vertices[19] = new Vector3(centerXMin, centerYMin, _z);
            }
            else
            {
                _vertices[16] = new Vector3(centerXMin, centerYMin, _z);
                _vertices[17] = new Vector3(centerXMax, centerYMin, _z);
                _vertices[18] = new Vector3(centerXMin, centerYMax, _z);
                _vertices[19] = new Vector3(centerXMax, centerYMax, _z);
            }

            // Middle-right quad.
            _vertices[20] = new Vector3(centerXMax, centerYMin, _z);
            _vertices[21] = new Vector3(xMax, centerYMin, _z);
            _vertices[22] = new Vector3(centerXMax, centerYMax, _z);
            _vertices[23] = new Vector3(xMax, centerYMax, _z);

            // Top-left quad.
            _vertices[24] = new Vector3(xMin, centerYMax, _z);
            _vertices[25] = new Vector3(centerXMin, centerYMax, _z);
            _vertices[26] = new Vector3(xMin, yMax, _z);
            _vertices[27] = new Vector3(centerXMin, yMax, _z);

            // Top-middle quad.
            _vertices[28] = new Vector3(centerXMin, centerYMax, _z);
            _vertices[29] = new Vector3(centerXMax, centerYMax, _z);
            _vertices[30] = new Vector3(centerXMin, yMax, _z);
            _vertices[31] = new Vector3(centerXMax, yMax, _z);

            // Top-right quad.
            _vertices[32] = new Vector3(centerXMax, centerYMax, _z);
            _vertices[33] = new Vector3(xMax, centerYMax, _z);
            _vertices[34] = new Vector3(centerXMax, yMax, _z);
            _vertices[35] = new Vector3(xMax, yMax, _z);

            _mesh.vertices = _vertices;

            // Bounds change with size and anchor, so culling needs them recalculated.
            _mesh.RecalculateBounds();
        }

        public override void CacheComponents()
        {
            base.CacheComponents();
            _renderer = this.GetOrAddComponent<MeshRenderer>();
            _meshFilter = this.GetOrAddComponent<MeshFilter>();
        }

        /// <summary>
        /// Initializes the mesh renderer's vertices, uvs, normals, tint, and triangles.
        /// </summary>
        public void Setup()
        {
            // Ensure components are cached.
            if (_cache == null) CacheComponents();

            // Set material.
            if (_grid != null)
            {
                Renderer rend = renderer;

                if (rend != null)
                {
                    rend.sharedMaterial = _grid.Material;
                }
            }

            // Mesh filter was cached in CacheComponents().
            Mesh originalMesh;

            // Get the pre-existing mesh if one has been set.
            if (Application.isPlaying)
                originalMesh = _meshFilter.mesh;
            else
                originalMesh = _meshFilter.sharedMesh;

            // If a mesh has been set, initialize to these settings.
            _mesh = new Mesh();
            _mesh.MarkDynamic();

            if (originalMesh != null)
            {
                // Keeps existing vertices when loading a mesh, but only if it has exactly 36, per
                // the check below.
                _mesh.vertices = _vertices = originalMesh.vertices;
                _mesh.normals = originalMesh.normals;
                _mesh.uv = originalMesh.uv;
            }

            // Initialize vertices.
            if (_vertices == null || _vertices.Length != 36)
                _vertices = new Vector3[36];
            // Vertices are assigned before normals, uvs and colors, since Unity requires those to
            // match the vertex count.
            _mesh.vertices = _vertices;

            // Initialize normals.
            if (_mesh.normals == null || _mesh.normals.Length != _vertices.Length)
                _mesh.normals = CreateVectors(_vertices.Length, -Vector3.forward);

            // Initialize uvs.
            if (_uvs == null || _uvs.Length != _vertices.Length)
                _uvs = new Vector2[_vertices.Length];

            // Initialize colors.
            if (_colors == null || _colors.Length != _vertices.Length)
                _colors = CreateColors(_vertices.Length, _tint);

            _mesh.colors32 = _colors;

            // Initialize triangles.
            _mesh.triangles = CreateQuadTriangles(9);

            if (Application.isPlaying)
            {
                _meshFilter.mesh = _mesh;
            }
            else
            {
                _meshFilter.sharedMesh = _mesh;
            }
        }
        #endregion
    }
}

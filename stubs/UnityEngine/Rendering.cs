// Stand-in for the Unity engine (not the engine): only what the game's code calls.
using System;

namespace UnityEngine
{
    /// <summary>Nothing is drawn: a renderer holds its materials and computes its world bounds.</summary>
    public class Renderer : Component
    {
        Material _material;

        public bool enabled = true;
        public Material sharedMaterial;
        public bool castShadows = true;
        public bool receiveShadows = true;

        /// <summary>As the engine does: the first read makes this renderer's own copy of sharedMaterial.</summary>
        public Material material
        {
            get
            {
                if (_material == null && sharedMaterial != null)
                {
                    _material = new Material(sharedMaterial);
                    _material.name = sharedMaterial.name + " (Instance)";
                    sharedMaterial = _material;
                }
                return _material;
            }
            set
            {
                _material = value;
                sharedMaterial = value;
            }
        }

        /// <summary>World axis-aligned box of the local bounds through the transform.</summary>
        public Bounds bounds
        {
            get
            {
                Bounds local;
                if (!TryGetLocalBounds(out local))
                    return new Bounds(transform.position, Vector3.zero);
                return WorldBounds(transform, local);
            }
        }

        /// <summary>Enabled on an active object and inside the view of a camera.</summary>
        public bool isVisible
        {
            // Worked out afresh on each read from the cameras' views. In Unity the value comes
            // from the last rendering and is also true when the object is drawn only for shadows
            // or by the Scene view camera.
            get
            {
                if (!enabled || !gameObject.activeInHierarchy)
                    return false;
                Bounds b = bounds;
                foreach (Camera c in Camera.allCameras)
                {
                    if ((c.cullingMask & (1 << gameObject.layer)) != 0 && InView(c, b))
                        return true;
                }
                return false;
            }
        }

        internal virtual bool TryGetLocalBounds(out Bounds local)
        {
            local = default(Bounds);
            return false;
        }

        static bool InView(Camera c, Bounds b)
        {
            Vector3 lo = b.min, hi = b.max;
            float minX = float.MaxValue, minY = float.MaxValue, maxX = float.MinValue, maxY = float.MinValue, maxZ = float.MinValue;
            for (int i = 0; i < 8; i++)
            {
                Vector3 v = c.WorldToViewportPoint(new Vector3((i & 1) == 0 ? lo.x : hi.x, (i & 2) == 0 ? lo.y : hi.y, (i & 4) == 0 ? lo.z : hi.z));
                minX = Math.Min(minX, v.x); maxX = Math.Max(maxX, v.x);
                minY = Math.Min(minY, v.y); maxY = Math.Max(maxY, v.y);
                maxZ = Math.Max(maxZ, v.z);
            }
            // The box counts as in view when the rectangle its eight corners span on screen
            // overlaps 0..1 and some corner lies past the near plane; unlike Unity's culling, the
            // far clip plane is never tested.
            return maxX >= 0f && minX <= 1f && maxY >= 0f && minY <= 1f && maxZ >= c.nearClipPlane;
        }

        /// <summary>World axis-aligned box around the eight corners of a local box.</summary>
        internal static Bounds WorldBounds(Transform t, Bounds local)
        {
            Vector3 lo = local.min, hi = local.max;
            Bounds result = new Bounds(t.TransformPoint(lo), Vector3.zero);
            for (int i = 1; i < 8; i++)
                result.Encapsulate(t.TransformPoint(new Vector3((i & 1) == 0 ? lo.x : hi.x, (i & 2) == 0 ? lo.y : hi.y, (i & 4) == 0 ? lo.z : hi.z)));
            return result;
        }
    }

    public class MeshRenderer : Renderer
    {
        internal override bool TryGetLocalBounds(out Bounds local)
        {
            MeshFilter filter = GetComponent<MeshFilter>();
            Mesh mesh = filter != null ? filter.sharedMesh : null;
            if (mesh == null)
            {
                TextMesh text = GetComponent<TextMesh>();
                if (text != null)
                {
                    local = text.LocalBounds();
                    return true;
                }
            }
            local = mesh != null ? mesh.bounds : default(Bounds);
            return mesh != null;
        }
    }

    public class SkinnedMeshRenderer : Renderer
    {
        public Mesh sharedMesh;
        public Transform[] bones;

        internal override bool TryGetLocalBounds(out Bounds local)
        {
            local = sharedMesh != null ? sharedMesh.bounds : default(Bounds);
            return sharedMesh != null;
        }
    }

    public class SpriteRenderer : Renderer
    {
        public Sprite sprite;
        public Color color = Color.white;

        internal override bool TryGetLocalBounds(out Bounds local)
        {
            local = sprite != null ? sprite.bounds : default(Bounds);
            return sprite != null;
        }
    }

    /// <summary>A texture region; bounds in local units from its rect and pixelsToUnits.</summary>
    public class Sprite : Object
    {
        public Texture2D texture { get; private set; }
        public Rect rect { get; private set; }
        public Bounds bounds { get; private set; }

        public static Sprite Create(Texture2D texture, Rect rect, Vector2 pivot, float pixelsToUnits = 100f)
        {
            var size = new Vector3(rect.width / pixelsToUnits, rect.height / pixelsToUnits, 0f);
            var center = new Vector3((0.5f - pivot.x) * size.x, (0.5f - pivot.y) * size.y, 0f);
            return new Sprite { texture = texture, rect = rect, bounds = new Bounds(center, size) };
        }
    }

    public class MeshFilter : Component
    {
        Mesh _mesh;

        public Mesh sharedMesh;

        /// <summary>As the engine does: the first read makes this filter's own copy of sharedMesh.</summary>
        public Mesh mesh
        {
            get
            {
                if (_mesh == null && sharedMesh != null)
                {
                    // The copy keeps the source mesh's name, whereas Unity names its per-filter
                    // copy with " Instance" appended.
                    _mesh = sharedMesh.Copy();
                    sharedMesh = _mesh;
                }
                return _mesh;
            }
            set
            {
                _mesh = value;
                sharedMesh = value;
            }
        }
    }

    public struct BoneWeight
    {
        public float weight0;
        public int boneIndex0;
    }

    /// <summary>Vertex data held as given; bounds recalculated from the vertices.</summary>
    public class Mesh : Object
    {
        Vector3[] _vertices = new Vector3[0];

        public Vector2[] uv = new Vector2[0];
        public Vector3[] normals = new Vector3[0];
        public Color32[] colors32 = new Color32[0];
        public int[] triangles = new int[0];
        public BoneWeight[] boneWeights = new BoneWeight[0];
        public Matrix4x4[] bindposes = new Matrix4x4[0];
        public Bounds bounds;

        /// <summary>Assigning vertices recalculates the bounds, as the engine does.</summary>
        public Vector3[] vertices
        {
            get { return (Vector3[])_vertices.Clone(); }
            set
            {
                _vertices = value ?? new Vector3[0];
                RecalculateBounds();
            }
        }

        public int vertexCount { get { return _vertices.Length; } }

        public void RecalculateBounds()
        {
            if (_vertices.Length == 0)
            {
                bounds = default(Bounds);
                return;
            }
            var b = new Bounds(_vertices[0], Vector3.zero);
            for (int i = 1; i < _vertices.Length; i++)
                b.Encapsulate(_vertices[i]);
            bounds = b;
        }

        public void Clear()
        {
            _vertices = new Vector3[0];
            uv = new Vector2[0];
            normals = new Vector3[0];
            colors32 = new Color32[0];
            triangles = new int[0];
            boneWeights = new BoneWeight[0];
            bounds = default(Bounds);
        }

        /// <summary>
        /// Empty here; in Unity it only hints to the renderer that the mesh will be updated often,
        /// so nothing else differs.
        /// </summary>
        public void MarkDynamic()
        {
        }

        internal Mesh Copy()
        {
            return new Mesh
            {
                name = name,
                _vertices = (Vector3[])_vertices.Clone(),
                uv = (Vector2[])uv.Clone(),
                normals = (Vector3[])normals.Clone(),
                colors32 = (Color32[])colors32.Clone(),
                triangles = (int[])triangles.Clone(),
                boneWeights = (BoneWeight[])boneWeights.Clone(),
                bindposes = (Matrix4x4[])bindposes.Clone(),
                bounds = bounds
            };
        }
    }

    public class Shader : Object
    {
        public static Shader Find(string name)
        {
            // Gives a new shader for any name, unlike Unity, which returns null when no shader of
            // that name is found.
            return new Shader { name = name };
        }
    }

    /// <summary>Named colours and textures; "_Color" and "_MainTex" back color and mainTexture.</summary>
    public class Material : Object
    {
        readonly System.Collections.Generic.Dictionary<string, Color> _colors = new System.Collections.Generic.Dictionary<string, Color>();
        readonly System.Collections.Generic.Dictionary<string, Texture> _textures = new System.Collections.Generic.Dictionary<string, Texture>();

        public Shader shader;

        public Material(Shader shader)
        {
            this.shader = shader;
            name = shader != null ? shader.name : string.Empty;
        }

        public Material(Material source)
        {
            shader = source.shader;
            name = source.name;
            foreach (var kv in source._colors)
                _colors[kv.Key] = kv.Value;
            foreach (var kv in source._textures)
                _textures[kv.Key] = kv.Value;
        }

        public Color color
        {
            get { return GetColor("_Color"); }
            set { SetColor("_Color", value); }
        }

        public Texture mainTexture
        {
            get { return GetTexture("_MainTex"); }
            set { SetTexture("_MainTex", value); }
        }

        /// <summary>
        /// Fixed at 1 in this stub; Unity returns the number of passes in the material's shader.
        /// </summary>
        public int passCount { get { return 1; } }

        public Color GetColor(string propertyName)
        {
            Color c;
            return _colors.TryGetValue(propertyName, out c) ? c : Color.white;
        }

        public void SetColor(string propertyName, Color color)
        {
            _colors[propertyName] = color;
        }

        public Texture GetTexture(string propertyName)
        {
            Texture t;
            return _textures.TryGetValue(propertyName, out t) ? t : null;
        }

        public void SetTexture(string propertyName, Texture texture)
        {
            _textures[propertyName] = texture;
        }

        /// <summary>Nothing is drawn by the stand-in.</summary>
        public bool SetPass(int pass)
        {
            // Always true here, while Unity's SetPass activates the pass for GL drawing and
            // returns false when nothing should be rendered with it.
            return true;
        }
    }

    /// <summary>Immediate-mode drawing: nothing is drawn by the stand-in; each vertex is recorded in Host.Drawn.</summary>
    public static class GL
    {
        public const int TRIANGLES = 4;
        public const int QUADS = 7;
        public const int LINES = 1;

        static int s_mode = LINES;
        static Color s_color = UnityEngine.Color.white;

        public static void Begin(int mode)
        {
            s_mode = mode;
        }

        public static void End()
        {
        }

        public static void Color(Color c)
        {
            s_color = c;
        }

        public static void Vertex(Vector3 v)
        {
            Host.Draw(s_mode, v, s_color);
        }

        public static void Vertex3(float x, float y, float z)
        {
            Vertex(new Vector3(x, y, z));
        }
    }
}

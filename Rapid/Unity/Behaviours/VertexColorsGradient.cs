using UnityEngine;
using Rapid.Xml;

namespace Rapid.Unity.Behaviours
    {
    /// <summary>
    /// This behaviour is useful for giving vertex colors to a shared, modifiable mesh.
    /// This is useful, for example, for changing the color of a single word in a text mesh
    /// while preserving the other words.
    /// </summary>
    [ExecuteInEditMode]
    [AddComponentMenu("Rapid/Dynamic/Vertex Colors Gradient")]
    public class VertexColorsGradient : RapidBehaviour, IMultiColorable
        {
        #region Fields
        protected Color32[] _colors = null;
        protected Vector3[] _vertices = null;
        protected float[] _verticesLerps = null;
        protected MeshFilter _meshFilter = null;

        [SerializeField] protected Color32 startColor = Color.white;
        [SerializeField] protected Color32 endColor = Color.white;
        [SerializeField] protected float angle = 0f;
        #endregion

        #region - - - Interface Properties - - -
        /// <summary>
        /// The mesh being modified at run-time. Creates a new one if one has not yet been
        /// assigned.
        /// </summary>
        public Mesh SharedMesh
        {
        get
            {
            if (_meshFilter.sharedMesh == null)
                {
                _meshFilter.sharedMesh = new Mesh();
                }
            return _meshFilter.sharedMesh;
            }
        }
        /// <summary>
        /// vertex color 
        /// </summary>
        public Color32 Tint
        {
        // Tint reads and writes only the start colour.
        get
            {
            return startColor;
            }
        set
            {
            startColor = value;
            UpdateColors();
            }
        }
        /// <summary>
        /// Get the offset color per vertex.
        /// </summary>
        public Color32[] Colors
        {
        get{ return SharedMesh.colors32; }
        }
        /// <summary>
        /// The maximum number of tints supported
        /// </summary>
        public int MaxTints
        {
        get{ return 2; }
        }
        #endregion

        #region - - - Internal - - -
        public Color32 GetTint (int index)
            {
            switch( index )
                {
                case 0: return startColor;
                case 1: return endColor;
                }
            // Indices other than 0 and 1 read as opaque white.
            return new Color32(255, 255, 255, 255);
            }

        public void SetTint (int index, Color32 color)
            {
            switch( index )
                {
                case 0:
                    startColor = color;
                    break;
                case 1:
                    endColor = color;
                    break;
                }
            // Colours are rebuilt even when the index matched neither tint.
            UpdateColors();
            }

        public override void CacheComponents ()
            {
            base.CacheComponents();

            _meshFilter = GetComponent<MeshFilter>();

            // Flags the mesh for frequent updates, since its colours are rewritten.
            SharedMesh.MarkDynamic();
            // Empty meshes are skipped here. UpdateColors also returns early for them after sizing
            // the array to zero.
            if( SharedMesh.vertexCount > 0 )
                UpdateColors();
            }

        protected override void Awake ()
            {
            base.Awake();
            UpdateColors();
            }

        protected virtual void Start ()
            {
            if( _meshFilter == null )
                CacheComponents();
            UpdateColors();
            }

        protected void UpdateColors ()
            {
            var mesh = SharedMesh;
            mesh.MarkDynamic();
            if( _colors == null || _colors.Length != mesh.vertexCount )
                _colors = new Color32[mesh.vertexCount];
            if( mesh.vertexCount <= 0 )
                return;

            // Vertices are rotated by angle degrees about Z, and the gradient runs along the
            // rotated Y. At 90 degrees the rotated Y equals the original X, so the gradient runs
            // horizontally.
            Quaternion rotation = Quaternion.Euler(new Vector3(0f, 0f, angle));
            // Vertex positions are re-read only when the vertex count changes.
            if( _vertices == null || _vertices.Length != mesh.vertexCount )
                _vertices = mesh.vertices;
            if( _verticesLerps == null || _verticesLerps.Length != _vertices.Length )
                _verticesLerps = new float[_vertices.Length];

            Vector3 rotVec;
            // The extremes start at opposite limits so the first vertex sets both.
            float min = float.MaxValue; float max = float.MinValue;
            for( int i = 0; i < _vertices.Length; i++ )
                {
                rotVec = rotation * _vertices[i];
                if( rotVec.y < min )
                    min = rotVec.y;
                if( rotVec.y > max )
                    max = rotVec.y;
                }

            // Each vertex gets 0 at the lowest rotated Y and 1 at the highest. With Y ranging from
            // -1 to 3, a vertex at 0 gets 0.25. A flat mesh gets 0 (the start colour) throughout.
            float oneOverLen = max > min ? 1f / (max - min) : 0f;
            for( int i = 0; i < _vertices.Length; i++ )
                {
                rotVec = rotation * _vertices[i];
                _verticesLerps[i] = (rotVec.y - min) * oneOverLen;
                }

            for( int i = 0; i < _colors.Length; i++ )
                {
                _colors[i] = _verticesLerps[i].Lerp(startColor, endColor);
                }

            mesh.colors32 = _colors;
            }

        protected void ChangeColor()
            {
            // Recaches when the filter is missing or the colour array is empty.
            if ((_meshFilter == null) || _colors.Length <= 0)
                {
                CacheComponents();
                }

            // Only the first vertex is compared against the start colour.
            if (_colors.Length <= 0 || false == _colors[0].Equals(startColor))
                {
                UpdateColors();
                }
            }
        #endregion

        public void OnDrawGizmosSelected ()
            {
            ChangeColor();
            }
        }
    }

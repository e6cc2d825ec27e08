using System;
using UnityEngine;

namespace Rapid.Unity.Behaviours
    {
    /// <summary>
    /// This behaviour is useful for giving vertex colors to a shared, modifiable mesh.
    /// This is useful, for example, for changing the color of a single word in a text mesh
    /// while preserving the other words.
    /// </summary>
    [ExecuteInEditMode]
    [AddComponentMenu("Rapid/Dynamic/Vertex Colors")]
    public class VertexColors : RapidBehaviour, IColorable
        {
        #region Fields
        protected Color32[] _colors;
        protected MeshFilter _meshFilter;

        [SerializeField] protected Color32 tint = Color.white;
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
            // Assigns a new empty mesh when none exists, so later calls reuse that same instance.
            if( _meshFilter.sharedMesh == null )
                _meshFilter.sharedMesh = new Mesh();
            return _meshFilter.sharedMesh;
            }
        }
        /// <summary>
        /// vertex color 
        /// </summary>
        public Color32 Tint
        {
            get
            {
                return tint;
            }
            set
            {
                tint = value;
                UpdateColors();
            }
        }
        /// <summary>
        /// vertex color alpha
        /// </summary>
        public byte Opacity
        {
            get
            {
                return tint.a;
            }
            set
            {
                tint.a = value;
                UpdateColors();
            }
        }
        /// <summary>
        /// Opacity in percent
        /// </summary>
        public float OpacityPercent
        {
            get
            {
                return Opacity * (1f / 255f);
            }
            set
            {
                // Input is clamped to 0..1 and truncated to a byte. For example, 0.5 gives 127,
                // which reads back as about 0.498.
                Opacity = (byte)(Mathr.Clamp01(value) * 255);
            }
        }
        #endregion

        #region - - - Internal - - -
        public override void CacheComponents ()
            {
            base.CacheComponents();

            _meshFilter = GetComponent<MeshFilter>();
            // The array is rebuilt only when its size differs from the vertex count.
            if (null == _colors || _colors.Length != SharedMesh.vertexCount)
                _colors = new Color32[SharedMesh.vertexCount];
            }

        protected virtual void Start ()
            {
            // Caches components on demand when the filter has not been found yet.
            if (_meshFilter == null)
                CacheComponents();
            UpdateColors();
            }

        protected void UpdateColors ()
            {
            if ((null == _colors) || _colors.Length != SharedMesh.vertexCount)
                {
                _colors = new Color32[SharedMesh.vertexCount];
                }
            // Every vertex gets the same tint.
            for (int i = 0; i < _colors.Length; i++)
                {
                _colors[i] = tint;
                }

            // Colours are written to the shared mesh, so every filter using that mesh shows them.
            SharedMesh.colors32 = _colors;
            }

        protected void ChangeColor()
        {
            if (_meshFilter == null)
                CacheComponents();

            // Only the first vertex is compared, and a mismatch there (or an empty array) triggers
            // a full rewrite.
            if (_colors.Length <= 0 || false == _colors[0].Equals(tint))
            {
                UpdateColors();
            }
        }
        #endregion

        /// <summary>
        /// Selecting the object in the editor reapplies a changed tint, since the component also
        /// runs in edit mode.
        /// </summary>
        public void OnDrawGizmosSelected()
        {
            ChangeColor();
        }
    }
    }

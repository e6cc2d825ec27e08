/*
 * Draws many sprite instances with one SkinnedMeshRenderer. Each shown SpriteMultiInstance is a
 * child GameObject whose transform serves as a bone, and its quad's four vertices are bound wholly
 * to that bone, so moving an instance moves its quad without rewriting vertex data. Awake runs
 * Initialize, which looks up the sprite type, creates defaultInstances instances and builds the
 * mesh once. Afterwards instances only raise flags, and LateUpdate applies them in a fixed order:
 * a rebuild reallocates and refills the buffers, then vertex, UV and colour uploads follow as
 * flagged. The buffers hold shown instances only, packed in instance-array order.
 */
using UnityEngine;
using Rapid;
using Rapid.Unity;

namespace Rapid.Sprites
{
    [AddComponentMenu("Rapid/Sprites/Sprite Multi Renderer")]
    public class SpriteMultiRenderer : MonoExtended
    {
        protected SpriteMultiInstance[] _instances = null;
        protected SpriteType _spriteType = null;

        public int defaultInstances = 16;
        /// <summary>
        /// Tint each instance takes in SetParent.
        /// </summary>
        public Color32 defaultColor = Color.white;


        [SerializeField]
        protected bool autoParent = true;

        [SerializeField]
        protected bool autoShow = true;

        [SerializeField]
        string spriteTypeID = "undefined";
        /// <summary>
        /// bones and bindPoses hold one entry per shown instance; the other buffers hold four
        /// vertices or six indices per shown instance. CheckVisible reallocates them all.
        /// </summary>
        protected Transform[] bones = new Transform[0];
        protected BoneWeight[] boneWeights = new BoneWeight[0];
        protected Matrix4x4[] bindPoses = new Matrix4x4[0];
        protected Vector3[] vertices = new Vector3[0];
        protected int[] triIndices = new int[0];
        protected Vector2[] UVs = new Vector2[0];
        protected Color32[] colors = new Color32[0];

        protected SkinnedMeshRenderer _skinMeshRenderer = null;
        protected Mesh _mesh = null;
        /// <summary>
        /// Shown instances counted at the last rebuild; it sizes the buffers above.
        /// </summary>
        protected int _visibleCount = 0;

        /// <summary>
        /// The change flags start true, so the first LateUpdate rebuilds and uploads even when
        /// nothing was flagged.
        /// </summary>
        protected bool _rebuild = false;
        protected bool _vertsChanged = true,
                                _uvsChanged = true,
                                _colorsChanged = true,
                                _vertCountChanged = true;

        public SpriteFlags anchor = SpriteFlags.AnchorImageCenter;

        public new Renderer renderer
        {
            get
            {
                // Fetched or added on first use, so this works before Initialize has cached it.
                if (!_skinMeshRenderer)
                {
                    _skinMeshRenderer = GetComponent<SkinnedMeshRenderer>() ?? gameObject.AddComponent<SkinnedMeshRenderer>();
                }
                return _skinMeshRenderer;
            }
        }

        public SpriteMultiInstance[] Instances
        {
            get { return _instances; }
        }

        public bool AutoParent
        {
            get { return autoParent; }
        }

        public int Count
        {
            get { return _instances != null ? _instances.Length : 0; }
        }
        public int VisibleCount
        {
            get { return _visibleCount; }
        }

        public Color32 Tint
        {
            get
            {
                // Reads the first vertex colour, which belongs to the first shown instance; white
                // when nothing is shown.
                return (colors != null && colors.Length > 0) ? colors[0] : new Color32(255, 255, 255, 255);
            }
            set
            {
                TintAll(value);
            }
        }
        public byte Opacity
        {
            get
            {
                return (colors != null && colors.Length > 0) ? colors[0].a : (byte)255;
            }
            set
            {
                SetAllOpacitys(value);
            }
        }
        public float OpacityPercent
        {
            get { return Opacity * (1f / 255f); }
            // Clamped to 0..1 and truncated: 0.5 gives 127.5, stored as 127, read back as about
            // 0.498.
            set { Opacity = (byte)(Mathr.Clamp01(value) * 255); }
        }

        public bool RefreshColors
        {
            // Any assignment, even false, marks colours dirty; the value is ignored.
            set { _colorsChanged = true; }
        }

        public bool Rebuild
        {
            set { _rebuild = value; }
        }

        public bool IsVisible
        {
            // Uses the cached renderer directly, as RenderEnabled below does, so Awake must have
            // run first.
            get { return _skinMeshRenderer.isVisible; }
        }

        public bool RenderEnabled
        {
            get { return _skinMeshRenderer.enabled; }
            set { _skinMeshRenderer.enabled = value; }
        }

        /// <summary>
        /// Counts shown instances (RenderEnabled); this is what sizes the vertex buffers. IsVisible
        /// is the shared renderer's state, so it would count all or none.
        /// </summary>
        int CountVisible()
        {
            int visibleCount = 0;
            foreach (var instance in _instances)
            {
                if (instance.RenderEnabled) visibleCount++;
            }
            return visibleCount;
        }

        protected override void Awake()
        {
            base.Awake();
            Initialize();
        }

        protected virtual void Initialize()
        {
            // Reuses a SkinnedMeshRenderer already on the object, else adds one; a missing shared
            // mesh is replaced with a new one that this component then edits in place.
            _skinMeshRenderer = GetComponent<SkinnedMeshRenderer>() ?? gameObject.AddComponent<SkinnedMeshRenderer>();

            if (_skinMeshRenderer.sharedMesh == null)
            {
                _skinMeshRenderer.sharedMesh = new Mesh();
            }
            _mesh = _skinMeshRenderer.sharedMesh;

            // An unknown sprite ID leaves an empty instance array and deactivates the whole
            // GameObject, so no LateUpdate runs on it.
            _spriteType = SpriteDatabase.Current.FindSprite(spriteTypeID);
            if (_spriteType != null)
            {
                _skinMeshRenderer.sharedMaterial = _spriteType.Sheet.SheetMainMaterial;
                InstantiateSprites(defaultInstances);
            }
            else
            {
                _instances = new SpriteMultiInstance[0];
                gameObject.SetActive(false);
            }
        }

        public void SetAllFrames(SpriteFrameReference frame)
        {
            foreach (SpriteMultiInstance instance in _instances)
            {
                instance.Frame = frame;
            }
            // Each Frame setter raises Rebuild only when the frame differs; these flags force the
            // vertex and UV uploads even when every frame was unchanged.
            _vertsChanged = true;
            _uvsChanged = true;
        }
        public void TintAll(Color32 color)
        {
            foreach (SpriteMultiInstance instance in _instances)
            {
                // Each instance raises RefreshColors; the copy into the colour buffer happens in
                // the next LateUpdate.
                instance.Tint = color;
            }
        }
        public void SetAllOpacitys(byte opacity)
        {
            foreach (SpriteMultiInstance instance in _instances)
            {
                instance.Opacity = opacity;
            }
        }

        void InstantiateSprites(int count)
        {
            // Replaces the instance array and rebuilds immediately, so the mesh exists before the
            // first LateUpdate.
            _instances = new SpriteMultiInstance[count];
            for (int i = 0; i < count; i++)
            {
                _instances[i] = CreateInstance(i);
            }
            RebuildMesh();
        }

        SpriteMultiInstance CreateInstance(int index)
        {
            // Names the child after the renderer and its index, e.g. "Stars_3".
            var go = new GameObject(gameObject.name + "_" + index);

            var instance = go.AddComponent<SpriteMultiInstance>();
            // SetParent comes first: the Frame setter flags the renderer, which must be set.
            instance.SetParent(this);
            instance.Frame = _spriteType.StaticFrame;
            return instance;
        }

        protected virtual void LateUpdate()
        {
            // Rebuild goes first because it can reallocate the buffers the later uploads read.
            // When anything is shown it also uploads vertices, UVs and colours and clears their
            // flags, so the checks below then find nothing left.
            if (_rebuild || _vertCountChanged)
            {
                RebuildMesh();
            }
            if (_vertsChanged)
            {
                UpdateVerts();
            }
            if (_uvsChanged)
            {
                UpdateUVs();
            }
            if (_colorsChanged)
            {
                // Tints are copied into the buffer again before upload, because a tint change
                // alone does not rebuild.
                SetColors();
                UpdateColors();
            }
        }

        void RebuildMesh()
        {
            _rebuild = false;
            _vertCountChanged = false;

            CheckVisible();

            // World size of the whole sheet texture on this object's Layer. A frame's size is that
            // size times its UV extent: a 10×10 sheet and a 0.25×0.5 frame give 2.5×5.
            Vector2 fullSheetSize = _spriteType.GetTextureSizeWorld(Layer);
            Vector2 instanceSheetSize = Vector2.zero;

            int visibleCount = _visibleCount;
            SpriteMultiInstance instance = null;
            Vector2 frameUvSize = default(Vector2);
            int vertIndex = 0;
            int triIndex = 0;
            // Walks the instances until _visibleCount shown ones are packed, hidden ones skipped.
            // Buffer slots are packed by rendered quad, four vertices and six indices each.
            for (int i = 0; i < _instances.Length && vertIndex < visibleCount * 4; i++)
            {
                instance = _instances[i];
                if (!instance.RenderEnabled) continue;

                SpriteFrameReference frame = instance.Frame;
                // Writes the frame's four UVs starting at vertIndex.
                frame.Sheet.Frames.AssignUvs(frame.Index, UVs, vertIndex);

                frameUvSize = frame.UvSize;
                instanceSheetSize.x = fullSheetSize.x * frameUvSize.x;
                instanceSheetSize.y = fullSheetSize.y * frameUvSize.y;
                instance.AssignSize(instanceSheetSize);

                // Quad vertices are written relative to the instance; the identity bind pose set
                // in CheckVisible lets the instance's bone transform place them in the world.
                SpriteBase.CalculateVertices(vertices, vertIndex, instance.Frame, instance.Flags, instance.Offset, instance.Size2);
                SpriteBase.GenerateQuadTriangles(instance.ClockwiseWinding, triIndices, triIndex, vertIndex);

                Color instanceColor = instance.Tint;
                colors[vertIndex + 0] = instanceColor;
                colors[vertIndex + 1] = instanceColor;
                colors[vertIndex + 2] = instanceColor;
                colors[vertIndex + 3] = instanceColor;

                vertIndex += 4;
                triIndex += 6;
            }

            // Clear drops the old vertices and triangles before the resized arrays are assigned.
            _mesh.Clear();

            // With nothing shown the renderer is hidden; with autoShow off, a non-empty mesh
            // leaves the renderer's enabled state as it was.
            if (_visibleCount <= 0)
            {
                renderer.enabled = false;
            }
            else if (autoShow)
            {
                renderer.enabled = true;
            }

            if (_visibleCount <= 0) return;

            UpdateVerts();
            UpdateUVs();
            UpdateColors();

            // Triangles are assigned after the vertices so every index refers to an existing
            // vertex.
            _mesh.triangles = triIndices;

            // These three line up by slot: bone k, bind pose k and the weights of vertices 4k to
            // 4k+3.
            _mesh.bindposes = bindPoses;
            _mesh.boneWeights = boneWeights;
            _skinMeshRenderer.bones = bones;
        }

        /// <summary>
        /// Copies each shown instance's tint into its four buffer slots, using the same packing as
        /// RebuildMesh, and leaves the colours flagged so UpdateColors uploads them.
        /// </summary>
        internal void SetColors()
        {
            int visibleCount = _visibleCount;
            SpriteMultiInstance instance = null;
            int i = 0;

            int vertIndex = 0;
            for (i = 0; i < _instances.Length && vertIndex < visibleCount * 4; i++)
            {
                instance = _instances[i];
                if (!instance.RenderEnabled) continue;

                colors[vertIndex + 0] = instance.Tint;
                colors[vertIndex + 1] = instance.Tint;
                colors[vertIndex + 2] = instance.Tint;
                colors[vertIndex + 3] = instance.Tint;

                vertIndex += 4;
            }
            _colorsChanged = true;
        }

        void CheckVisible()
        {
            int newVisibleCount = CountVisible();
            // Reallocation happens only when the count changes; the bones are bound again on every
            // rebuild, since the same count can be other shown instances.
            if (newVisibleCount != _visibleCount)
            {
                _visibleCount = newVisibleCount;

                var vertexCount = newVisibleCount * 4;

                // New arrays start zeroed. For example, 3 shown instances give 3 bones and 3 bind
                // poses, 12 vertices, UVs, colours and weights, and 18 triangle indices.
                bones = new Transform[newVisibleCount];
                bindPoses = new Matrix4x4[newVisibleCount];
                boneWeights = new BoneWeight[vertexCount];
                vertices = new Vector3[vertexCount];
                UVs = new Vector2[vertexCount];
                colors = new Color32[vertexCount];
                triIndices = new int[newVisibleCount * 6];
            }

            int index = 0;
            int vertIndex = 0;
            // visCount is the packed slot: an instance at array index 5 that is the second shown
            // one takes bone 1, vertices 4 to 7 and indices 6 to 11.
            for (int i = 0, visCount = 0; i < _instances.Length && visCount < _visibleCount; i++)
            {
                if (!_instances[i].RenderEnabled) continue;

                bones[visCount] = _instances[i].transform;
                // worldToLocal times localToWorld of the same transform is the identity, so
                // vertices are taken as already being in the bone's local space.
                bindPoses[visCount] = bones[visCount].worldToLocalMatrix * bones[visCount].transform.localToWorldMatrix;

                for (int j = 0; j < 4; j++)
                {
                    index = vertIndex + j;

                    // Each packed slot is blanked until RebuildMesh fills it: zero positions and
                    // UVs, white colour.
                    vertices[index] = Vector3.zero;
                    UVs[index] = Vector2.zero;
                    colors[index] = Color.white;

                    boneWeights[index] = default(BoneWeight);
                    // Each vertex is bound entirely to one bone: its slot in bones.
                    boneWeights[index].weight0 = 1f;

                    boneWeights[index].boneIndex0 = visCount;
                }

                for (int j = 0; j < 6; j++)
                {
                    index = visCount * 6 + j;
                    // All six indices at 0 form degenerate triangles until real indices are
                    // generated.
                    triIndices[index] = 0;
                }

                vertIndex += 4;
                visCount++;
            }
        }

        private void UpdateVerts()
        {
            _vertsChanged = false;
            // Empty buffers are skipped; the flag is cleared either way.
            if (vertices.Length <= 0) return;
            _mesh.vertices = vertices;
            // Bounds are recomputed so culling follows the new vertex extents.
            _mesh.RecalculateBounds();
        }
        private void UpdateUVs()
        {
            _uvsChanged = false;
            if (UVs.Length <= 0) return;
            _mesh.uv = UVs;
        }
        private void UpdateColors()
        {
            _colorsChanged = false;
            if (colors.Length <= 0) return;
            _mesh.colors32 = colors;
        }

    }
}

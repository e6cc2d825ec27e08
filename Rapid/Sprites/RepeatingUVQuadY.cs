using UnityEngine;
using Rapid.Unity;
using Rapid.Xml;

namespace Rapid.Sprites
{
    /// <summary>
    /// An extension of SpriteQuad that can dynamically compute its uv coordinates to repeat the texture in the Y direction.
    /// The left and right edges of the quad can be clamped to certain pixels, while the Y pixel uvs are allowed to repeat.
    /// </summary>
    public class RepeatingUVQuadY : SpriteQuadEdit
    {
        /// <summary>
        /// The SpriteQuad's uvs.
        /// </summary>
        private Vector2[] _uvs = null;

        /// <summary>
        /// Texture size in world units, each texture pixel spanning one camera scale unit; its
        /// reciprocal gives the world-to-uv conversion below.
        /// </summary>
        private Vector2 _textureToWorld = Vector2.zero;
        private Vector2 _unitsToUvs = Vector2.zero;

        private float _worldScale = 0;

        private float _texScaleX = 0;
        private Vector2 _uvScale = Vector2.one;

        /// <summary>
        /// Vertical uv offset of the bottom edge; Update keeps it in [0, 1) so the scroll wraps by
        /// one whole texture height.
        /// </summary>
        private float _uvY = 0;

        /// <summary>
        /// First pixel column sampled horizontally; converted to uv as XColumn / texture width.
        /// </summary>
        [SerializeField] private int _xColumn = 0;
        /// <summary>
        /// Multiplies the horizontal uv span in UpdateUVs; at its default of 0 every vertex samples
        /// the single column at XColumn.
        /// </summary>
        [SerializeField] private int _xColumnWidth = 0;
        /// <summary>
        /// Number of pixel columns per unit of XColumnWidth; the setter keeps it at least 1.
        /// </summary>
        [SerializeField] private int _xPixels = 1;

        private float _timer = 0;
        [SerializeField] private float _pulseSpeed = 4;

        /// <summary>
        /// Values below 1 are raised to 1; unchanged values skip the uv rebuild.
        /// </summary>
        public int XPixels { get { return _xPixels; } set { value = Mathr.Max(value, 1); if (value == _xPixels) return; _xPixels = value; UpdateUVs(); } }
        public int XColumn { get { return _xColumn; } set { if (value == _xColumn) return; _xColumn = value; UpdateUVs(); } }
        public int XColumnWidth { get { return _xColumnWidth; } set { if (value == _xColumnWidth) return; _xColumnWidth = value; UpdateUVs(); } }

        /// <summary>
        /// Returns the right direction of this object's transform.
        /// </summary>
        public Vector3 Direction3 { get { return transform.right; } }

        /// <summary>
        /// Returns the right direction of this object's transform as a 2D vector.
        /// </summary>
        public Vector2 Direction2 { get { return (Vector2)transform.right; } }

        public float PulseSpeed
        {
            get
            {
                return _pulseSpeed;
            }
            set
            {
                _pulseSpeed = value;
                // Stop updating uv coords when the value is zero to avoid unnecessary computation.
                enabled = !Mathr.IsZero(_pulseSpeed);
            }
        }

        public float UvPositionY
        {
            set
            {
                _uvY = value; UpdateUVs();
            }
        }

        protected override void Awake()
        {
            // Call sprite quad awake to cache some components.
            base.Awake();

            // Initialize uvs array.
            _uvs = new Vector2[4];
        }

        protected virtual void Start()
        {
            // Calculate the uv values.
            InitializeUVs();

            // Recall the set to ensure that only updating code is enabled when speed is nonzero.
            PulseSpeed = _pulseSpeed;
        }

        protected void Update()
        {
            // Unlike the X variant, this keeps scrolling while RTime.Clock is stopped.
            _timer += PulseSpeed * RTime.SmoothDelta;

            // Only one unit is subtracted per frame, so a single frame step above 2 leaves the
            // timer at 1 or more until later frames catch up.
            if (_timer >= 1f)
            {
                // A negative PulseSpeed drives the timer below zero with no wrap, so the offset
                // grows without bound in that direction.
                _timer--;
            }

            _uvY = _timer;

            UpdateUVs();
        }

        /// <summary>
        /// Setup the quad's uv coordinates.
        /// </summary>
        public virtual void InitializeUVs()
        {
            // Access the current sprite material.
            Material material = renderer.sharedMaterial;

            // If null, do not update.
            if (material == null) return;

            // Get the texture asset.
            Texture2D texture = material.mainTexture as Texture2D;

            // If null, do not update.
            if (texture == null) return;

            // Get the sprite dimensions.
            Point2 size = texture.GetSize();
            // Texture width and height in pixels as floats, so the divisions below are not integer
            // divisions.
            Vector2 textureSize = size.Vector();

            // Get the scale of the quad's layer.
            SpriteCameraSetting cameraSetting = SpriteDatabase.Current.GetCameraSetting(Layer);
            _worldScale = cameraSetting.Scale;

            // Calculate texture size in world units.
            _textureToWorld = textureSize * _worldScale;

            // Width of one texture pixel in uvs; a 32 pixel wide texture gives 1/32.
            _texScaleX = 1 / textureSize.x;

            // Calculate conversion from world units to texture uvs.
            _unitsToUvs = new Vector2(1.0f / _textureToWorld.x, 1.0f / _textureToWorld.y);

            // Set the quad size to fill a single tile.
            // This will cause the first tile to be shown correctly, but when the quad is resized, the uvs will need to be recalculated.
            Width = _worldScale;

            // Recalculate uvs.
            UpdateUVs();
        }

        /// <summary>
        /// Recalculate the correct uvs using the quad's current size and texture information.
        /// A uv value of (1,1) is top right of the texture.
        /// </summary>
        public virtual void UpdateUVs()
        {
            if (_uvs == null || _uvs.Length != 4)
            {
                _uvs = new Vector2[4];
            }

            // Height in uvs covered by the quad; a quad twice the texture's world height spans 2
            // uvs and shows two repeats.
            float uvSizeY = Height * _unitsToUvs.y * _uvScale.y;
            float startX = XColumn * _texScaleX;
            // Both startX and w depend on _texScaleX, which stays 0 until InitializeUVs finds a
            // texture.
            float w = _texScaleX * XPixels;

            for (int i = 0; i < 4; i++)
            {
                // Access the full uvs, not workspace uvs.
                Vector2 uv = FullUVs[i];

                // Repeat the texture in the Y direction, but clamp the quad to specific pixels.
                _uvs[i] = new Vector2(startX - (uv.x * w * _xColumnWidth), _uvY + uv.y * uvSizeY);
            }

            // UpdateUVs can run from a property setter before the mesh exists, so Setup is tried
            // first.
            if (_mesh == null) Setup();

            if (_mesh != null)
            {
                _mesh.uv = _uvs;
            }
        }

        public override XmlNode ToXml()
        {
            XmlNode node = base.ToXml();

            node.Name = "RepeatingUVQuadY";
            node.CreateAttribute("PulseSpeed", PulseSpeed);
            node.CreateAttribute("XColumn", XColumn);
            node.CreateAttribute("XColumnWidth", XColumnWidth);
            node.CreateAttribute("XPixels", XPixels);

            return node;
        }

        public override void FromXml(XmlNode node)
        {
            base.FromXml(node);

            // Missing attributes fall back to the current values, so a partial node keeps existing
            // settings.
            _pulseSpeed = node.TryGetAttributeValue("PulseSpeed", PulseSpeed);
            _xColumn = node.TryGetAttributeValue("XColumn", _xColumn);
            _xColumnWidth = node.TryGetAttributeValue("XColumnWidth", _xColumnWidth);
            // Written straight to the field, so the minimum of 1 enforced by the XPixels setter is
            // not applied to loaded data.
            _xPixels = node.TryGetAttributeValue("XPixels", XPixels);

            // Property is on a private field, so recall the setter for the XML data to take effect.
            PulseSpeed = _pulseSpeed;
        }
    }
}

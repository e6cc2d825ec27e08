using UnityEngine;
using Rapid.Unity;
using Rapid.Xml;

namespace Rapid.Sprites
{
    /// <summary>
    /// An extension of SpriteQuad that can dynamically compute its uv coordinates to repeat the texture in the X direction.
    /// The top and bottom edges of the quad can be clamped to certain pixels, while the X pixels are allowed to repeat.
    /// </summary>
    public class RepeatingUVQuadX : SpriteQuadEdit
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

        private float _texScaleY = 0;
        private Vector2 _uvScale = Vector2.one;

        /// <summary>
        /// Horizontal uv offset of the left edge; Update keeps it in [0, 1) so the scroll wraps by
        /// one whole texture width.
        /// </summary>
        private float _uvX = 0;

        /// <summary>
        /// First pixel row sampled vertically; converted to uv as YRow / texture height, so 0 is
        /// the bottom row of the texture.
        /// </summary>
        [SerializeField] private int _yRow = 0;
        /// <summary>
        /// Number of pixel rows the quad's height spans; the setter keeps it at least 1.
        /// </summary>
        [SerializeField] private int _yPixels = 1;

        private float _timer = 0;
        [SerializeField] private float _pulseSpeed = 4;
        /// <summary>
        /// Values below 1 are raised to 1; unchanged values skip the uv rebuild.
        /// </summary>
        public int YPixels { get { return _yPixels; } set { value = Mathr.Max(value, 1); if (value == _yPixels) return; _yPixels = value; UpdateUVs(); } }
        public int YRow { get { return _yRow; } set { if (value == _yRow) return; _yRow = value; UpdateUVs(); } }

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

        public float UvPositionX
        {
            set
            {
                _uvX = value; UpdateUVs();
            }
        }

        /// <summary>
        /// Returns the right vector of the transform as a vector3.
        /// </summary>
        public Vector3 Direction3 { get { return transform.right; } }

        /// <summary>
        /// Returns the right vector of the transform as a vector2.
        /// </summary>
        public Vector2 Direction2 { get { return (Vector2)transform.right; } }

        protected override void Awake()
        {
            // Call SpriteQuad awake to cache some components.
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
            if (RTime.Clock.Stopped)
                return;

            // Scroll distance in uvs per second is PulseSpeed; at 4 the texture scrolls four
            // widths each second.
            _timer += PulseSpeed * RTime.SmoothDelta;

            // Only one unit is subtracted per frame, so a single frame step above 2 leaves the
            // timer at 1 or more until later frames catch up.
            if (_timer >= 1f)
            {
                // A negative PulseSpeed drives the timer below zero with no wrap, so the offset
                // grows without bound in that direction.
                _timer--;
            }

            _uvX = _timer;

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

            // Height of one texture pixel in uvs; a 64 pixel tall texture gives 1/64.
            _texScaleY = 1 / textureSize.y;

            // Calculate conversion from world units to texture uvs.
            _unitsToUvs = new Vector2(1.0f / _textureToWorld.x, 1.0f / _textureToWorld.y);

            // Set the quad size to fill a single tile.
            Height = _worldScale;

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

            // Width in uvs covered by the quad; a 128 pixel wide texture at scale 0.01 is 1.28
            // world units, so a 2.56 wide quad spans 2 uvs and shows two repeats.
            float uvSizeX = Width * _unitsToUvs.x * _uvScale.x;
            // Both y and h depend on _texScaleY, which stays 0 until InitializeUVs finds a
            // texture, collapsing the quad to a single uv row.
            float y = YRow * _texScaleY;
            float h = _texScaleY * YPixels;

            for (int i = 0; i < 4; i++)
            {
                // Access the full uvs, not workspace uvs.
                Vector2 uv = FullUVs[i];

                // Repeat the texture in the X direction, but clamp the quad to specific pixels.
                _uvs[i] = new Vector2(_uvX + uv.x * uvSizeX, y - (uv.y * h));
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

            node.Name = "RepeatingUVQuadX";
            node.CreateAttribute("PulseSpeed", PulseSpeed);
            node.CreateAttribute("YRow", YRow);
            node.CreateAttribute("YPixels", YPixels);

            return node;
        }

        public override void FromXml(XmlNode node)
        {
            base.FromXml(node);

            // Missing attributes fall back to the current values, so a partial node keeps existing
            // settings.
            _pulseSpeed = node.TryGetAttributeValue("PulseSpeed", PulseSpeed);
            _yRow = node.TryGetAttributeValue("YRow", YRow);
            // Written straight to the field, so the minimum of 1 enforced by the YPixels setter is
            // not applied to loaded data.
            _yPixels = node.TryGetAttributeValue("YPixels", YPixels);

            // Property is on a private field, so recall the setter for the XML data to take effect.
            PulseSpeed = _pulseSpeed;
        }
    }

}

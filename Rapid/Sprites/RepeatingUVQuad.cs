/*
 * Tiles a sprite quad's texture by scaling its UVs, so one texture tile covers a fixed world size
 * instead of stretching across the quad. InitializeUVs, run at Start and after loading XML, works
 * out the world size of one tile from the texture or a custom pixel rect and the camera scale.
 * UpdateUVs then turns the quad's Width and Height into repeat counts and writes four UVs to the
 * mesh. Changing UVScale or UVOffset rewrites the UVs at once.
 */
using UnityEngine;
using Rapid;
using Rapid.Unity;
using Rapid.Xml;

namespace Rapid.Sprites
{               
    [AddComponentMenu("Rapid/Sprites/Repeating UV quad")]
    public class RepeatingUVQuad : SpriteQuadEdit
    {

        /// <summary>
        /// When set, UpdateUVs sizes the quad to exactly one tile, so the repeat on that axis
        /// equals the UV scale.
        /// </summary>
        public bool UvsSetWidth = false;
        public bool UvsSetHeight = false;

        /// <summary>
        /// An ignored axis repeats once, stretching the texture across the quad.
        /// </summary>
        public bool IgnoreX = false;
        public bool IgnoreY = false;

        public bool UseCustomPixelRect = false;
        public Rect PixelRect = new Rect(0, 0, 0, 0);

        private Vector2 _uvInsetMin;
        private Vector2 _uvInsetMax;

        [SerializeField]
        private Vector2 _uvScale = Vector2.one;
        public Vector2 UVScale
        {
            get
            {
                return _uvScale;
            }
            set
            {
                _uvScale = value;
                UpdateUVs();
            }
        }

        [SerializeField]
        private Vector2 _uvOffset = Vector2.zero;
        public Vector2 UVOffset
        {
            get
            {
                return _uvOffset;
            }
            set
            {
                _uvOffset = value;
                UpdateUVs();
            }
        }

        [SerializeField]
        private Rect _uvPadding = new Rect(0, 0, 0, 0);

        /// <summary>
        /// Reused buffer for the four corner UVs, allocated in Awake.
        /// </summary>
        private Vector2[] _uvs = null;
        private Vector2 _textureToWorld = Vector2.zero;
        private Vector2 _unitsToUvs = Vector2.zero;

        protected override void Awake ()
        {
            base.Awake ();
            _uvs = new Vector2[4];
        }

        protected virtual void Start()
        {
            InitializeUVs();
        }

        public virtual void InitializeUVs()
        {
            // Without a renderer, a material or a 2D main texture it returns early, leaving the
            // tile size and UVs as they were.
            var rend = renderer;
            if (rend == null)
                return;

            var material = rend.sharedMaterial;
            if (material == null)
                return;

            var texture = material.mainTexture as Texture2D;

            if (texture == null)
            {
                return;
            }

            var tileSize = UseCustomPixelRect ? PixelRect.Size() : texture.GetSize ().Vector();            
            // Scale is 1 when no sprite database exists.
            var scale = (SpriteDatabase.Current == null ? 1 : SpriteDatabase.Current.GetCameraSetting(Layer).Scale);

            _textureToWorld = tileSize * scale;
            // A zero tile size falls back to 1 to avoid dividing by zero. Example: a 64-pixel tile
            // at scale 0.5 is 32 world units, giving 1/32 UV per unit.
            _unitsToUvs = new Vector2(_textureToWorld.x > 0 ? 1f / _textureToWorld.x : 1f,
                                      _textureToWorld.y > 0 ? 1f / _textureToWorld.y : 1f);

            if (UseCustomPixelRect)
            {
                _uvInsetMin = new Vector2(PixelRect.x * _unitsToUvs.x, PixelRect.y * _unitsToUvs.y);
                _uvInsetMax = new Vector2(PixelRect.xMax * _unitsToUvs.x, PixelRect.yMax * _unitsToUvs.y); 
            }

                       
            UpdateUVs();
        }

        

        public virtual void UpdateUVs()
        {
            if (_uvs == null || _uvs.Length != 4)
                _uvs = new Vector2[4];

            if (UvsSetWidth)
                Width = _textureToWorld.x;

            if (UvsSetHeight)
                Height = _textureToWorld.y;


            // Repeat is the size divided by the tile size, times the scale: a 96-unit-wide quad
            // with 32-unit tiles and UV scale 1 repeats 3 times.
            var repeatX = !IgnoreX ? (Width * _unitsToUvs.x) * _uvScale.x : 1;
            var repeatY = !IgnoreY? (Height * _unitsToUvs.y) * _uvScale.y : 1;

            // Depending on the corner, each FullUVs corner is moved by the padding, adding xMin
            // and yMin or subtracting width and height, before the repeat and offset are applied.
            for (var i = 0; i < 4; i++)
            {
                var uv = FullUVs[i];
                switch (i)
                {
                    case 0:
                        uv.x += _uvPadding.xMin;
                        uv.y -= _uvPadding.height;
                        break;
                    case 1:
                        uv.x += _uvPadding.xMin;
                        uv.y += _uvPadding.yMin;
                        break;
                    case 2:
                        uv.x -= _uvPadding.width;
                        uv.y += _uvPadding.yMin;
                        break;
                    case 3:
                        uv.x -= _uvPadding.width;
                        uv.y -= _uvPadding.height;
                        break;
                }

                _uvs[i] = new Vector2(uv.x * repeatX, uv.y * repeatY) + _uvOffset;
            }

            // Builds the mesh if it does not exist yet; if there is still no mesh afterward, the
            // UVs stay only in the buffer.
            if (_mesh == null)
                Setup();

            if (_mesh != null)
                _mesh.uv = _uvs;
        }

        public override void FromXml(XmlNode node)
        {
            _uvScale = node.TryGetAttributeValue<Vector2>("UvScale", _uvScale);
            _uvOffset = node.TryGetAttributeValue<Vector2>("UvOffset", _uvOffset);

            UvsSetWidth = node.TryGetAttributeValue<bool>("UvsSetWidth", UvsSetWidth);
            UvsSetHeight = node.TryGetAttributeValue<bool>("UvsSetHeight", UvsSetHeight);            

            IgnoreX = node.TryGetAttributeValue<bool>("IgnoreX", IgnoreX);
            IgnoreY = node.TryGetAttributeValue<bool>("IgnoreY", IgnoreY);

            UseCustomPixelRect = node.TryGetAttributeValue<bool>("UseCustomPixelRect", UseCustomPixelRect);
            // Unlike the other attributes, a missing PixelRect resets to an empty rect instead of
            // keeping the current value.
            PixelRect = node.TryGetAttributeValue<Rect>("PixelRect", new Rect(0, 0, 0, 0));            

            // The base is loaded before InitializeUVs, so the recomputed UVs use the state the
            // base has just loaded.
            base.FromXml(node);
            InitializeUVs();
        }

        /// <summary>
        /// Adds the same attributes FromXml reads to the node the base builds.
        /// </summary>
        public override XmlNode ToXml()
        {
            var node = base.ToXml();
            node.CreateAttribute("UvScale", _uvScale);
            node.CreateAttribute("UvOffset", _uvOffset);
            node.CreateAttribute("UvsSetWidth", UvsSetWidth);
            node.CreateAttribute("UvsSetHeight", UvsSetHeight);
            node.CreateAttribute("IgnoreX", IgnoreX);
            node.CreateAttribute("IgnoreY", IgnoreY);

            node.CreateAttribute("UseCustomPixelRect", UseCustomPixelRect);
            node.CreateAttribute("PixelRect", PixelRect);
            
            return node;
        }
    }
}

// Stand-in for the Unity engine (not the engine): only what the game's code calls.
using System;
using System.Text;
using StbImageSharp;

namespace UnityEngine
{
    public class Texture : Object
    {
        public virtual int width { get { return 0; } }
        public virtual int height { get { return 0; } }
        public TextureWrapMode wrapMode = TextureWrapMode.Repeat;
        public FilterMode filterMode = FilterMode.Bilinear;
        public int anisoLevel = 1;
    }

    /// <summary>Pixels are held (row 0 at the bottom, as in the engine); Apply uploads nothing.</summary>
    public class Texture2D : Texture
    {
        Color32[] _pixels;
        int _width, _height;

        public TextureFormat format { get; private set; }

        public Texture2D(int width, int height)
            : this(width, height, TextureFormat.ARGB32, true)
        {
        }

        public Texture2D(int width, int height, TextureFormat format, bool mipmap)
            : this(width, height, format, mipmap, false)
        {
        }

        /// <summary>
        /// The mipmap and linear arguments are ignored in this stub, and format is only stored
        /// while pixels are always kept as one Color32 array at full size. Unity builds a chain of
        /// smaller mip levels when mipmap is true, treats linear as a colour-space choice for the
        /// data, and stores the pixels in the given format.
        /// </summary>
        public Texture2D(int width, int height, TextureFormat format, bool mipmap, bool linear)
        {
            this.format = format;
            Allocate(width, height);
        }

        public override int width { get { return _width; } }
        public override int height { get { return _height; } }

        void Allocate(int width, int height)
        {
            _width = width;
            _height = height;
            _pixels = new Color32[width * height];
        }

        int Index(int x, int y)
        {
            if (wrapMode == TextureWrapMode.Clamp)
            {
                x = Math.Max(0, Math.Min(_width - 1, x));
                y = Math.Max(0, Math.Min(_height - 1, y));
            }
            else
            {
                x = ((x % _width) + _width) % _width;
                y = ((y % _height) + _height) % _height;
            }
            return y * _width + x;
        }

        public Color GetPixel(int x, int y)
        {
            return _pixels[Index(x, y)];
        }

        public Color32[] GetPixels32()
        {
            return (Color32[])_pixels.Clone();
        }

        public void SetPixels32(Color32[] colors)
        {
            if (colors.Length < _pixels.Length)
                throw new ArgumentException("Array size must be at least width*height");
            Array.Copy(colors, _pixels, _pixels.Length);
        }

        /// <summary>Nothing to upload in the stand-in.</summary>
        public void Apply(bool updateMipmaps = true)
        {
        }

        /// <summary>
        /// Decodes PNG/JPG bytes (StbImageSharp, RGBA) into this texture, resizing it. Rows are flipped
        /// so row 0 is the bottom one, as in the engine.
        /// </summary>
        public bool LoadImage(byte[] data)
        {
            ImageResult image;
            try
            {
                image = ImageResult.FromMemory(data, ColorComponents.RedGreenBlueAlpha);
            }
            catch (Exception)
            {
                return false;
            }
            Allocate(image.Width, image.Height);
            byte[] d = image.Data;
            for (int y = 0; y < _height; y++)
            {
                int src = (_height - 1 - y) * _width * 4;
                for (int x = 0; x < _width; x++, src += 4)
                    _pixels[y * _width + x] = new Color32(d[src], d[src + 1], d[src + 2], d[src + 3]);
            }
            return true;
        }
    }

    public class Texture3D : Texture
    {
    }

    public class Cubemap : Texture
    {
    }

    public class TextAsset : Object
    {
        readonly byte[] _bytes;

        internal TextAsset(byte[] bytes)
        {
            _bytes = bytes;
        }

        public string text
        {
            get
            {
                int skip = _bytes.Length >= 3 && _bytes[0] == 0xEF && _bytes[1] == 0xBB && _bytes[2] == 0xBF ? 3 : 0;
                return Encoding.UTF8.GetString(_bytes, skip, _bytes.Length - skip);
            }
        }

        public byte[] bytes { get { return _bytes; } }

        public override string ToString()
        {
            return text;
        }
    }

    public class Font : Object
    {
        public Material material;
    }

    /// <summary>Holds the text and its settings; nothing is drawn.</summary>
    public class TextMesh : Component
    {
        public string text = string.Empty;
        public Font font;
        public int fontSize;
        public float characterSize = 1f;
        public TextAnchor anchor = TextAnchor.UpperLeft;
        public Color color = Color.white;

        /// <summary>
        /// No glyphs: each line is fontSize (16 unless set) * characterSize / 10 units high and each
        /// character half as wide, placed by the anchor.
        /// </summary>
        internal Bounds LocalBounds()
        {
            string[] lines = (text ?? string.Empty).Split('\n');
            int longest = 0;
            foreach (string line in lines)
                longest = Math.Max(longest, line.Length);
            float lineHeight = (fontSize > 0 ? fontSize : 16) * characterSize * 0.1f;
            float w = longest * lineHeight * 0.5f, h = lines.Length * lineHeight;
            int column = (int)anchor % 3, row = (int)anchor / 3;
            float cx = column == 0 ? w * 0.5f : column == 1 ? 0f : -w * 0.5f;
            float cy = row == 0 ? -h * 0.5f : row == 1 ? 0f : h * 0.5f;
            return new Bounds(new Vector3(cx, cy, 0f), new Vector3(w, h, 0f));
        }
    }
}

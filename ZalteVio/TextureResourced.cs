/*
 * Loads a texture from a Resources path into the renderer's material, and can resize the sprite
 * quad to match it. The asset is used either as a texture directly or as image bytes in a text
 * asset, which are decoded into a new texture. Loading can run on Awake or OnEnable, and unloading
 * on disable outside the editor. LoadResource(string) swaps textures by unloading the old one
 * first; Unload destroys decoded textures and unloads asset textures.
 */
using System;
using UnityEngine;
using Rapid;
using Rapid.Sprites;
using Rapid.Unity;
using Rapid.Unity.Behaviours;
using Rapid.Unity.Gui;
using Rapid.Xml;

namespace ZalteVio
{
    /// <summary>
    /// Runs the lifecycle methods in the editor too, which is why the material getter switches to
    /// the shared material when not playing.
    /// </summary>
    [ExecuteInEditMode]
    public class TextureResourced : MonoExtended
    {
        public Point2 TextureSize
        {
            get
            {
                return Texture.GetSize();
            }
        }

        public bool Loaded
        {
            get
            {
                return CurrentMaterial != null && CurrentMaterial.mainTexture != null;
            }
        }

        private Material CurrentMaterial
        {
            get
            {
                _renderer = _renderer ?? GetComponent<Renderer>();
                return _renderer == null ? null : Application.isEditor && Application.isPlaying == false ? _renderer.sharedMaterial : _renderer.material;
            }
        }

        public Texture Texture
        {
            get
            {
                Material mat = CurrentMaterial;
                return mat != null ? mat.mainTexture : null;
            }
        }

        public FilterMode Filter = FilterMode.Point;
        public TextureWrapMode WrapMode = TextureWrapMode.Repeat;
        public TextureFormat Format = TextureFormat.ARGB32;
        public bool AutoLoadOnStart;
        public bool AutoSize;
        public bool AutoLoadOnEnable;
        public bool AutoDestroyOnDisable;
        public string ResourcesPath;
        public float SizeScale = 1.0f;
        private Renderer _renderer;

        public override void CacheComponents()
        {
            base.CacheComponents();
            _renderer = this.GetComponent<Renderer>();
        }

        protected override void Awake()
        {
            base.Awake();
            // Loads in Awake, before any Start.
            if (AutoLoadOnStart == true)
            {
                LoadResource();
            }
        }

        private void OnEnable()
        {
            if (AutoLoadOnEnable == true)
            {
                LoadResource();
            }
        }

        private void OnDisable()
        {
            // Inside the editor the texture is kept on disable.
            if (AutoDestroyOnDisable == true && Application.isEditor == false)
            {
                UnloadResource();
            }
        }

        private bool _isBytes = false;

        public void LoadResource()
        {
            if (_renderer == null)
            {
                _renderer = this.GetComponent<Renderer>();
            }
            
            Material mat = CurrentMaterial;
            // An existing texture is kept, and only the sprite size is refitted.
            if (mat.mainTexture != null)
            {
                Debug.LogWarning(Name + " already has a texture!");
                if (AutoSize)
                {
                    FitAutoSize();
                }
                return;
            }
            // Load the resource.
            _isBytes = false;
            UnityEngine.Object resource = Resources.Load(ResourcesPath);
            if (resource == null)
            {
                throw new Exception("Unable to load resource at path \"" + ResourcesPath + "\".");
            }
            Texture2D tex = resource as Texture2D;
            // True when the asset is not a Texture2D: a text asset's bytes are copied into a new
            // texture, so the asset itself is unloaded at the end. If the asset is neither type,
            // the material ends up with no texture.
            bool unloadTex = tex == null;
            if (tex == null)
            {
                TextAsset texBytes = resource as TextAsset;
                _isBytes = texBytes != null;
                if (_isBytes == true)
                {
                    // The 2 by 2 size is a placeholder; LoadImage resizes the texture to the
                    // decoded image.
                    tex = new Texture2D(2, 2, Format, false) { filterMode = Filter, wrapMode = WrapMode };
                    tex.LoadImage(texBytes.bytes);
                }
            }
            else
            {
                tex.filterMode = Filter;
                tex.wrapMode = WrapMode;
            }
            mat.mainTexture = tex;
            if (AutoSize == true)
            {
                FitAutoSize();
            }
            if (unloadTex == true)
            {
                Resources.UnloadAsset(resource);
            }
        }

        private void FitAutoSize()
        {
            SpriteQuad sprite = this.GetComponent<SpriteQuad>();
            // Pixel size times SizeScale: a 256 by 128 texture with a scale of 0.01 gives a 2.56
            // by 1.28 quad.
            sprite.Size2 = CurrentMaterial.mainTexture.GetSize().Vector() * SizeScale;
        }

        public void LoadResource(string path)
        {
            if (_renderer == null)
            {
                _renderer = this.GetComponent<Renderer>();
            }
            Material mat = CurrentMaterial;
            if (mat.mainTexture != null)
            {
                // If the same path is already loaded there is nothing to do; another path unloads
                // the current texture first, since LoadResource keeps any texture it finds.
                if (path == ResourcesPath)
                {
                    return;
                }
                Unload(mat);
            }
            ResourcesPath = path;
            LoadResource();
        }

        private void Unload(Material mat)
        {
            // _isBytes reflects the last load: a decoded texture was created here and is
            // destroyed, while an asset texture is handed back to Resources.
            if (_isBytes == true)
            {
                Destroy(mat.mainTexture);
            }
            else
            {
                Resources.UnloadAsset(mat.mainTexture);
            }
            mat.mainTexture = null;
        }

        public void UnloadResource()
        {
            if (_renderer == null)
            {
                return;
            }

            Material mat = CurrentMaterial;
            // Nothing to unload without a material or a texture.
            if (mat == null || mat.mainTexture == null)
            {
                return;
            }
            Unload(mat);
        }
    }
}

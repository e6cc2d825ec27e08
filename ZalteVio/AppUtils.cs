using System;
using Rapid;
using Rapid.Sprites;
using Rapid.Unity;
using Rapid.Unity.Localization;
using UnityEngine;

namespace ZalteVio
{
    public static class AppUtils
    {
        /// <summary>
        /// The bytes branch loads a TextAsset, the texture branch a Texture2D. A failed load only logs
        /// a warning and then throws on the null that follows.
        /// </summary>
        public static void LoadTexture(Material material, string resourcesPath, bool asBytes = false)
        {
            if( asBytes )
            {
                UnityEngine.Object resource = Resources.Load( resourcesPath, ResourceDatabase.TextAssetType );
                if( resource == null ){
                    Debug.LogWarning( "Unable to load " + resourcesPath );
                }
                TextAsset asset = resource as TextAsset;
                if( asset == null ){
                    Debug.LogWarning( "Unable to load (bytes)" +  resourcesPath );
                }
                LoadTexture( material, asset.bytes );
                // The raw bytes asset can be unloaded once they have been decoded into a new
                // texture.
                Resources.UnloadAsset( asset );
            }
            else
            {
                UnityEngine.Object resource = Resources.Load( resourcesPath, ResourceDatabase.Texture2DType );
                if( resource == null ){
                    Debug.LogWarning( "Unable to load " + resourcesPath );
                }
                Texture2D tex = resource as Texture2D;
                if( tex == null ){
                    Debug.LogWarning( "Unable to load (texture)" + resourcesPath );
                }
                SwitchTexture( material, tex );
            }
        }
        
        public static void LoadTexture(Material material, byte[] bytes)
        {
            // The 2x2 size is a placeholder; LoadImage resizes the texture to the image it
            // decodes.
            Texture2D tex = new Texture2D(2,2, TextureFormat.RGB24, false);
            tex.filterMode = FilterMode.Bilinear;
            tex.LoadImage(bytes);
            SwitchTexture( material, tex );
        }

        /// <summary>
        /// Destroys the texture the material held before, so it must not be shared with other
        /// materials.
        /// </summary>
        public static void SwitchTexture(Material material, Texture texture)
        {
            Texture previous = material.mainTexture;
            if( previous != null )
            {
                UnityEngine.Object.Destroy( previous );
                material.mainTexture = null;
            }
            material.mainTexture = texture;
        }

        /// <summary>
        /// Size of full device screen in world coordinates.
        /// </summary>
        public static Vector2 ScreenSizeWorld
        {
            get {
                return Camera.main.ScreenToWorldPoint( new Vector3( Screen.width, Screen.height, 0 ) ) -
                    Camera.main.ScreenToWorldPoint(Vector3.zero);
            }
        }

        /// <summary>
        /// Worldspace transform to turn correct pixel scale!!
        /// </summary>
        public static Vector3 PixelScale
        {
            get {
                return Camera.main.ScreenToWorldPoint(new Vector3(1,1,0)) - Camera.main.ScreenToWorldPoint(Vector3.zero);
            }
        }

        /// <summary>
        /// Expand quad to extend entire screen stretching it X-axis, within world coordinates system!!!
        /// </summary>
        /// <param name="quad"></param>
        public static void CoverScreenX(SpriteQuad quad, int inset = 0)
        {
            // Returns early when the quad is already screen width. The inset parameter is not
            // used.
            if( quad.Width.RoundInt() == Screen.width )
            {
                return;
            }

            // The quad is scaled uniformly so its width matches the screen's world width, e.g. a
            // 5-unit quad on a 10-unit screen is doubled.
            quad.Size2 *= AppUtils.ScreenSizeWorld.x / quad.Width;
        }

        /// <summary>
        /// Expand quad to extend entire screen stretching it X-axis, within world coordinates system!!!
        /// </summary>
        /// <param name="quad"></param>
        public static void CoverScreenX(SpriteQuad quad, int inset, out float scale)
        {
            scale = AppUtils.ScreenSizeWorld.x / quad.Width;
            quad.Size2 *= scale;
        }

        /// <summary>
        /// Expand quad to extend entire screen keeping same scale within world coordinates system!!!
        /// </summary>
        /// <param name="quad"></param>
        public static void CoverScreen(SpriteQuad quad)
        {
            CoverScreen( quad, Point2.Zero );
        }

        /// <summary>
        /// Expand quad to extend entire screen keeping same scale within world coordinates system!!!
        /// </summary>
        /// <param name="quad"></param>
        /// <param name="inset">The inset.</param>
        public static void CoverScreen(SpriteQuad quad, Point2 inset)
        {
            // Fits the texture to the screen on the axis with the smaller pixel ratio. For
            // example, a 1024x512 texture on a 2048x1536 screen gives 2 against 3, so the height
            // fills and the width becomes 2x height.
            Point2 size = quad.renderer.material.mainTexture.GetSize();
            float widthRatio = (float)Screen.width / size.x;
            float heightRatio = Screen.height / (float)size.y;

            Vector3 pixelScale = AppUtils.PixelScale;

            if (widthRatio > heightRatio) 
            {
                quad.Width = (Screen.width - inset.x) * pixelScale.x;
                quad.Height = size.y *  ( quad.Width / size.x );
            } 
            else 
            {
                quad.Height = (Screen.height - inset.y) * pixelScale.y;
                quad.Width = size.x *  ( quad.Height / size.y );
            }
        }

        /// <summary>
        /// Gets the aspect ratio.
        /// </summary>
        /// <value>The aspect ratio.</value>
        public static float AspectRatio
        {
            get 
            {
                return (float)Screen.width / Screen.height;
            }
        }

        /// <summary>
        /// Gets the width of the screen in portrait or landscape mode. 
        /// </summary>
        /// <value>The width of the screen.</value>
        public static int ScreenWidth
        {
            get {
                return RotateScreenCoord(Screen.width, Screen.height);
            }
        }

        /// <summary>
        /// Gets the height of the screen in portrait or landscape mode. 
        /// </summary>
        public static int ScreenHeight
        {
            get {
                return RotateScreenCoord( Screen.height, Screen.width);
            }
        }

        /// <summary>
        /// On mobile, swaps to the rotated value when the device is not in portrait. Other
        /// platforms always return the normal value.
        /// </summary>
        public static int RotateScreenCoord(int normal, int rotated)
        {
            switch (Application.platform) 
            {
                case RuntimePlatform.IPhonePlayer:
                case RuntimePlatform.Android:
                    DeviceOrientation orientation = Input.deviceOrientation;
                    if (orientation != DeviceOrientation.Portrait && orientation != DeviceOrientation.PortraitUpsideDown)
                    {
                        // Depending on how we actually use this function, returning the rotated might
                        // be what we want in rotated mode.
                        return rotated;
                    };
                    break;
            }
            return normal;
        }
    }
}

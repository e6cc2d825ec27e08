/*
 * Shared pixel-to-world conversion service, held in the static Current and built or refreshed by
 * Initialize. Setup maps each of the 32 layers to a PixelCameraSettings of a camera that renders
 * it, then derives screen and aspect scales against a 1024 by 768 reference. Conversions route
 * through GetConverter by layer, and Update refreshes any camera whose size or screen height has
 * changed.
 */
namespace Rapid.Unity {
using System.Collections.Generic;
using UnityEngine;


public sealed class PixelTransformations {

   public PixelTransformations() {
      Setup();
   }

   #region properties
   #region data
   Vector2 _screenSize        = default(Vector2);
   Vector2 _screenSizeOver2   = default(Vector2);

   float _cameraSizeScale     = 1.0f;
   float _objectSizeScale     = 1.0f;
   float _objectSizeScaleX    = 1.0f;

   float _baseAspectRatioScale= 1.0f;
   float _aspectRatioScale    = 1.0f;

   List<PixelCameraSettings>  _settings;
   PixelCameraSettings[]      _layerLookup;
   #endregion

   #region properties
   public static PixelTransformations Current            = null;
   public float ObjectScale { get { return _objectSizeScale; } }

   public float AspectRatioScale {
      get {
         // One plus how much wider the screen is than the reference; 1920 by 1080 against 1024 by
         // 768 gives 1 + (1.778 - 1.333), about 1.444.
         return (1.0f + (_aspectRatioScale - _baseAspectRatioScale));
      }
   }
   public float AspectRatioClamped {
      get {
         float aspectGain = _aspectRatioScale - _baseAspectRatioScale;
         // Zero when the screen is no wider than the reference aspect.
         return aspectGain > 0 ? aspectGain * 15.000006f : 0.0f;
      }
   }


   #endregion
   #endregion

   #region methods
   public static void         Initialize() {
      // Reuses an existing instance, rebuilding its cameras and scales.
      if(Current == null) {
         Current           = new PixelTransformations();
      }else{
         Current.Setup();
      }
   }

   public static void         Dispose() {
      Current                      = null;
   }

   public void                Setup() {
      SetupCameras();
      UpdateScale();
   }


   public PixelCameraSettings GetConverter(int layer) {
      // Layers outside 0 to 31 fall back to layer 0; an entry is null if no camera rendered that
      // layer at setup.
      return layer >= 0 && layer < 32 ? _layerLookup[layer] : _layerLookup[0];
   }
   public float               PixelsToWorld(float pixels, int layer) {
      return GetConverter(layer).PixelsToWorld(pixels);
   }
   public Vector2             PixelsToWorld(Vector2 pixels, int layer) {
      return GetConverter(layer).PixelsToWorld(pixels);
   }

   public float               CalculateScale(float s, float orgSize, PixelSizeMode mode, bool x, int layer){
      if(mode == PixelSizeMode.ScaleRelative) {
         return s * ObjectScale;
      }else if(mode == PixelSizeMode.ScreenRelative) {
         // Adds s pixels to the full screen width or height, so a negative s measures in from that
         // size.
         return PixelsToWorld((x ? Screen.width : Screen.height) + s, layer);
      }else if(mode == PixelSizeMode.ScreenPercent) {
         // Treats s as a fraction: 0.5 of a 1024-pixel width is 512 pixels, about 6.67 world units
         // at 5/384 per pixel.
         return PixelsToWorld((x ? Screen.width : Screen.height) * s, layer);
      }else if(mode == PixelSizeMode.AspectRelative) {
         return  s * AspectRatioScale;
      }else if(mode == PixelSizeMode.AspectClamped) {
         return  s + (s * AspectRatioClamped);
      }else if(mode == PixelSizeMode.AbsolutePixels) {
         return PixelsToWorld(s, layer);
      }
      // Modes not listed, such as None, return the original size unchanged.
      return orgSize;
   }

   public Vector2             GetWorldFromScreenAnchor(TextAnchor anchor, Vector2 pixelOffset, int layer) {
      // Anchor and offset are pixels from the screen centre, converted together.
      return PixelsToWorld(GetScreenPosition(anchor) + pixelOffset, layer);
   }
   public Vector2             CalculatePosition(Vector2 pos, PixelSizeMode x, PixelSizeMode y, int layer) {
      return new Vector2(CalculateScale(pos.x, pos.x, x, true, layer), CalculateScale(pos.y, pos.y, y, false, layer));
   }

   /// <summary>
   /// Offsets are measured from the screen centre with y up, half the screen size to each edge.
   /// </summary>
   public Vector2             GetScreenPosition(TextAnchor anchor) {
      switch (anchor) {
         case TextAnchor.UpperCenter:
            return new Vector2(0, _screenSizeOver2.y);
         case TextAnchor.UpperLeft:
            return new Vector2(-_screenSizeOver2.x, _screenSizeOver2.y);
         case TextAnchor.UpperRight:
            return _screenSizeOver2;
         case TextAnchor.MiddleLeft:
            return new Vector2(-_screenSizeOver2.x, 0);
         case TextAnchor.MiddleCenter:
            return Vector2.zero;
         case TextAnchor.MiddleRight:
            return new Vector2(_screenSizeOver2.x, 0);
         case TextAnchor.LowerLeft:
            return -_screenSizeOver2;
         case TextAnchor.LowerCenter:
            return new Vector2(0, -_screenSizeOver2.y);
         case TextAnchor.LowerRight:
            return new Vector2(_screenSizeOver2.x, -_screenSizeOver2.y);
         default:
            return Vector2.zero;
      }
   }

   public void                Update() {
      for(int a = 0; a < _settings.Count; a++) {
         PixelCameraSettings setting = _settings[a];
         if(setting.NeedsUpdate) {
            setting.UpdateScale(new Point2(Screen.width, Screen.height));
         }
      }
   }

   public void                UpdateScale() {
      // The reference resolution is fixed at 1024 by 768 by the fields at the end of the class.
      Vector2 base2d      = new Vector2(_sourceScreenWidth, _sourceScreenHeight);

      _screenSize             = new Vector2(Screen.width, Screen.height);
      _screenSizeOver2        = _screenSize * 0.5f;

      _baseAspectRatioScale   = (base2d.x / base2d.y);
      _cameraSizeScale        = _screenSize.y / base2d.y;
      // Example: at 1080 pixels high the object scale is 768/1080, about 0.711.
      _objectSizeScale        = base2d.y / _screenSize.y;
      _objectSizeScaleX       = base2d.x / _screenSize.x;
      _aspectRatioScale       = _screenSize.x / _screenSize.y;

      UpdateCameraSizes();
   }


   public void                SetupCameras() {
      _settings            = new List<PixelCameraSettings>(32);
      _layerLookup         = new PixelCameraSettings[32];

      // Cameras later in allCameras overwrite earlier ones for layers they share.
      foreach(Camera camera in Camera.allCameras) {
         PixelCameraSettings newsetting = new PixelCameraSettings(camera);
         _settings.Add(newsetting);
         for(int a = 0; a < 32; a++) {
            if(camera.cullingMask.GetFlagAt(a)) {
               _layerLookup[a]         = newsetting;
            }
         }
      }
   }

   internal void UpdateCameraSizes() {
      // With no cameras recorded, it retries setup, for example when none existed as the instance
      // was built.
      if(_settings.Count <= 0) {
         SetupCameras();
      }

      Point2 screensize = new Point2(Screen.width, Screen.height);
      for(int a = 0; a < _settings.Count; a++) {
         _settings[a].UpdateScale(screensize);
      }
   }
   #endregion

   int _sourceScreenHeight = 768,
       _sourceScreenWidth  = 1024;
}
}

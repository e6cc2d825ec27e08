/*
 * Converts screen pixels to world units for one orthographic camera, caching the ratio from its
 * orthographic size and the screen height; NeedsUpdate reports when either has changed since the
 * last UpdateScale.
 */
namespace Rapid.Unity {
using UnityEngine;

public class PixelCameraSettings {

   public PixelCameraSettings(Camera camera) {
      _pixelConvertCamera = camera;
      UpdateScale(new Point2(Screen.width, Screen.height));
   }

   int _height                   = 0;
   float _size                   = 0;
   float _worldToPixelsRatio     = 0.0f;
   float _pixelsToWorldRatio     = 0.0f;
   Camera _pixelConvertCamera;

   public bool NeedsUpdate {
      get {
         return (!Mathr.Approximately(_pixelConvertCamera.orthographicSize, _size) || _height != Screen.height);
      }
   }

   public float     PixelsToWorld(float pixels) {
      return pixels * _pixelsToWorldRatio;
   }

   public Vector2   PixelsToWorld(Vector2 pixels) {
      return pixels * _pixelsToWorldRatio;
   }

   internal void UpdateScale(Point2 screensize) {
      _height           = screensize.y;
      // Integer division, so odd heights round down. With height 768 and size 5, halfHeight is 384
      // and one pixel is 5/384, about 0.013 world units.
      float halfHeight    = screensize.y / 2;
      _size               = _pixelConvertCamera.orthographicSize;
      _worldToPixelsRatio     = halfHeight / _pixelConvertCamera.orthographicSize;
      _pixelsToWorldRatio     = _pixelConvertCamera.orthographicSize / halfHeight;
   }
}
}

/*
 * Sizes a 2D object in world units from pixel-based settings: each axis of the stored size is
 * converted by PixelTransformations.CalculateScale in its own mode and written to the target's
 * Size2. The target is the assigned IObject2D or, if none, the first one found on this GameObject.
 * The size is reapplied on start, on enable, when Size is set and when selected in the editor.
 */
namespace Rapid.Unity {
using UnityEngine;

[AddComponentMenu("Rapid/Pixel/Pixel Sizer")]
public class PixelSize : MonoExtended{

   #region properties
   [SerializeField]
   PixelSizeMode                 widthMode         = PixelSizeMode.None;

   [SerializeField]
   PixelSizeMode                 heightMode        = PixelSizeMode.None;

   [SerializeField]
   Vector2                       size              = Vector2.zero;

   IObject2D                     _scaleObject      = null;
   #endregion

   #region methods
   public IObject2D              Target {
      get {
         return _scaleObject;
      }
      set {
         _scaleObject                  = value;
      }
   }
   public Vector2                Size {
      get {
         return size;
      }
      set {
         size                          = value;
         UpdateSize();
      }
   }
   public Vector2                WorldSize {
      get {
         return _scaleObject.Size2;
      }
   }

   protected virtual void        Start() {
      if(_scaleObject == null) {
         var objects       = gameObject.GetInterfaces<IObject2D>();
         foreach(var o in objects) {
            _scaleObject         = o;
            break;
         }
      }
      UpdateSize();
   }
   void                          OnEnable() {
      UpdateSize();
   }

   public void                   UpdateSize() {
      // Nothing happens until a target exists; OnEnable can run before Start has found one.
      if(_scaleObject == null) return;
      if(PixelTransformations.Current == null) PixelTransformations.Initialize();
      // Axes in mode None keep the target's current width or height, since CalculateScale returns
      // the original size for unhandled modes.
      _scaleObject.Size2 = new Vector2(
         PixelTransformations.Current.CalculateScale(size.x, _scaleObject.Width,  widthMode, true, this.gameObject.layer),
         PixelTransformations.Current.CalculateScale(size.y, _scaleObject.Height, heightMode, false, this.gameObject.layer)
         );
   }
   #endregion

   void                    OnDrawGizmosSelected() {
      if(!enabled) return;

      if(_scaleObject == null) {
         var objects       = gameObject.GetInterfaces<IObject2D>();
         foreach(var o in objects) {
            _scaleObject         = o;
            break;
         }
      }
      UpdateSize();
   }
}
}

/*
 * Sets the x and y of its transform, local or world, to the point PixelPosition computes for
 * Layer, keeping z. It repositions on enable, on start and, through ExecuteInEditMode, while
 * selected in the editor; OnEnable first readies PixelTransformations.
 */
namespace Rapid.Unity {
using UnityEngine;
[AddComponentMenu("Rapid/Pixel/Pixel Place")]
[ExecuteInEditMode]
public class PixelPlace : MonoExtended {

   void                OnEnable() {
      PixelTransformations.Initialize();
      UpdatePosition();
   }

   protected virtual void Start() {
      UpdatePosition();
   }

   #region properties
   [SerializeField]
   protected PixelPosition parameters          = null;

   [SerializeField]
   protected bool local                        = true;
   #endregion

   #region methods
   public void UpdatePosition() {
      Vector2 target   = parameters.GetPosition(Layer);

      Vector3 position = local ? transform.localPosition : transform.position;
      position.x       = target.x;
      position.y       = target.y;
      if(local) {
         transform.localPosition = position;
      }else{
         transform.position = position;
      }
   }
   #endregion

   void OnDrawGizmosSelected() {
      if(enabled) {
         UpdatePosition();
      }
   }
}
}

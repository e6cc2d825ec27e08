/*
 * Serializable pixel placement: GetPosition converts the offset's x and y, each by its own mode,
 * to world units and adds the world point of the chosen screen anchor.
 * PixelTransformations.Current must be initialized before calling it.
 */
namespace Rapid.Unity {
using System;
using UnityEngine;

[Serializable]
public class PixelPosition {

   #region properties
   [SerializeField]
   private Vector2            position                    = default(Vector2);

   [SerializeField]
   private PixelSizeMode      xMode                       = PixelSizeMode.None;
   [SerializeField]
   private PixelSizeMode      yMode                       = PixelSizeMode.None;

   [SerializeField]
   private TextAnchor         anchor                      = TextAnchor.MiddleCenter;

   #endregion

   #region methods

   public Vector2             GetPosition(int layer) {
      return PixelTransformations.Current.CalculatePosition(position, xMode, yMode, layer) + PixelTransformations.Current.GetWorldFromScreenAnchor(anchor, Vector2.zero, layer);
   }
   #endregion
}
}

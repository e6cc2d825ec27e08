/*
 * Places the object at a point given in viewport coordinates of a camera, shifted by pixel and
 * world offsets. The position is recomputed in Awake, Start and whenever the component is enabled.
 * Either axis can be kept as it is, z is always kept, and Local writes the result to the local
 * position instead of the world position.
 */
using UnityEngine;
namespace ZalteVio
{
	public class CameraRelative : Rapid.Unity.MonoExtended
	{
		public Vector2 Position;
		public Vector2 PixelOffset;
		public Vector2 WorldOffset;
		public Camera TargetCamera;
		public bool Local;
		public bool IgnoreX;
		public bool IgnoreY;
		public bool DisableOnStart;
		protected override void Awake ()
		{
			base.Awake ();
			this.UpdatePosition ();
		}

		private void Start ()
		{
			this.UpdatePosition ();
			// Once disabled, the object stays where it was placed; enabling it again runs OnEnable
			// and updates the position.
			if (this.DisableOnStart) {
				base.enabled = false;
			}
		}

		private void OnEnable ()
		{
			this.UpdatePosition ();
		}

		public void UpdatePosition ()
		{
			if (this.TargetCamera == null) {
				this.TargetCamera = base.AppropriateCamera;
			}
			// With both axes ignored there is nothing to move, so it returns before reading the
			// camera.
			if (this.IgnoreX && this.IgnoreY) {
				return;
			}
			Vector3 position = (!this.Local) ? base.Position3 : base.transform.localPosition;
			// Viewport (0.5, 0.5) maps to the centre of the view, and (0, 0) to its bottom-left
			// corner.
			Vector3 worldPoint = this.TargetCamera.ViewportToWorldPoint (this.Position);
			// World units per pixel is the view height (twice orthographicSize) over pixelHeight, e.g.
			// size 5 on a 1000px screen gives 0.01, so a PixelOffset of 100 moves 1 unit.
			float unitsPerPixel = this.TargetCamera.orthographicSize * 2f / this.TargetCamera.pixelHeight;
			if (this.IgnoreX) {
				worldPoint.x = position.x;
			} else {
				worldPoint.x += this.PixelOffset.x * unitsPerPixel + this.WorldOffset.x;
			}
			if (this.IgnoreY) {
				worldPoint.y = position.y;
			} else {
				worldPoint.y += this.PixelOffset.y * unitsPerPixel + this.WorldOffset.y;
			}
			worldPoint.z = position.z;
			if (this.Local) {
				base.transform.localPosition = worldPoint;
			} else {
				base.transform.position = worldPoint;
			}
		}
	}
}

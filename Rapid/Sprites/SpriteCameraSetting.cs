namespace Rapid.Sprites
{
	using System;
	using Rapid.Collections;
	using Rapid.Unity;
	using Rapid.Xml;
	using UnityEngine;
	
	/// <summary>
	/// Contains settings and information about a camera for use with sorting managers.
	/// </summary>
	[Serializable]
	public sealed class SpriteCameraSetting
	{
		public Camera ReferenceCamera;
		public float PixelsPerUnit = 32.0f;
		private float _scale = 1.0f;
		
		public SpriteCameraSetting()
		{
		}

		public SpriteCameraSetting(Camera c)
		{
			ReferenceCamera = c;
		}
		
		/// <summary>
		/// Gets a scalar in use by the system to centralize and simplify all sprites.
		/// </summary>
		public float Scale
		{
			get {
				return _scale;
			}
		}
		
		/// <summary>
		/// Updates the scale from the pixels per unit setting.
		/// </summary>
		public void UpdateScale()
		{
			// For the default 32 pixels per unit the scale is 0.03125. Scale stays 1 until this is
			// called, and a PixelsPerUnit of 0 gives infinity.
			_scale = 1.0f / PixelsPerUnit;
		}
	}
}

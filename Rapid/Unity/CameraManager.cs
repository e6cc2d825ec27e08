/*
 * Maps each of the 32 layers to a camera whose culling mask includes that layer, so callers can
 * find the camera that draws an object. A static Current instance is created on first use by
 * Initialize or FindBestCamera, and Initialize on an existing instance rebuilds the map. When
 * several cameras draw the same layer, the one later in Camera.allCameras wins.
 */
using UnityEngine;

namespace Rapid.Unity
{
	public sealed class CameraManager
	{
		public static CameraManager Current = null;

		Camera[] _allCameras = null;
		/// <summary>
		/// Indexed by layer number; null where no camera draws that layer.
		/// </summary>
		Camera[] _cameraLayerLookup = new Camera[32];
		/// <summary>
		/// Scratch buffer filled by Mask.GetFlagArray with layer indices taken from a culling mask.
		/// </summary>
		int[] _indexBuffer = new int[32];

		public Camera[] AllCameras { get { return _allCameras; } }

		public CameraManager() { SetupCameras(); }

		public static void Initialize()
		{
			if(Current == null) Current = new CameraManager();
			else Current.SetupCameras();
		}

		public static void Dispose()
		{
			var manager = Current;
			// Current is cleared before the old instance is emptied.
			Current = null;

			if(manager != null) manager.DisposeInstance();
		}

		public static Camera FindBestCamera(GameObject gameObject)
		{
			if(Current == null) Initialize();

			return Current.FindBest(gameObject.layer);
		}

		public void DisposeInstance()
		{
			_allCameras = null;
			_cameraLayerLookup = null;
		}

		public void SetupCameras()
		{
			if(_cameraLayerLookup == null) _cameraLayerLookup = new Camera[32];
			else System.Array.Clear(_cameraLayerLookup, 0, _cameraLayerLookup.Length);

			// Entries from a previous setup are cleared, so no layer keeps a camera that is gone or
			// no longer draws it.
			_allCameras = Camera.allCameras;

			for(int i = 0; i < _allCameras.Length; ++i)
			{
				Camera c = _allCameras[i];
				int numFlags = Mask.GetFlagArray(c.cullingMask, _indexBuffer);

				// Later cameras overwrite earlier ones for shared layers.
				for(int j = 0; j < numFlags; ++j)
					_cameraLayerLookup[_indexBuffer[j]] = c;
			}
		}

		public Camera FindBest(int layer)
		{
			if(layer < 0 || layer >= 32)
				throw new System.Exception("Layer must be between 0..31 inputed " + layer);

			if(_cameraLayerLookup == null) Initialize();

			return _cameraLayerLookup[layer];
		}
	}
}

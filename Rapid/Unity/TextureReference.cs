using UnityEngine;

namespace Rapid.Unity
{
	/// <summary>
	/// A texture given directly (Texture) or by a path under Resources (ResourcePath), loaded on
	/// request.
	/// </summary>
	[System.Serializable]
	public class TextureReference
	{
		public Texture2D Texture;
		public string ResourcePath;

		/// <summary>
		/// True while Texture holds what Load took from Resources.
		/// </summary>
		bool _loaded = false;

		public Texture2D MainTexture
		{
			get { return Texture; }
			set
			{
				Texture = value;
				_loaded = false;
			}
		}

		/// <summary>
		/// True when a texture is there afterwards.
		/// </summary>
		public bool Load()
		{
			if(Texture != null) return true;
			if(string.IsNullOrEmpty(ResourcePath)) return false;

			Texture = Resources.Load(ResourcePath, ResourceDatabase.Texture2DType) as Texture2D;
			_loaded = Texture != null;
			return _loaded;
		}

		/// <summary>
		/// Releases a texture that Load took from Resources; one given directly stays.
		/// </summary>
		public void Unload()
		{
			if(!_loaded) return;
			Resources.UnloadAsset(Texture);
			Texture = null;
			_loaded = false;
		}
	}
}

using UnityEngine;

namespace Rapid.Unity
{
	/// <summary>
	/// A sound named by the Id of an AudioCollection of the scene's AudioEffectCollector. An empty
	/// Id is no sound: Play does nothing.
	/// </summary>
	[System.Serializable]
	public class AudioReference
	{
		public string Id;

		AudioCollection _handle;

		/// <summary>
		/// Finds the collection; an Id that is set but not found throws.
		/// </summary>
		public bool Initialize(object sender)
		{
			if(string.IsNullOrEmpty(Id)) return false;

			_handle = Find(Id);
			if(_handle == null)
				throw new System.Exception("Couldn't find sound \"" + Id + "\"!");
			return true;
		}

		/// <summary>
		/// Finds the collection; an Id that is set but not found only logs a warning.
		/// </summary>
		public bool TryInitialize()
		{
			if(string.IsNullOrEmpty(Id)) return false;

			_handle = Find(Id);
			if(_handle == null)
				Debug.LogWarning("Couldn't find sound \"" + Id + "\"!");
			return _handle != null;
		}

		/// <summary>
		/// A reference that was never initialized looks its collection up here.
		/// </summary>
		public void Play()
		{
			if(_handle == null && !string.IsNullOrEmpty(Id)) _handle = Find(Id);
			if(_handle != null) _handle.Play();
		}

		static AudioCollection Find(string id)
		{
			AudioEffectCollector collector = AudioEffectCollector.Current;
			return collector == null ? null : collector.FindCollection(id);
		}
	}
}

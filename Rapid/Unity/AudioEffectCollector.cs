using System.Collections.Generic;
using UnityEngine;

namespace Rapid.Unity
{
	/// <summary>
	/// Scene singleton holding the sound collections and the sound effects volume.
	/// </summary>
	[AddComponentMenu("Rapid/Managers/Audio Effect Collector")]
	public class AudioEffectCollector : MonoBehaviour
	{
		/// <summary>
		/// A volume setting from 0 to 1.
		/// </summary>
		[System.Serializable]
		public class VolumeSetting
		{
			public float Volume = 1.0f;
		}

		internal static AudioEffectCollector _current = null;

		public VolumeSetting SoundEffectsVolume = new VolumeSetting();
		public List<AudioCollection> SoundCollections = new List<AudioCollection>();

		bool _initialized = false;

		/// <summary>
		/// Before the collector's own Awake has run (other objects' Awake may come first), the
		/// collector in the scene is found and initialized here.
		/// </summary>
		public static AudioEffectCollector Current
		{
			get
			{
				if(_current == null)
				{
					var found = (AudioEffectCollector)FindObjectOfType(typeof(AudioEffectCollector));
					if(found != null) found.Initialize();
				}
				return _current;
			}
		}

		void Awake()
		{
			Initialize();
		}

		void OnDestroy()
		{
			for(int i = 0; i < SoundCollections.Count; ++i)
				SoundCollections[i].Shutdown();
			if(_current == this) _current = null;
		}

		void Initialize()
		{
			if(_initialized) return;
			_initialized = true;
			_current = this;
			for(int i = 0; i < SoundCollections.Count; ++i)
				SoundCollections[i].Initialize();
		}

		/// <summary>
		/// The first collection with the id, or null.
		/// </summary>
		public AudioCollection FindCollection(string id)
		{
			for(int i = 0; i < SoundCollections.Count; ++i)
				if(SoundCollections[i].Id == id) return SoundCollections[i];
			return null;
		}
	}
}

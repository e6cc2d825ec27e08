/*
 * Keeps a growable pool of GameObjects that each carry an AudioSource and AudioEffect for one
 * clip, and plays the clip through them. Initialize must run before any other member: it sets the
 * template source, destroys any earlier pool, sizes the list and can pre-create handles. Each Play
 * overload first checks the minimum-gap rule, takes a handle from Get, then sets position, pitch
 * and volume before playing it. Get picks an existing handle in ring order from the last one used,
 * and creates a new one only while the pool is below _maxNum.
 */
using System.Collections.Generic;
using UnityEngine;

namespace Rapid.Unity
{
	[System.Serializable]
	public sealed class AudioVariation
	{
		[SerializeField] AudioClip _clip;

		/// <summary>
		/// Pool of created handles, filled by CreateNew and searched by GetNext; _lastIndex points
		/// into it.
		/// </summary>
		List<AudioEffect> _handles;

		/// <summary>
		/// Upper bound on pooled handles; 0 or less means no limit in Get and GetNext.
		/// </summary>
		[SerializeField] int _maxNum = 0;
		/// <summary>
		/// Number of handles created up front in Initialize.
		/// </summary>
		[SerializeField] int _allocate = 0;

		/// <summary>
		/// When true, GetNext hands out the next handle in the ring even if it is still playing.
		/// </summary>
		[SerializeField] bool _overwriteFirstPlayed = true;
		[SerializeField] float _defaultVolume = 1.0f;
		[SerializeField] int _priority = 128;

		[SerializeField] float _randomVolumeMin = 1.0f;
		[SerializeField] float _randomVolumeMax = 1.0f;

		// Pitch randomization.
		[SerializeField] float _randomPitchMin = 1.0f;
		[SerializeField] float _randomPitchMax = 1.0f;

		[SerializeField] float _defaultPanLevel = 1.0f;

		// Don't play more than once in this time.
		[SerializeField] float _minTimeBetween = 0.0f;

		/// <summary>
		/// Ring position of the handle handed out last; GetNext starts searching after it.
		/// </summary>
		int _lastIndex = 0;
		AudioSource _audioSettings = null;
		bool _useRandomVolume = false;
		bool _useRandomPitch = false;
		/// <summary>
		/// Start value for the minimum-gap check; Initialize also resets it to -1.
		/// </summary>
		double _lastTimePlayed = -1;

		public AudioClip Clip { get { return _clip; } }

		public bool UseRandomPitch
		{
			get
			{
				// In the editor the flag is recomputed from the fields on each read, so inspector
				// edits apply at once; elsewhere the value cached in Initialize is used.
				if (Application.isEditor) _useRandomPitch = _randomPitchMin < _randomPitchMax;
				return _useRandomPitch;
			}
		}

		public int Instances { get { return _handles.Count; } }
		/// <summary>
		/// Example: _minTimeBetween 0.1, last play at 5.00 s, now 5.05 s: the gap 0.05 &lt;= 0.1,
		/// so the play is skipped.
		/// </summary>
		bool Skip { get { return _minTimeBetween > 0.0f && (RTime.RealTimeSinceStartup - _lastTimePlayed) <= _minTimeBetween; } }

		public void Initialize(AudioSource audioSettings)
		{
			_audioSettings = audioSettings;

			// Destroys handles from any earlier Initialize so a re-initialized variation does not
			// keep old objects.
			Shutdown();

			// The list is kept if it exists and is only created once, with a capacity of at least
			// 2.
			_handles = _handles ?? new List<AudioEffect>(Mathr.Max(2, Mathr.ClosestNextPowerOfTwo(Mathr.Max(_allocate, _maxNum))));

			_useRandomVolume = _randomVolumeMin < _randomVolumeMax;
			_useRandomPitch = _randomPitchMin < _randomPitchMax;

			_lastTimePlayed = -1.0f;

			if(_allocate > 0)
			{
				// Example: _allocate 600 with _maxNum 0 gives Clamp(600, 1, 512), so 512 handles
				// are created.
				int max = Mathr.Clamp(_allocate, 1, Mathr.Max(_maxNum, 512));

				for(int i = 0; i < max; ++i)
				{
					CreateNew();
				}
			}
		}

		public void Shutdown()
		{
			if(_handles == null) return;

			for(int i = 0; i < _handles.Count; ++i)
			{
				if(_handles[i] == null) continue;
				// DestroyImmediate is used in the editor because Destroy is not allowed outside
				// play mode.
				if(Application.isEditor)
				{
					UnityEngine.Object.DestroyImmediate(_handles[i].gameObject);
					continue;
				}
				UnityEngine.Object.Destroy(_handles[i].gameObject);
			}

			_handles.Clear();
		}

		public void SetVolume(float vol)
		{
			for(int i = 0; i < _handles.Count; ++i)
			{
				// Sets the volume directly, so it replaces any random volume chosen when the
				// handle was played.
				_handles[i].audio.volume = _defaultVolume * vol;
			}
		}

		public void Pause(bool p)
		{
			for(int i = 0; i < _handles.Count; ++i)
			{
				_handles[i].Pause(p);
			}
		}

		float GetVolumeScale()
		{
			float effectsVolume = AudioEffectCollector.Current.SoundEffectsVolume.Volume;
			// A random volume replaces _defaultVolume rather than scaling it. Example: effects
			// volume 0.5 and a random pick of 0.8 give 0.4.
			return effectsVolume * (_useRandomVolume ? UnityEngine.Random.Range(_randomVolumeMin, _randomVolumeMax) : _defaultVolume);
		}

		public float GetPitchScale()
		{
			if(UseRandomPitch) return GetRandomPitch();

			return 1.0f;
		}

		public float GetRandomPitch()
		{
			return UnityEngine.Random.Range(_randomPitchMin, _randomPitchMax);
		}

		public void Play(Vector3 pos, float vol)
		{
			if(Skip) return;

			var handle = Get();
			if(handle == null) return;

			// The gap timer starts only once a handle was obtained, so a play with no free handle
			// does not block later ones.
			_lastTimePlayed = RTime.RealTimeSinceStartup;

			handle.transform.position = pos;
			handle.audio.pitch = GetPitchScale();
			handle.Play(vol * GetVolumeScale());
		}

		public void Play(Vector3 pos, float vol, float pitchScale, float delay)
		{
			if(Skip) return;

			var handle = Get();
			if(handle == null) return;

			_lastTimePlayed = RTime.RealTimeSinceStartup;

			handle.transform.position = pos;
			handle.audio.pitch = (pitchScale * GetPitchScale());
			handle.Play(vol * GetVolumeScale(), delay);
		}

		public void Play(Vector3 pos)
		{
			if(Skip) return;

			var handle = Get();
			if(handle == null) return;

			_lastTimePlayed = RTime.RealTimeSinceStartup;

			handle.transform.position = pos;
			handle.audio.pitch = GetPitchScale();
			handle.Play(GetVolumeScale());
		}

		public void Play(float vol)
		{
			if(Skip) return;

			var handle = Get();
			if(handle == null) return;

			_lastTimePlayed = RTime.RealTimeSinceStartup;

			handle.transform.position = Vector3.zero;
			handle.audio.pitch = GetPitchScale();
			handle.Play(vol * GetVolumeScale());
		}

		public void Play(float vol, float pitchScale)
		{
			if(Skip) return;

			var handle = Get();
			if(handle == null) return;

			_lastTimePlayed = RTime.RealTimeSinceStartup;

			handle.transform.position = Vector3.zero;
			handle.audio.pitch = (pitchScale * GetPitchScale());
			handle.Play(vol * GetVolumeScale());
		}

		public void Play()
		{
			if(Skip) return;

			var handle = Get();
			if(handle == null) return;

			_lastTimePlayed = RTime.RealTimeSinceStartup;

			handle.transform.position = Vector3.zero;
			handle.audio.pitch = GetPitchScale();
			handle.Play(GetVolumeScale());
		}

		/// <summary>
		/// Unlike Play, this neither checks nor updates the minimum-gap timer, and it leaves the
		/// handle to the caller to play.
		/// </summary>
		public AudioEffect GetSpawn()
		{
			var handle = Get();

			if(handle != null)
			{
				handle.audio.pitch = GetPitchScale();
				handle.audio.volume = GetVolumeScale();
			}

			return handle;
		}

		public AudioEffect Get(int index)
		{
			return _handles[index];
		}

		public AudioEffect Get()
		{
			var handle = GetNext();
			if(handle != null) return handle;
			// Example: _maxNum 4 with 4 handles and none free returns null instead of growing.
			if(_maxNum > 0 && _handles.Count >= _maxNum) return null;

			return CreateNew();
		}

		internal AudioEffect CreateNew()
		{
			GameObject go = null;
			// The suffix is the 1-based slot the new handle will take in the pool.
			string name = "Sound_" + _clip.name + "_" + (_handles.Count + 1);

			if(_audioSettings != null)
			{
				// The template source's GameObject is cloned, so its other settings carry over to
				// every handle.
				go = (GameObject)UnityEngine.Object.Instantiate(_audioSettings.gameObject, Vector3.zero, Quaternion.identity);
				go.name = name;
			}
			else
			{
				go = new GameObject(name);
			}

			AudioSource source = go.GetComponent<AudioSource>();
			if(source == null) source = go.AddComponent<AudioSource>();

			source.clip = _clip;
			// Created silent and stopped; the Play methods and GetSpawn set the volume each time.
			source.volume = 0;
			source.panLevel = _defaultPanLevel;
			source.priority = _priority;
			source.Stop();

			AudioEffect handle = go.GetOrAddComponent<AudioEffect>();
			_handles.Add(handle);

			// The new handle counts as the last one used, so the next GetNext search starts after
			// it.
			_lastIndex = _handles.Count - 1;
			return handle;
		}

		AudioEffect GetNext()
		{
			int count = _handles.Count;

			if(count <= 0) return null;
			if(_lastIndex > count) _lastIndex = count; // precaution

			int max = _maxNum <= 0 ? count : Mathr.Clamp(count, 1, _maxNum);
			int i = 0;
			int j = _lastIndex + 1;
			AudioEffect handle = null;

			// Example: count 3, _lastIndex 1 and only free handles accepted: checks index 2, wraps
			// to 0, then stops on reaching 1 again.
			for(; j != _lastIndex && i < max; ++i, ++j) // make sure we dont get stuck
			{
				if(j >= count) j = 0;
				handle = _handles[j];

				if(_overwriteFirstPlayed || handle.IsFree)
				{
					_lastIndex = j;
					return handle;
				}
			}

			return null;
		}
	}
}

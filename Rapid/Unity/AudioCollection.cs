using System.Collections.Generic;
using UnityEngine;

namespace Rapid.Unity
{
	/// <summary>
	/// A named set of sound variations; each play picks one of them at random. AudioReference
	/// finds a collection by its Id, and ResourceCollector adds the collections to the effects, so
	/// a sound spawns like any effect: at a position, with the intensity as volume.
	/// </summary>
	[System.Serializable]
	public class AudioCollection : IEffectSpawner
	{
		public string Id;
		/// <summary>
		/// Template for the sources the variations create; null gives plain new sources.
		/// </summary>
		public AudioSource AudioSettings;
		public List<AudioVariation> Variations;

		string Rapid.Collections.IResource.Id { get { return Id; } }

		/// <summary>
		/// The length of the longest clip.
		/// </summary>
		public float LifeTime
		{
			get
			{
				float length = 0.0f;
				if(Variations == null) return length;
				for(int i = 0; i < Variations.Count; ++i)
					if(Variations[i].Clip != null) length = Mathr.Max(length, Variations[i].Clip.length);
				return length;
			}
		}

		public void Initialize()
		{
			if(Variations == null) return;
			for(int i = 0; i < Variations.Count; ++i)
				Variations[i].Initialize(AudioSettings);
		}

		public void Shutdown()
		{
			if(Variations == null) return;
			for(int i = 0; i < Variations.Count; ++i)
				Variations[i].Shutdown();
		}

		/// <summary>
		/// A random variation, or null when there are none.
		/// </summary>
		AudioVariation Pick()
		{
			if(Variations == null || Variations.Count == 0) return null;
			return Variations[UnityEngine.Random.Range(0, Variations.Count)];
		}

		public void Play()
		{
			var v = Pick();
			if(v != null) v.Play();
		}

		#region IEffectSpawner members
		public IEffect IGetEffect()
		{
			var v = Pick();
			return v == null ? null : v.GetSpawn();
		}

		public void Spawn(Vector3 position)
		{
			var v = Pick();
			if(v != null) v.Play(position);
		}

		/// <summary>
		/// Sound has no direction: the rotation is ignored here and below.
		/// </summary>
		public void Spawn(Vector3 position, Quaternion rotation)
		{
			Spawn(position);
		}

		public void SpawnIntensity(Vector3 position, float intensity)
		{
			var v = Pick();
			if(v != null) v.Play(position, intensity);
		}

		public void SpawnIntensity(Vector3 position, Quaternion rotation, float intensity)
		{
			SpawnIntensity(position, intensity);
		}

		public void SpawnDelayed(Vector3 position, Quaternion rotation, float delay)
		{
			SpawnDelayed(position, rotation, delay, 1.0f);
		}

		public void SpawnDelayed(Vector3 position, Quaternion rotation, float delay, float intensity)
		{
			var v = Pick();
			if(v != null) v.Play(position, intensity, 1.0f, delay);
		}

		/// <summary>
		/// A sound plays its clip out: the duration is ignored.
		/// </summary>
		public void SpawnDuration(Vector3 position, float duration)
		{
			Spawn(position);
		}
		#endregion
	}
}

using UnityEngine;

namespace Rapid.Unity
{
	/// <summary>
	/// One pooled sound source: the AudioSource on the same object, played and paused by its
	/// AudioVariation.
	/// </summary>
	[AddComponentMenu("Rapid/Audio/Audio Effect")]
	public class AudioEffect : MonoBehaviour, IEffect
	{
		bool _paused = false;

		/// <summary>
		/// A looping source plays until stopped.
		/// </summary>
		public bool OneShot { get { return !audio.loop; } }

		/// <summary>
		/// The length of the clip.
		/// </summary>
		public float LifeTime { get { return audio.clip == null ? 0.0f : audio.clip.length; } }

		/// <summary>
		/// Neither playing nor paused, so it can be taken for another sound.
		/// </summary>
		public bool IsFree { get { return !_paused && !audio.isPlaying; } }

		public void Play(float volume)
		{
			_paused = false;
			audio.volume = volume;
			audio.Play();
		}

		public void Play(float volume, float delay)
		{
			_paused = false;
			audio.volume = volume;
			audio.PlayDelayed(delay);
		}

		/// <summary>
		/// Pausing holds a playing sound; unpausing resumes only a sound this paused.
		/// </summary>
		public void Pause(bool pause)
		{
			if(pause)
			{
				if(!audio.isPlaying) return;
				audio.Pause();
				_paused = true;
				return;
			}

			if(!_paused) return;
			_paused = false;
			audio.Play();
		}
	}
}

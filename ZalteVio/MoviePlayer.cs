/*
 * Holds the movie list and plays a movie after a short delay, choosing local play, a free stream,
 * a download or a stream. Starting a movie silences the background music. Update fades the music
 * back in once the screen is touched after the movie and _musicFaderTimer has run down.
 */
using System.Collections;
using UnityEngine;
using Rapid;
using Rapid.Sprites;
using Rapid.Unity;

namespace ZalteVio
{
	public class MoviePlayer : MonoBehaviour, IMovieCollection
	{
		public float DilayTimmer = 0;
		public MovieInfo[] Movies;
		public MovieInfo[] MovieData { get { return Movies; } }
		public AudioSource Music;
		
		public MovieInfo _queuedMovie;
		private float _musicFaderTimer;
		private float _musicVolume = 1f;
		private bool _pausedMusic = false;
		private int MusicFade;
		
		void Start()
		{
			// Each movie looks up its icon sprite by id here, before any download shows it.
			for (int i = 0; i < Movies.Length; ++i)
			{
				MovieInfo video = Movies[i];
				
				// Initialize
				video.Initialize();
			}
		}

		void Update()
		{
			if (DilayTimmer > 0)
			{
				
				DilayTimmer -= RTime.Delta;
			}
			 
			if (MusicFade <= 0)
			{
				return;
			}
			
			if (_pausedMusic)
			{
				// The first touch inside the screen after the movie releases the pause.
				if (Input.touchCount > 0)
				{
					Vector2 pos = Input.touches[0].position;
					
					if (pos.x >= 0 && pos.y >= 0 && pos.x < Screen.width && pos.y < Screen.height)
					{
						_pausedMusic = false;
					}
				}
				return;
			}
			
			if (_musicFaderTimer > 0f)
			{
				_musicFaderTimer -= RTime.Delta;
				return;
			}
			
			if (!Music.isPlaying)
			{
				Music.mute = false;
				Music.gameObject.SetActive(true);
				Music.Play();
			}
			
			float vol = Music.volume;
			// Volume moves toward _musicVolume by 0.6 × SmoothDelta a frame, and reaching it ends
			// the fade.
			if (Mathr.SeekLinear(ref vol, _musicVolume, 0.6f * RTime.SmoothDelta)) MusicFade = 0; // stop fade
			Music.volume = vol;
		}
		
		public void PlayMovie(string id)
		{
			for (int i = 0; i < Movies.Length; ++i)
			{
				if (Movies[i].Id != id) continue;
				PlayMovie(Movies[i]);
				return;
			}
			
			Debug.Log("Did not find movie "+id);
		}
		
		private void PlayMovie(MovieInfo video)
		{
			// Debug:
			if (Application.isEditor)
			{
				Debug.Log("Clicked " + video.Id + " " + MovieLinker.Instance.GetServerUrl(video.Id));
				
				if (Input.GetKey(KeyCode.LeftAlt))
				{	
					Application.OpenURL(MovieLinker.Instance.LocalPath);
					return;
				} 
			}
			
			// If is streaming, break
			if (video.Downloading) return;
			if (video.Locked) return;
			
			// The music is silenced even when the delay timer blocks a new launch.
			OnPlayVideo();
			
			
			_queuedMovie = video;
			// Clicks while DilayTimmer runs only replace _queuedMovie, so the coroutine already
			// waiting launches the latest movie.
			if (DilayTimmer <= 0f) {
				
				StartCoroutine(LaunchMovie(0.5f));
				DilayTimmer = 0.6f;
			}
		}
		
		IEnumerator LaunchMovie(float delay)
		{
			yield return new WaitForSeconds(delay);
			
			MovieInfo video = _queuedMovie;
			_queuedMovie = null;
			
			// Play if file exists
			if (video.Local)
			{
				MovieLinker.Instance.StreamMovie(video.Id, true);
			}
			else if (video.Free && !video.FreeStreaming)
			{
				// Download the file and save, play 2nd time
				if (!video.HasStreamedFree)
				{
					// Each free play streams and counts one; with FreeStreamingAttempts at 3, the
					// first three plays stream and the fourth downloads.
					video.StreamedFree();
					MovieLinker.Instance.StreamMovie(video.Id, false);
				}
				else
				{
					MovieLinker.Instance.Download(video);
				}
			}
			else
			{
				MovieLinker.Instance.StreamMovie(video.Id, false);
			}
		}
		
		public void OnPlayVideo()
		{
			Music.volume = 0f;
			Music.mute = true;
			Music.Stop();
			Music.gameObject.SetActive(false);
			MusicFade = 1;
			_musicFaderTimer = 0.5f;
			_pausedMusic = true;
		}
	}
}

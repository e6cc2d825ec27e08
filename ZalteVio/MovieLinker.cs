/*
 * Streams movies or downloads them to the device, naming each file from the movie id, the language
 * and the resolution. Download starts the first request at once and queues later ones. Update
 * watches FileStreamer, and when it stops, settles the head of the queue, tells DownloadScreen and
 * starts the next. DownloadScreen reads the public queue's count to decide when to close.
 */
using UnityEngine;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Security.Cryptography;
using System.Text;
using Rapid;
using Rapid.Sprites;
using Rapid.Unity;
using Rapid.Unity.Localization;
using ZalteVio;

public class MovieLinker : MonoExtended
{
	public const string VideoFormat = "mp4";

	static public MovieLinker Instance = null;

	/// <summary>
	/// Batch size: the largest queue length since the batch began, reset when a download starts on
	/// an empty queue; the percent divides by it.
	/// </summary>
	public int DownlaodSize;
	public string ServerUrl;
	public string ServerMoviePath;
	
	public AudioReference QueueSound;
	public AudioReference FinishedSound;
	public AudioReference FailedSound;
	
	private string _resolution = "720P";
	private string _downloadId = string.Empty;
	/// <summary>
	/// The head is the download in progress; entries stay until FileStreamer stops on them.
	/// </summary>
	public List<MovieInfo> _downloadQueue = new List<MovieInfo>(2);
	public Color MovieBgColor = Color.black;
	
	public static string Md5Hash(string input, bool lowercase = false)
	{
		// Use input string to calculate MD5 hash
		MD5 md5  = new MD5CryptoServiceProvider();
		byte[] inputBytes = Encoding.ASCII.GetBytes(input);
		byte[] hash = md5.ComputeHash(inputBytes);
		
		// Convert the byte array to hexadecimal string
		StringBuilder sb = new StringBuilder();
		// "X2" gives two uppercase hex digits per byte, so the 16-byte MD5 hash becomes 32
		// characters.
		string format = lowercase ? "x2" : "X2";
		for (int i = 0; i < hash.Length; i++)
		{
			sb.Append(hash[i].ToString(format));
		}
		return sb.ToString();
	}
	
	public static long UnixTime()
	{
        DateTime epochStart = new DateTime(1970, 1, 1, 0, 0, 0, 0);
        DateTime now = DateTime.Now.ToUniversalTime();
        TimeSpan timeSpan = now - epochStart;
        return timeSpan.Ticks / TimeSpan.TicksPerSecond;
	}
	
	public static string HexTime(bool lowercase = false)
	{
		// "X2" only pads to at least two digits, so the whole value prints: 255 gives "FF", 5
		// gives "05".
		uint epoch = (uint) UnixTime();
		string format = lowercase ? "x2" : "X2";
		return epoch.ToString(format);
	}
	
	internal static string GetServerToken(string fileName)
        {
			return Md5Hash("<server-token-salt>"+fileName+HexTime(false));
        }
        
        internal static string GetMovieToken(string fileName)
        {
			return "/"+fileName;
        }
	
	
	protected override void Awake()
	{
		base.Awake ();

		Instance = this;
		
		QueueSound.Initialize(null);
		FinishedSound.Initialize(null);
		FailedSound.Initialize(null);

		enabled = false;
	}
	
	public string LocalPath
	{
		get { return Application.persistentDataPath+"/"; }
	}
	
	public string GetLocalPath(string source) { return LocalPath+GetMoviePath(source); }
	/// <summary>
	/// For source "m1" at 720P the result is "m1_&lt;language&gt;_720P.mp4", where the middle part
	/// is the current language as text.
	/// </summary>
	public string GetMoviePath(string source){ return source+"_"+LanguageDatabase.CurrentLanguage +"_"+_resolution+'.'+VideoFormat; }
	// ServerMoviePath starts with '/' (it is the path of the GET) and the token starts with '/', so
	// no '/' is put between them.
	public string GetServerUrl(string source) { return ServerUrl+GetServerLocalUrl(source); }
	/// <summary>
	/// Puts the movie path after ServerMoviePath with a leading '/', so "/videos" and "m1_..." give
	/// "/videos/m1_...".
	/// </summary>
	public string GetServerLocalUrl(string source) { return ServerMoviePath+GetMovieToken(GetMoviePath(source)); }
	
	public void StreamMovie(string source, bool local)
	{
		// start fullscreen movie streaming
		if (local)
		{
			string url = GetLocalPath(source);
			
			if (Debug.isDebugBuild)
			{
				Debug.Log("Streaming local video: " + url);
				if (Application.isEditor)
				{
					Application.OpenURL("file:"+url);
				}
			}
			
			LaunchMovie("file://" + url);
		}
		else
		{
			// Streaming is refused up front, with a 2.5 second error popup, when the device
			// reports no network.
			if (Application.internetReachability == NetworkReachability.NotReachable)
			{
				PopupDialog.ErrorInstance.Show(LanguageDatabase.GetText("NoServer"), 2.5f);
				return;
			}
			
			string url = "http://" + GetServerUrl(source);
			
			if (Debug.isDebugBuild)
			{
				Debug.Log("Streaming video:" + url);
			}
			if (Application.isEditor)
			{
				Application.OpenURL(url);
			}
			
			Handheld.SetActivityIndicatorStyle(AndroidActivityIndicatorStyle.Large);
			// Handheld.PlayFullScreenMovie pauses Unity during playback, so the indicator stays up
			// until the player returns.
			Handheld.StartActivityIndicator();
			LaunchMovie(url);
			Handheld.StopActivityIndicator();
		}
		
	}
	
	private void LaunchMovie(string source)
	{
		if (Debug.isDebugBuild)
		{
			Debug.Log("Playing video: " + source);
		}
		
		// Keeps the screen awake for the movie; EnableSleep restores the system setting after its
		// delay.
		Screen.sleepTimeout = SleepTimeout.NeverSleep;
		Handheld.PlayFullScreenMovie(source, MovieBgColor, FullScreenMovieControlMode.Full, FullScreenMovieScalingMode.AspectFit);
	}
	
	IEnumerator EnableSleep(float delay, bool wasInBackground)
	{
		yield return new WaitForSeconds(delay);
	
		Application.runInBackground = wasInBackground;
		Screen.sleepTimeout = SleepTimeout.SystemSetting;
	}
	
	public void Download(MovieInfo video)
	{
		if (video.Downloading)
		{
			Debug.Log(video.Id+" already downloading.");
			return;
		}
		
		video.Downloading = true;
		bool noDownloads = (_downloadQueue.Count <= 0);
		
		// The sound plays before the start attempt, so a failed start plays it and then the failed
		// sound.
		QueueSound.Play();
		
		// Show screen if no downloads are running
		if (noDownloads)
		{
			// On a failed start the flag is cleared and nothing is queued or shown.
			if (!StartDownload(video))
			{
				video.Downloading = false;
				return;
			}
			
			_downloadId = video.Id;
			// A new batch: the percent counts over this batch only.
			DownlaodSize = 0;
			DownloadScreen.Instance.Show(video.Icon);
		}
		else
		{
			DownloadScreen.Instance.Queue(video.Icon);
		}

		_downloadQueue.Add(video);	
		enabled = true;
	}
	
	bool StartDownload(MovieInfo video)
	{
		string failedMessage;
		int fileSize;
		// ServerUrl is "host" or "host:port" (streaming puts it in the URL whole); the socket takes
		// the host and the port apart.
		string[] server = ServerUrl.Split(':');
		// A port that isn't a number makes int.Parse throw; without a port, 80 is used.
		if (!FileStreamer.Instance.StartDownload(
				server[0],
				GetServerLocalUrl(video.Id),
				GetMoviePath(video.Id),
				out failedMessage,
				out fileSize,
				server.Length > 1 ? int.Parse(server[1]) : 80
			))
		{
			FailedSound.Play();
			PopupDialog.ErrorInstance.Show(failedMessage, 2.5f);
			return false;
		}
		
		// The size is stored in PlayerPrefs, and MovieInfo.UpdateState later checks the file on
		// disk against it.
		video.FileSize = fileSize;
		enabled = true;
		return true;
	}
	
	void Update()
	{
		if (DownlaodSize < _downloadQueue.Count)
			DownlaodSize = _downloadQueue.Count;
		
		// Update treats FileStreamer being disabled as the end of the head download and checks
		// DownloadCompleted to tell success from failure.
		if (!FileStreamer.Instance.enabled && _downloadQueue.Count != 0)
		{
			MovieInfo downloadedVideo = _downloadQueue[0];
			downloadedVideo.Downloading = false;
			// Removed before DownloadScreen.Dequeue runs, because Dequeue reads this count and
			// closes the screen when it is zero.
			_downloadQueue.RemoveAt(0);
			
			if(FileStreamer.Instance.DownloadCompleted)
			{
				downloadedVideo.OnDownloaded();
				PopupDialog.ShowPopup(LanguageDatabase.GetText("DownloadedMovie")+": \n"+downloadedVideo.Title, 3f);
				FinishedSound.Play();
			}
			else
			{
				PopupDialog.ShowPopup(LanguageDatabase.GetText("DownloadError") + "\n\"" + downloadedVideo.Title+"\"", 3f, true);
			}
			DownloadScreen.Instance.Dequeue();
			DownloadScreen.Instance.Percent = 0f;
			
			// Start next download
			if (_downloadQueue.Count <= 0)
			{
				enabled = false;
			}
			else
			{
				// Do next download
				downloadedVideo = _downloadQueue[0];
				_downloadId = downloadedVideo.Id;
				
				// Movies that fail to start are dropped one by one, each with its icon, until one
				// starts or the queue is empty.
				while (!StartDownload(downloadedVideo))
				{
					downloadedVideo.Downloading = false;
					_downloadQueue.RemoveAt(0);
					// Its icon goes too, and the screen closes when none is left.
					DownloadScreen.Instance.Dequeue();
					
					if (_downloadQueue.Count <= 0)
					{
						enabled = false;
						return;
					}
					
					downloadedVideo = _downloadQueue[0];
					_downloadId = downloadedVideo.Id;
				}
			}
		}
		// A cancel empties the queue and zeroes DownlaodSize: no percent then (it would be 0/0).
		else if (_downloadQueue.Count != 0)
		{
			// Finished downloads count as whole parts and the head adds its progress: with 3 in
			// the batch, 2 left and progress 0.5, it is 1/3 + 0.5/3 = 0.5.
			DownloadScreen.Instance.Percent = ((DownlaodSize - _downloadQueue.Count) * (1f / DownlaodSize)) + (FileStreamer.Instance.Progress * (1f / DownlaodSize));
		}
	}
	
	private bool SaveFile(WWW download)
	{
		if (Debug.isDebugBuild)
			Debug.Log("Saving file to " + GetLocalPath(_downloadId));
		
		try
		{
			using (System.IO.FileStream fs = new System.IO.FileStream(GetLocalPath(_downloadId), System.IO.FileMode.Create))
			{
				fs.Write(download.bytes, 0, download.bytes.Length);   
			}
		}
		catch
		{
			return false;
		}
		
		if (Debug.isDebugBuild)
			Debug.Log("Done saving file to " + _downloadId);
		
		return true; 
	}
}

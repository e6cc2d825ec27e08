/*
 * MovieInfo keeps each movie's state: its lock, download and on-disk flags sit in fields, while a
 * count under the plain id that unlocks it, a free-stream count and the expected file size live in
 * PlayerPrefs. MovieManagerScreen lays out one icon per movie in two grids, the not yet downloaded
 * ones under Anchor1 and the downloaded ones under Anchor2. A click on a downloaded movie asks to
 * delete it, and a click on any other starts its download. The grids are rebuilt on enable, after
 * a delete and by DownloadScreen after each finished download.
 */
using UnityEngine;
using Rapid;
using Rapid.Sprites;
using Rapid.Unity;
using Rapid.Unity.Gui;
using Rapid.Unity.Localization;

namespace ZalteVio
{
	[System.Serializable]
	public class MovieInfo
	{
		public string Id;
		public bool Free;
		public bool Local;
		public bool Hidden;
		public bool FreeStreaming;
		public int FreeStreamingAttempts = 3;
		
		private static bool HasKey(string id, int count = 1)
		{
			return (PlayerPrefs.HasKey(id) && (PlayerPrefs.GetInt(id) >= count));
		}
		
		private static int GetKeyCount(string id)
		{
			return (PlayerPrefs.HasKey(id) ? PlayerPrefs.GetInt(id) : 0);
		}
		
		public bool Locked { get; set; }
		public SpriteType Icon { get; set; }
		public bool Downloading { get; set; }
		
		public string Title { get { return LanguageDatabase.GetText(Id); } }
		
		public bool CanPlay 
		{
			// Playable when unlocked, or when free and either not FreeStreaming or with free
			// streams left; in every case it must not be downloading or hidden.
			get { return ((!Locked || Free && (!FreeStreaming || !HasStreamedFree)) && !Downloading && !Hidden); }
		}
		
		public bool HasStreamedFree
		{
			// True once the stream count reaches FreeStreamingAttempts; with the default of 3,
			// that is after three StreamedFree calls.
			get { return HasKey(Id + "_streamed", FreeStreamingAttempts); }
			set { PlayerPrefs.SetInt(Id + "_streamed", value ? FreeStreamingAttempts : 0); }
		}
		
		public void StreamedFree()
		{
			string key = Id + "_streamed";
			PlayerPrefs.SetInt(key, GetKeyCount(key) + 1);
		}
		
		public void Initialize()
		{
			Icon = SpriteDatabase.Current.FindSprite(Id);
		}
		
		public void UpdateState()
		{
			string path = MovieLinker.Instance.GetLocalPath(Id);
			Local = System.IO.File.Exists(path);
				
			// A file that exists while its download runs is not counted as local, and one whose
			// length differs from the stored FileSize is deleted.
			if (Local)
			{
				if (Downloading)
				{
					Local = false;
				}
				else
				{
					System.IO.FileInfo file = new System.IO.FileInfo(path);
					// FileSize reads 0 when never stored, so any non-empty file without a recorded
					// size fails this check.
					if (file.Length != FileSize)
					{
						Debug.LogWarning("Movie "+Id+" is incorrect size, deleting..");
						System.IO.File.Delete(path);
						Local = false;
					}
				}
			}
			
			Locked = (!Free && !Local && !HasKey(Id));
		}
		
		public void Delete()
		{
			if (Downloading) return;
			
			string path = MovieLinker.Instance.GetLocalPath(Id);
			if (System.IO.File.Exists(path))
			{
				System.IO.File.Delete(path);
				Local = false;
			}
		}
		
		public void OnDownloaded()
		{
			Local = true;
		}

		public int FileSize { get { return PlayerPrefs.GetInt(Id + "_size"); } set { PlayerPrefs.SetInt(Id + "_size", value); } }
	}
	
	public class MovieManagerScreen : MonoExtended, IGuiEventReciever
	{
		public GameObject Movies;
		
		public static MovieManagerScreen Instance = null;
		
		public EaseAnimator2 Animator;
		
		public Transform Anchor1;
		public Transform Anchor2;
		public Vector2 Spacing;
		
		public GameObject[] IconList;

		public Vector2 MovieIconScale = Vector2.one * 0.5f;
		
		private MovieInfo _deleteMov;
		
		protected override void Awake()
		{
			base.Awake ();
			Instance = this;
			SetActive(false);
		}
		
		public void OnEnable()
		{
		// All icons are hidden first, so the locked movies, which both loops skip, stay hidden;
		// IconList is indexed like Movies.
		foreach (GameObject icon in IconList)
		{
			icon.SetActive(false);
		}
			
			Vector3 iconPos = Vector3.zero;
			// The row width is twice Anchor1's distance from x = 0 in its parent, and both grids
			// use it.
			float wrapX = Mathr.Abs(Anchor1.localPosition.x) * 2f;
			MovieInfo[] movies = Movies.GetComponent<MoviePlayer>().Movies;
			
			for (int i = 0; i < movies.Length; i++)
			{
				MovieInfo movie = movies[i];
				if (movie.Local || movie.Locked)
					continue;
				
				IconList[i].SetActive(true);
				IconList[i].transform.parent = Anchor1;
				IconList[i].transform.localPosition = iconPos;
				
				// A width of 0.5 times 80 plus a Spacing.x of 10 advances 50; with wrapX 200 the
				// fourth icon brings x to 200, so the fifth starts a new row.
				iconPos.x += (IconList[i].GetComponent<SpriteRenderer>().bounds.size.x * 80) + Spacing.x;
				
				if (iconPos.x >= wrapX)
				{
					iconPos.x = 0;
					iconPos.y -= IconList[i].GetComponent<SpriteRenderer>().bounds.size.y + Spacing.y;
				}
			}
			//Local grid
				iconPos = Vector3.zero;
			
			for (int i = 0; i < movies.Length; i++)
			{
				MovieInfo movie = movies[i];
				if (!movie.Local || movie.Locked)
					continue;
				
				IconList[i].SetActive(true);
				IconList[i].transform.parent = Anchor2;
				IconList[i].transform.localPosition = iconPos;
				iconPos.x += (IconList[i].GetComponent<SpriteRenderer>().bounds.size.x * 80) + Spacing.x;
				
				if (iconPos.x >= wrapX)
				{
					iconPos.x = 0;
					iconPos.y -= IconList[i].GetComponent<SpriteRenderer>().bounds.size.y + Spacing.y;
				}
			}
			
			
		}
		
		void Update()
		{
			// Show disables this Update and Hide enables it, so the screen deactivates only after
			// the closing animation stops.
			if (!Animator.IsPlaying)
			{
				SetActive(false);
				gameObject.SetActive(false);
			}
		}
		
		public void Show()
		{
			SetActive(true);
			
			Animator.Play(0, false, 0.01f);
			enabled = false;
			
			SetActive(true);
		}
		
		public void Hide()
		{
			Animator.Play(0, true, 0.01f);
			enabled = true;
			SetActive(true);
		}
		
		private void OnDelete(bool yes)
		{
			if (yes)
			{
				_deleteMov.Delete();
				OnEnable();
			}
			
			// PopupDialogYesNo calls this before its own Hide, which then sets the hit mask to -1.
			Control.HitMask = Mask.SetFlagAt(0, LayerMask.NameToLayer("GuiLayer2"), true);
		}
		
		public void OnClick(IGuiClickable sender, WorldPointer pointer)
		{
			if (sender.Name == "close")
			{
				return;
			}
			
			MovieInfo movie;
			// "Movie:Toddler01" and "Movie:Toddler02" map to the first two movies, and any other
			// name except "close" maps to the third.
			if (sender.Name == "Movie:Toddler01")
			{
				movie = Movies.GetComponent<MoviePlayer>().Movies[0];
			}
			else if (sender.Name == "Movie:Toddler02")
			{
				movie = Movies.GetComponent<MoviePlayer>().Movies[1];
			}
			else
			{
				movie = Movies.GetComponent<MoviePlayer>().Movies[2];
			}
			
			if (movie.Local)
			{
				_deleteMov = movie;
				PopupDialogYesNo.Instance.Show(LanguageDatabase.GetText("DeleteMovie") + " \"" + LanguageDatabase.GetText(movie.Id) + "\"?", "yes", "no", OnDelete);
				Control.HitMask = Mask.SetFlagAt(0, LayerMask.NameToLayer("GuiLayer2"), true);
			}
			else
			{
				MovieLinker.Instance.Download(movie);
			}
		}
		
		public void OnSubmit(TextInput sender)
		{
		}
		
		public void OnSnap(ScrollList sender)
		{
		}
	}
}

using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using Rapid;
using Rapid.Sprites;
using Rapid.Unity;

namespace ZalteVio
{
	/// <summary>
	/// Progress overlay shown while movies download; the queue length it reacts to comes from
	/// MovieLinker.
	/// </summary>
	public class DownloadScreen : MonoExtended
	{
		public static DownloadScreen Instance;
		
		public EaseAnimator2 Animator;
		public Scale9Quad ProgressQuad;
		public float MinSize;
		public Scale9Quad BgQuad;
		public TextMesh PercentText;
		public TextMesh TitleText;
		public PoolReference IconPool;
		public Transform IconRoot;
		public float IconSpacing = 40f;
		public int MaxIcons = 10;
		
		private List<DownloadIcon> _downloadQueue = new List<DownloadIcon>();
		private int _percentNum = -1;
		
		
		/// <summary>
		/// Percent is clamped to 0..1; the bar width runs from MinSize to the background width. The
		/// text is only rebuilt when the rounded percent changes, e.g. 0.374 and 0.368 both show
		/// "37%".
		/// </summary>
		public float Percent
		{
			set
			{
				value = Mathr.Clamp01(value);
				ProgressQuad.Width = Mathr.Lerp(value, MinSize, BgQuad.Width);
				
				int percent = Mathr.RoundInt(value * 100f);
				if (_percentNum != percent)
				{
					_percentNum = percent;
					PercentText.text = (percent.ToString() + "%");
				}
			}
		}
		
		protected override void Awake()
		{
			base.Awake();

			Instance = this;
			
			SetActive(false);
		}
		
		void Start()
		{
			SetActive(false);
		}
		
		public void Show(SpriteType icon)
		{
			// A new batch: icons of a cancelled one (the menu only deactivates the screen) or still
			// fading out when the screen closed go back to the pool.
			foreach (Transform left in IconRoot) left.gameObject.SetActive(false);
			_downloadQueue.Clear();
			Queue(icon);
			
			if (!Active)
			{
				SetActive(true);
				Animator.Play(0, false);
			}
			Percent = 0f;
			// Disabled so Update cannot deactivate the screen while the open animation starts.
			enabled = false;
		}
		
		public void Queue(SpriteType icon)
		{
			// The icons line up from IconRoot, IconSpacing apart, in the order of the downloads.
			DownloadIcon downloadIcon = (DownloadIcon)IconPool.SpawnGet();
			downloadIcon.transform.parent = IconRoot;
			downloadIcon.transform.localPosition = new Vector3(_downloadQueue.Count * IconSpacing, 0f, 0f);
			downloadIcon.Show(icon, true);
			_downloadQueue.Add(downloadIcon);
		}
		
		public void Dequeue()
		{
			// The finished download's icon fades out (back to the pool); the others move up.
			_downloadQueue[0].FadeOut();
			_downloadQueue.RemoveAt(0);
			
			// Refreshes the manager grid so a finished movie moves to the local list.
			if (MovieManagerScreen.Instance != null && MovieManagerScreen.Instance.Active)
			{
				MovieManagerScreen.Instance.OnEnable();
			}
			
			// Checked after MovieLinker has removed the finished item, so zero means everything is
			// done and the screen closes.
			if (MovieLinker.Instance._downloadQueue.Count <= 0)
			{
				Animator.Play(0, true);
				enabled = true;
			}
			else
			{
				// Animate movement
				foreach (DownloadIcon downloadIcon in _downloadQueue)
				{
					downloadIcon.Move(new Vector2(-IconSpacing, 0f));
				}
			}
		}
		
		void Update()
		{
			if (!Animator.IsPlaying)
			{
				SetActive(false);
			}
		}
	}
}

/*
 * A pooled icon that fades its sprite in or out and glides by queued offsets each frame; a
 * fade-out that reaches zero despawns it back to the pool.
 */
using UnityEngine;
using Rapid;
using Rapid.Sprites;
using Sprite = Rapid.Sprites.Sprite;
using Rapid.Unity;

namespace ZalteVio
{
	public class DownloadIcon : PooledObject
	{
		public Sprite Icon { get; protected set; }
		
		private bool _fading = false;
		private float _fader = 0f;
		private bool _fadingOut = false;
		
		private bool _moving = false;
		private Vector2 _mover = Vector2.zero;
		
		public override void CacheComponents()
		{
			base.CacheComponents();
			
			Icon = GetComponent<Sprite>();
		}
		
		public void Show(SpriteType icon, bool fadeIn)
		{
			_fader = 0f;
			_fading = fadeIn;
			_fadingOut = false;
			
			Icon.SetType(icon);
			Icon.Opacity = 0;
			
			if (!Active) SetActive(true);
		}
		
		public void FadeIn()
		{
			_fader = 0f;
			_fading = true;
			_fadingOut = false;
		}
		
		public void FadeOut()
		{
			_fadingOut = true;
			_fading = true;
		}
		
		public void Move(Vector2 amount)
		{
			_mover += amount;
			_moving = true;
		}
		
		void Update()
		{
			if (_fading)
			{
				_fading = !Mathr.SeekLinear(ref _fader, _fadingOut ? 0f : 1f, 2f * RTime.SmoothDelta);
				Icon.OpacityPercent = _fader;
				
				// Only a finished fade-out despawns; a finished fade-in leaves the icon shown.
				if (!_fading && _fadingOut) DeSpawn();
			}
			
			if (_moving)
			{
				// Each frame covers 5 × SmoothDelta of the remaining offset, so the glide slows
				// near the target and stops once IsZero(0.5f) holds for the rest.
				Vector2 delta = _mover * 5f * RTime.SmoothDelta;
				_mover -= delta;
				_moving = !_mover.IsZero(0.5f);
				transform.localPosition += new Vector3(delta.x, delta.y, 0);
			}
		}
	}
}

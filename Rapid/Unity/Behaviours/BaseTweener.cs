/*
 * Drives a SimpleTween each frame and hands the sampled value to subclasses through OnAnimate and
 * OnDone. Playing means the component is enabled: Update advances the tween until it reports
 * completion, then calls OnDone and disables itself. Each Play, PlayFrom, In, Out and InOut sets
 * up the tween, renders the first frame and enables the component. _blockAuto stops the OnEnable
 * triggered by that enabling from replaying or rewinding over the state just set.
 */
using UnityEngine;

namespace Rapid.Unity.Behaviours
{
	public abstract class BaseTweener : MonoExtended, IObject, IAnimator, ITweener
	{
		public SimpleTween Tweener;

		public bool AutoResetOnEnable = false;
		public bool AutoPlayOnEnable = true;
		public bool DisableWhenDone = false;
		public bool DisableOnAwake = false;

		/// <summary>
		/// Length set in the inspector, captured in Awake so Reset and Rewind can restore it after
		/// a Play with a custom duration.
		/// </summary>
		float _defaultLength = 1.0f;
		bool _blockAuto = false;

		public bool IsPlaying { get { return enabled; } }

		public float AnimationPercent
		{
			get { return Tweener.Percent; }
			set { Tweener.Percent = value; }
		}

		public float AnimationTime
		{
			get { return Tweener.Time; }
			// The tween holds a percent, so the time is set as its share of the length.
			set { Tweener.Percent = value / Tweener.Length; }
		}

		public float CurrentValue { get { return Tweener.Sample(); } }

		public abstract void OnAnimate();
		public abstract void OnDone();

		protected override void Awake()
		{
			base.Awake();

			Tweener.Initialize();
			_defaultLength = Tweener.Length;

			if(DisableOnAwake) SetActive(false);
		}

		protected virtual void OnEnable()
		{
			if(Tweener == null) Tweener = new SimpleTween();

			if(_blockAuto)
			{
				_blockAuto = false;
				return; // skip affairs
			}

			if(AutoPlayOnEnable) Play();
			else if(AutoResetOnEnable) Rewind();
		}

		protected virtual void Update()
		{
			float delta = RTime.SmoothDelta;

			// A zero delta, such as while time is paused, leaves the tween and target untouched.
			if(delta <= 0.0f) return;

			bool done = !Tweener.AdvancePosition(delta);
			// The final frame is still drawn before OnDone runs.
			OnAnimate();

			if(done)
			{
				OnDone();

				enabled = false;

				if(DisableWhenDone) SetActive(false);
			}
		}

		void RunAnimation()
		{
			// If enabling or activating will fire OnEnable, its auto play or rewind is skipped
			// once so the tween just prepared is kept.
			_blockAuto = !enabled || !Active;

			enabled = true;
			if(!Active) SetActive(true);
		}

		public void Play()
		{
			Reset();
			OnAnimate();
			RunAnimation();
		}

		public void Play(float duration)
		{
			Reset(duration);
			OnAnimate();
			RunAnimation();

			Tweener.Length = duration;
		}

		public void PlayFrom(float percent)
		{
			Reset();
			Tweener.SetPercent(percent);
			OnAnimate();
			RunAnimation();
		}

		public void PlayFrom(float percent, float target)
		{
			Tweener.Length = _defaultLength;
			Tweener.Reset(percent, target);
			OnAnimate();
			RunAnimation();
		}

		public void PlayFrom(float percent, float target, float duration)
		{
			Tweener.Length = duration;
			Tweener.Reset(percent, target);
			OnAnimate();
			RunAnimation();
		}

		public void Out()
		{
			Tweener.Loop = LoopMode.None;
			PlayFrom(1.0f, 0.0f);
		}

		public void In()
		{
			Tweener.Loop = LoopMode.None;
			PlayFrom(0.0f, 1.0f);
		}

		public void InOut()
		{
			Tweener.Loop = LoopMode.PingPong;
			PlayFrom(0.0f, 1.0f);
			// Set after PlayFrom, whose Reset call comes before it.
			Tweener.Loops = 1;
		}

		public void Reset()
		{
			Tweener.Reset();
			Tweener.Length = _defaultLength;
		}

		public void Reset(float duration)
		{
			Tweener.Reset();
			Tweener.Length = duration;
		}

		public void Rewind()
		{
			Tweener.Rewind();
			Tweener.Length = _defaultLength;
		}

		public void Stop()
		{
			Rewind();
			enabled = false;

			if(DisableWhenDone) SetActive(false);
		}
	}
}

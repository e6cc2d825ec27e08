using UnityEngine;

namespace Rapid.Unity.Behaviours
{
	[AddComponentMenu("Rapid/Animation/Color Tweener")]
	public class ColorTweener : BaseTweener
	{
		public static System.Type ColorableType = typeof(IColorable);

		public IColorable Target; // unity only

		public Color32 StartColor;
		public Color32 EndColor;

		public Color32 CurrentColor { get { return Color32.Lerp(StartColor, EndColor, Tweener.Sample()); } }

		/// <summary>
		/// Looks up an IColorable on the object; when there is none, the tweener logs a warning and
		/// disables itself.
		/// </summary>
		public override void CacheComponents()
		{
			base.CacheComponents();
			if(Target != null) return;

			try
			{
				Target = gameObject.GetInheritedType<IColorable>(); // return type null check
				if(Target == null) throw new System.NullReferenceException();
			}
			catch
			{
				Debug.LogWarning(Name + " doesn't have a IColorable implementation!");
				Target = null;
				enabled = false;
			}
		}

		/// <summary>
		/// Applies the start colour right away so the target does not show its own tint before the
		/// first frame.
		/// </summary>
		private void Start()
		{
			Target.Tint = CurrentColor;
		}

		public override void OnAnimate()
		{
			Target.Tint = CurrentColor;
		}

		public override void OnDone()
		{
			Target.Tint = CurrentColor;
		}
	}
}

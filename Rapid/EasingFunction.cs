namespace Rapid {
	/// <summary>
	/// A baked functional delegate for easing values.
	/// </summary>
	public delegate float EasingFunction(float value, float start, float end);
}

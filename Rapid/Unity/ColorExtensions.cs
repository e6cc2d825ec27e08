/*
 * Color32 helpers: tolerance comparison of RGB, clamped interpolation and unpacking of a byte
 * array into colours.
 */
using UnityEngine;

namespace Rapid.Unity
{
	public static class ColorExtensions
	{
		public const string ColorSeparator = " ";
		public static readonly char[] ColorSplit = { ' ' };

		public static bool EqualsRgb(this Color32 a, Color32 b, byte delta)
		{
			// Alpha is ignored. Byte minus byte yields an int, so no wrap: b.r 2 with delta 5
			// gives a lower bound of -3.
			return Mathr.InRange(a.r, b.r - delta, b.r + delta)
				&& Mathr.InRange(a.g, b.g - delta, b.g + delta)
				&& Mathr.InRange(a.b, b.b - delta, b.b + delta);
		}

		public static Color32 Lerp(this float value, Color32 a, Color32 b)
		{
			// Values outside 0..1 return the end colours unchanged.
			if(value >= 1.0f) return b;
			if(value <= 0.0f) return a;

			return new Color32(
				Mathr.LerpByte(value, a.r, b.r),
				Mathr.LerpByte(value, a.g, b.g),
				Mathr.LerpByte(value, a.b, b.b),
				Mathr.LerpByte(value, a.a, b.a));
		}

		public static Color32[] FromByteArray(byte[] rgba)
		{
			if(rgba == null) return null;

			// Bytes are read as r, g, b, a; up to 3 trailing bytes that do not fill a colour are
			// ignored.
			Color32[] colors = new Color32[rgba.Length / 4];

			for(int i = 0, j = 0; i < colors.Length; ++i)
				colors[i] = new Color32(rgba[j++], rgba[j++], rgba[j++], rgba[j++]);

			return colors;
		}
	}
}

using System;

namespace Rapid {
	/// <summary>
	/// A random number generator.
	/// </summary>
	public interface IRandomNumberGenerator {
		/// <summary>
		/// Generates a random integer between the given range.
		/// </summary>
		/// <param name="min">The minimum possible value.</param>
		/// <param name="max">The maximum possible value.</param>
		/// <returns>A random integer.</returns>
		int Range(int min, int max);

		/// <summary>
		/// Generates a random floating-point number between the given range.
		/// </summary>
		/// <param name="min">The minimum possible value.</param>
		/// <param name="max">The maximum possible value.</param>
		/// <returns>A random floating-point.</returns>
		float Range(float min, float max);
	}
}

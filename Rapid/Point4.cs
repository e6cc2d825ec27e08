namespace Rapid {
	/// <summary>
	/// Integer 4-D point.
	/// </summary>
	public struct Point4 {
		public int x;
		public int y;
		public int z;
		public int w;

		public Point4(int x, int y, int z, int w) {
			this.x = x;
			this.y = y;
			this.z = z;
			this.w = w;
		}
	}
}

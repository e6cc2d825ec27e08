namespace Rapid {
	/// <summary>
	/// Integer 3-D point.
	/// </summary>
	public struct Point3 {
		public int x;
		public int y;
		public int z;

		public Point3(int x, int y, int z) {
			this.x = x;
			this.y = y;
			this.z = z;
		}
	}
}

namespace Rapid
{
    /// <summary>
    /// Frame times published by the global Clock once per tick.
    /// </summary>
    public static class RTime
    {
        public static Clock Clock;
        public static float Delta;
        public static float SmoothDelta;
        public static float RealDelta;
        public static float RealSmoothDelta;
        public static int FrameCount;
        public static double UnixTime;
        public static double FixedTime;
        public static double TimeSinceStartup;

        /// <summary>
        /// Read live from the global clock; 0 without one.
        /// </summary>
        public static double RealTimeSinceStartup {
            get {
                return Clock != null ? Clock.RealTimeSinceStartup : 0.0;
            }
        }
    }
}

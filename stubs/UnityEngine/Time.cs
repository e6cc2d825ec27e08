// Stand-in for the Unity engine (not the engine): only what the game's code calls.
using System.Diagnostics;

namespace UnityEngine
{
    /// <summary>Game time, advanced by the host's frames (Host.Frame).</summary>
    public static class Time
    {
        internal static float _time;
        internal static float _deltaTime;
        internal static int _frameCount;
        internal static float _timeScale = 1f;
        internal static float _fixedDeltaTime = 0.02f;
        internal static Stopwatch _clock = Stopwatch.StartNew();

        /// <summary>Scaled seconds since the start, at the beginning of this frame.</summary>
        public static float time
        {
            get { return _time; }
        }

        /// <summary>Scaled seconds of this frame.</summary>
        public static float deltaTime
        {
            get { return _deltaTime; }
        }

        public static float fixedDeltaTime
        {
            get { return _fixedDeltaTime; }
            set { _fixedDeltaTime = value; }
        }

        public static int frameCount
        {
            get { return _frameCount; }
        }

        public static float timeScale
        {
            get { return _timeScale; }
            set { _timeScale = value < 0f ? 0f : value; }
        }

        /// <summary>Real (wall clock) seconds since the start or the last Host.Reset.</summary>
        public static float realtimeSinceStartup
        {
            get { return (float)_clock.Elapsed.TotalSeconds; }
        }
    }
}

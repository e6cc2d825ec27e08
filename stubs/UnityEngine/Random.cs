// Stand-in for the Unity engine (not the engine): only what the game's code calls.
namespace UnityEngine
{
    // Seedable: setting seed restarts the sequence, so a host or test can repeat a run.
    public static class Random
    {
        private static int _seed = System.Environment.TickCount;
        private static System.Random _random = new System.Random(_seed);

        public static int seed
        {
            get { return _seed; }
            set
            {
                _seed = value;
                _random = new System.Random(value);
            }
        }

        // 0 to 1, both included.
        public static float value { get { return (float)(_random.Next(0, 16777217) / 16777216.0); } }

        // min to max, both included.
        public static float Range(float min, float max)
        {
            return min + (max - min) * value;
        }

        // min included, max excluded; min when they are equal, and above max up to min when max < min.
        public static int Range(int min, int max)
        {
            if (max < min)
                return min - _random.Next(0, min - max);
            return max == min ? min : _random.Next(min, max);
        }
    }
}

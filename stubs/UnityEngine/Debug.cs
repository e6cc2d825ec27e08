// Stand-in for the Unity engine (not the engine): only what the game's code calls.

namespace UnityEngine
{
    /// <summary>Messages go to the host's log (Host.Messages); lines are not drawn.</summary>
    public static class Debug
    {
        /// <summary>The stand-in runs as a development build.</summary>
        public static bool isDebugBuild
        {
            get { return true; }
        }

        public static void Log(object message)
        {
            Host.Log("Log: " + (message ?? "Null"));
        }

        public static void LogWarning(object message)
        {
            Host.Log("Warning: " + (message ?? "Null"));
        }

        public static void LogError(object message)
        {
            Host.Log("Error: " + (message ?? "Null"));
        }

        public static void DrawLine(Vector3 start, Vector3 end, Color color)
        {
        }

        public static void DrawLine(Vector3 start, Vector3 end, Color color, float duration)
        {
        }

        public static void DrawRay(Vector3 start, Vector3 dir, Color color)
        {
        }
    }
}

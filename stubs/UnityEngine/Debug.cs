// Stand-in for the Unity engine (not the engine): only what the game's code calls.

namespace UnityEngine
{
    /// <summary>Messages go to the host's log (Host.Messages); lines are recorded in Host.Drawn, not drawn.</summary>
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

        /// <summary>Recorded in Host.Drawn as a GL.LINES pair (the duration is not kept).</summary>
        public static void DrawLine(Vector3 start, Vector3 end, Color color)
        {
            Host.Draw(GL.LINES, start, color);
            Host.Draw(GL.LINES, end, color);
        }

        public static void DrawLine(Vector3 start, Vector3 end, Color color, float duration)
        {
            DrawLine(start, end, color);
        }

        public static void DrawRay(Vector3 start, Vector3 dir, Color color)
        {
            DrawLine(start, start + dir, color);
        }
    }
}

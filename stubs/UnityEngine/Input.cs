// Stand-in for the Unity engine (not the engine): only what the game's code calls.
using System.Collections.Generic;

namespace UnityEngine
{
    /// <summary>Screen size is set by the host (example or test).</summary>
    public static class Screen
    {
        public static int width { get; set; } = 1024;
        public static int height { get; set; } = 768;
        public static int sleepTimeout { get; set; } = SleepTimeout.SystemSetting;
    }

    public struct Touch
    {
        public int fingerId { get; set; }
        public Vector2 position { get; set; }
        public Vector2 deltaPosition { get; set; }
        public int tapCount { get; set; }
        public TouchPhase phase { get; set; }

        public Touch(int fingerId, Vector2 position, TouchPhase phase)
            : this()
        {
            this.fingerId = fingerId;
            this.position = position;
            this.phase = phase;
            tapCount = 1;
        }
    }

    /// <summary>
    /// Input state fed by the host: Set... members change the current state, EndFrame (called by the
    /// host loop at the end of each frame) makes it the previous state, from which the Down/Up edges come.
    /// </summary>
    public static class Input
    {
        static Vector3 s_mousePosition;
        static readonly bool[] s_mouse = new bool[3];
        static readonly bool[] s_mousePrev = new bool[3];
        static readonly HashSet<KeyCode> s_keys = new HashSet<KeyCode>();
        static readonly HashSet<KeyCode> s_keysPrev = new HashSet<KeyCode>();
        static Touch[] s_touches = new Touch[0];
        static string s_inputString = string.Empty;
        static string[] s_joystickNames = new string[0];

        public static Vector3 mousePosition { get { return s_mousePosition; } }
        public static Touch[] touches { get { return (Touch[])s_touches.Clone(); } }
        public static int touchCount { get { return s_touches.Length; } }
        public static string inputString { get { return s_inputString; } }
        public static DeviceOrientation deviceOrientation { get; set; } = DeviceOrientation.Portrait;

        public static Touch GetTouch(int index)
        {
            return s_touches[index];
        }

        public static bool GetMouseButton(int button)
        {
            return s_mouse[button];
        }

        public static bool GetMouseButtonDown(int button)
        {
            return s_mouse[button] && !s_mousePrev[button];
        }

        public static bool GetMouseButtonUp(int button)
        {
            return !s_mouse[button] && s_mousePrev[button];
        }

        public static bool GetKey(KeyCode key)
        {
            return s_keys.Contains(key);
        }

        public static bool GetKeyDown(KeyCode key)
        {
            return s_keys.Contains(key) && !s_keysPrev.Contains(key);
        }

        public static string[] GetJoystickNames()
        {
            return (string[])s_joystickNames.Clone();
        }

        // Host-feeding members.
        public static void SetMousePosition(Vector3 position)
        {
            s_mousePosition = position;
        }

        public static void SetMouseButton(int button, bool pressed)
        {
            s_mouse[button] = pressed;
        }

        public static void SetTouches(params Touch[] touches)
        {
            s_touches = touches ?? new Touch[0];
        }

        public static void SetKey(KeyCode key, bool pressed)
        {
            if (pressed)
                s_keys.Add(key);
            else
                s_keys.Remove(key);
        }

        public static void SetJoystickNames(params string[] names)
        {
            s_joystickNames = names ?? new string[0];
        }

        public static void SetInputString(string text)
        {
            s_inputString = text ?? string.Empty;
        }

        /// <summary>Rolls the pressed/released edges; the typed text lasts one frame.</summary>
        internal static void EndFrame()
        {
            for (int i = 0; i < s_mouse.Length; i++)
                s_mousePrev[i] = s_mouse[i];
            s_keysPrev.Clear();
            s_keysPrev.UnionWith(s_keys);
            s_inputString = string.Empty;
            // As on a device: a touch that began or moved stays still until the host moves it, and
            // an ended touch is gone in the next frame.
            var kept = new List<Touch>();
            foreach (var t in s_touches)
            {
                if (t.phase == TouchPhase.Ended || t.phase == TouchPhase.Canceled)
                    continue;
                var next = t;
                next.phase = TouchPhase.Stationary;
                next.deltaPosition = Vector2.zero;
                kept.Add(next);
            }
            s_touches = kept.ToArray();
        }
    }
}

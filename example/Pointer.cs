using System;
using System.Globalization;
using UnityEngine;

namespace Example
{
    /// <summary>
    /// The player's finger: a tap or drag at a screen point, fed to the stand-in's Input as the first
    /// touch and as mouse button 0, as a device reports a touch to both.
    /// </summary>
    public static class Pointer
    {
        const int MoveFrames = 10;

        /// <summary>The screen point that words[index..end) name: "x y" in pixels, or the centre of the named active object.</summary>
        public static Vector2 Target(string[] words, int index, int end)
        {
            float x, y;
            // Two numbers are a point; an object may be named as a number (the digit keys).
            if (end > index + 1 && float.TryParse(words[index], NumberStyles.Float, CultureInfo.InvariantCulture, out x)
                && float.TryParse(words[index + 1], NumberStyles.Float, CultureInfo.InvariantCulture, out y))
                return new Vector2(x, y);
            string name = string.Join(" ", words, index, end - index);
            GameObject go = GameObject.Find(name);
            // Find reads '/' as a path: a name holding one (a "link:" address) is looked up as it is.
            if (go == null)
            {
                foreach (UnityEngine.Object each in UnityEngine.Object.FindObjectsOfType(typeof(GameObject)))
                {
                    if (go == null && each.name == name)
                        go = (GameObject)each;
                }
            }
            if (go == null)
                throw new ArgumentException("no active object named " + name);
            return ScreenPoint(go);
        }

        /// <summary>Where the object shows on screen, through the camera that renders its layer.</summary>
        public static Vector2 ScreenPoint(GameObject go)
        {
            Vector3 center = go.transform.position;
            if (go.GetComponent<Collider>() != null)
                center = go.GetComponent<Collider>().bounds.center;
            else if (go.GetComponent<Renderer>() != null)
                center = go.GetComponent<Renderer>().bounds.center;
            Camera best = null;
            foreach (Camera cam in Camera.allCameras)
            {
                if ((cam.cullingMask & (1 << go.layer)) != 0 && (best == null || cam.depth > best.depth))
                    best = cam;
            }
            if (best == null)
                throw new ArgumentException("no camera shows " + go.name);
            return best.WorldToScreenPoint(center);
        }

        /// <summary>Press at start, move by delta over a few frames (none for a tap), release.</summary>
        public static void Drag(Vector2 start, Vector2 delta)
        {
            _level = Host.LoadedLevelName;
            Feed(start, TouchPhase.Began, true);
            Feed(start, TouchPhase.Stationary, true);
            Vector2 position = start;
            if (delta != Vector2.zero)
            {
                for (int i = 1; i <= MoveFrames; i++)
                {
                    position = start + delta * ((float)i / MoveFrames);
                    Feed(position, TouchPhase.Moved, true);
                }
            }
            Feed(position, TouchPhase.Ended, false);
            // The finger is off the screen: no touches from here on.
            Input.SetTouches();
            Host.Frame();
        }

        static Vector2 _last;
        static string _level;

        static void Feed(Vector2 position, TouchPhase phase, bool held)
        {
            // A level load outlasts a tap: a level that loaded during the gesture sees the finger lifted.
            bool lifted = Host.LoadedLevelName != _level;
            Input.SetMousePosition(position);
            Input.SetMouseButton(0, held && !lifted);
            // A device reports how far the touch moved since the last frame.
            if (lifted)
                Input.SetTouches();
            else
                Input.SetTouches(new Touch(0, position, phase) { deltaPosition = phase == TouchPhase.Began ? Vector2.zero : position - _last });
            _last = position;
            Host.Frame();
        }
    }
}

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
            float x;
            if (float.TryParse(words[index], NumberStyles.Float, CultureInfo.InvariantCulture, out x))
                return new Vector2(x, float.Parse(words[index + 1], CultureInfo.InvariantCulture));
            string name = string.Join(" ", words, index, end - index);
            GameObject go = GameObject.Find(name);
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
            Host.Frame();
        }

        static void Feed(Vector2 position, TouchPhase phase, bool held)
        {
            Input.SetMousePosition(position);
            Input.SetMouseButton(0, held);
            Input.SetTouches(new Touch(0, position, phase));
            Host.Frame();
        }
    }
}

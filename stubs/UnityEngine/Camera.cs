// Stand-in for the Unity engine (not the engine): only what the game's code calls.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
    /// <summary>
    /// Projections computed from the transform (position and right/up/forward axes, scale ignored as
    /// the engine does), orthographicSize or fieldOfView, the aspect of pixelRect and the screen size.
    /// </summary>
    public class Camera : Behaviour
    {
        float _aspect = -1f;

        public bool orthographic = false;
        public float orthographicSize = 5f;
        public float fieldOfView = 60f;
        public float nearClipPlane = 0.3f;
        public float depth = 0f;
        public int cullingMask = -1;
        /// <summary>Normalized viewport rectangle on the screen.</summary>
        public Rect rect = new Rect(0f, 0f, 1f, 1f);

        /// <summary>First enabled camera tagged "MainCamera", else the first live camera.</summary>
        public static Camera main
        {
            get
            {
                Camera[] cameras = allCameras;
                foreach (Camera c in cameras)
                {
                    if (c.gameObject.tag == "MainCamera")
                        return c;
                }
                return cameras.Length > 0 ? cameras[0] : null;
            }
        }

        /// <summary>Enabled cameras on active objects.</summary>
        public static Camera[] allCameras
        {
            get
            {
                var list = new List<Camera>();
                foreach (Object o in FindObjectsOfType(typeof(Camera)))
                {
                    var c = (Camera)o;
                    if (c != null && c.enabled && c.gameObject.activeInHierarchy)
                        list.Add(c);
                }
                return list.ToArray();
            }
        }

        public Rect pixelRect
        {
            get
            {
                return new Rect(rect.x * Screen.width, rect.y * Screen.height,
                                rect.width * Screen.width, rect.height * Screen.height);
            }
            set
            {
                rect = new Rect(value.x / Screen.width, value.y / Screen.height,
                                value.width / Screen.width, value.height / Screen.height);
            }
        }

        public float pixelHeight { get { return pixelRect.height; } }

        /// <summary>Width over height of pixelRect unless set.</summary>
        public float aspect
        {
            get
            {
                if (_aspect > 0f)
                    return _aspect;
                Rect r = pixelRect;
                return r.height > 0f ? r.width / r.height : 1f;
            }
            set { _aspect = value; }
        }

        // Half extents of the view at distance z along forward.
        void HalfExtents(float z, out float halfWidth, out float halfHeight)
        {
            halfHeight = orthographic ? orthographicSize : (float)Math.Tan(fieldOfView * 0.5 * Math.PI / 180.0) * z;
            halfWidth = halfHeight * aspect;
        }

        /// <summary>Viewport (0..1 in x and y, z = distance along forward) to world.</summary>
        public Vector3 ViewportToWorldPoint(Vector3 position)
        {
            float hw, hh;
            HalfExtents(position.z, out hw, out hh);
            Transform t = transform;
            return t.position
                + t.right * ((position.x * 2f - 1f) * hw)
                + t.up * ((position.y * 2f - 1f) * hh)
                + t.forward * position.z;
        }

        /// <summary>World to viewport (0..1 in x and y, z = distance along forward).</summary>
        public Vector3 WorldToViewportPoint(Vector3 position)
        {
            Transform t = transform;
            Vector3 d = position - t.position;
            float x = Vector3.Dot(d, t.right);
            float y = Vector3.Dot(d, t.up);
            float z = Vector3.Dot(d, t.forward);
            float hw, hh;
            HalfExtents(z, out hw, out hh);
            if (hw == 0f || hh == 0f)
                return new Vector3(0.5f, 0.5f, z);
            return new Vector3((x / hw + 1f) * 0.5f, (y / hh + 1f) * 0.5f, z);
        }

        public Vector3 ScreenToViewportPoint(Vector3 position)
        {
            Rect r = pixelRect;
            return new Vector3((position.x - r.x) / r.width, (position.y - r.y) / r.height, position.z);
        }

        public Vector3 ViewportToScreenPoint(Vector3 position)
        {
            Rect r = pixelRect;
            return new Vector3(r.x + position.x * r.width, r.y + position.y * r.height, position.z);
        }

        public Vector3 ScreenToWorldPoint(Vector3 position)
        {
            return ViewportToWorldPoint(ScreenToViewportPoint(position));
        }

        public Vector3 WorldToScreenPoint(Vector3 position)
        {
            return ViewportToScreenPoint(WorldToViewportPoint(position));
        }

        /// <summary>
        /// Ray from the near plane through the screen point: along forward when orthographic, from
        /// the camera position when perspective.
        /// </summary>
        public Ray ScreenPointToRay(Vector3 position)
        {
            Vector3 v = ScreenToViewportPoint(position);
            v.z = nearClipPlane;
            Vector3 origin = ViewportToWorldPoint(v);
            if (orthographic)
                return new Ray(origin, transform.forward);
            return new Ray(origin, origin - transform.position);
        }
    }
}

using System.Collections.Generic;
using System.IO;
using System.Reflection;
using Rapid.Collections;
using Rapid.Unity;
using UnityEngine;

namespace Rapid
{
    /// <summary>
    /// Extension methods on engine types. In namespace Rapid, so every Rapid namespace and every
    /// file with "using Rapid;" sees them. Colour extensions are in ColorExtensions, int.GetFlagAt is
    /// Mask.GetFlagAt.
    /// </summary>
    public static class UnityExtensions
    {
        #region GameObject
        /// <summary>
        /// The first component of type T on the object, or a new one when it has none.
        /// </summary>
        public static T GetOrAddComponent<T>(this GameObject gameObject) where T : Component
        {
            T c = gameObject.GetComponent<T>();
            if (c == null)
                c = gameObject.AddComponent<T>();
            return c;
        }

        /// <summary>
        /// The first component, in component order, that is a T (T is usually an interface), or
        /// null.
        /// </summary>
        public static T GetInheritedType<T>(this GameObject gameObject) where T : class
        {
            Component[] components = gameObject.GetComponents();
            for (int i = 0; i < components.Length; i++)
            {
                T c = components[i] as T;
                if (c != null)
                    return c;
            }
            return null;
        }

        /// <summary>
        /// Every component of the object that is a T, in component order.
        /// </summary>
        public static List<T> GetInterfaces<T>(this GameObject gameObject) where T : class
        {
            Component[] components = gameObject.GetComponents();
            List<T> result = new List<T>(components.Length);
            for (int i = 0; i < components.Length; i++)
            {
                T c = components[i] as T;
                if (c != null)
                    result.Add(c);
            }
            return result;
        }

        /// <summary>
        /// All components of the object, its Transform first.
        /// </summary>
        public static Component[] GetComponents(this GameObject gameObject)
        {
            return gameObject.GetComponents(typeof(Component));
        }

        /// <summary>
        /// Every component that is a T on the object and on all objects below it, depth first,
        /// inactive ones included.
        /// </summary>
        public static List<T> GetComponentsRecursive<T>(this GameObject gameObject) where T : class
        {
            List<T> result = new List<T>();
            AddComponentsRecursive(gameObject.transform, result);
            return result;
        }

        private static void AddComponentsRecursive<T>(Transform target, List<T> result) where T : class
        {
            result.AddRange(target.gameObject.GetInterfaces<T>());
            for (int i = 0; i < target.childCount; i++)
                AddComponentsRecursive(target.GetChild(i), result);
        }

        /// <summary>
        /// Whether the object's layer is in the layer mask (a mask of -1 holds every layer).
        /// </summary>
        public static bool LayerInMask(this GameObject gameObject, int mask)
        {
            return Mask.GetFlagAt(mask, gameObject.layer);
        }

        /// <summary>
        /// Copies the serialized field values (public fields and [SerializeField] fields) of each
        /// of the source's components onto the target's component of the same type, paired in
        /// order; with recursive, does the same for the children, paired by index.
        /// </summary>
        public static void ApplyChanges(this GameObject source, GameObject target, bool recursive)
        {
            if (source == null || target == null || source == target)
                return;

            List<Component> targets = new List<Component>(target.GetComponents());
            foreach (Component s in source.GetComponents())
            {
                if (s is Transform)
                    continue;
                for (int i = 0; i < targets.Count; i++)
                {
                    if (targets[i].GetType() != s.GetType())
                        continue;
                    CopySerializedFields(s, targets[i]);
                    targets.RemoveAt(i);
                    break;
                }
            }

            if (!recursive)
                return;

            Transform sourceTransform = source.transform;
            Transform targetTransform = target.transform;
            for (int i = 0; i < sourceTransform.childCount && i < targetTransform.childCount; i++)
                sourceTransform.GetChild(i).gameObject.ApplyChanges(targetTransform.GetChild(i).gameObject, true);
        }

        private static void CopySerializedFields(Component source, Component target)
        {
            for (System.Type t = source.GetType(); t != null && t != typeof(MonoBehaviour) && t != typeof(Component); t = t.BaseType)
            {
                foreach (FieldInfo f in t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                {
                    if (f.IsInitOnly)
                        continue;
                    if (!f.IsPublic && f.GetCustomAttributes(typeof(SerializeField), true).Length == 0)
                        continue;
                    f.SetValue(target, f.GetValue(source));
                }
            }
        }
        #endregion

        #region Transform
        /// <summary>
        /// Sets the local x and y; z stays.
        /// </summary>
        public static void SetLocalPosition(this Transform transform, float x, float y)
        {
            Vector3 p = transform.localPosition;
            p.x = x;
            p.y = y;
            transform.localPosition = p;
        }

        /// <summary>
        /// Sets the world x and y; z stays.
        /// </summary>
        public static void SetPosition(this Transform transform, Vector2 position)
        {
            Vector3 p = transform.position;
            p.x = position.x;
            p.y = position.y;
            transform.position = p;
        }

        /// <summary>
        /// Puts the transform under a parent at a local position.
        /// </summary>
        public static void SetParent(this Transform transform, Transform parent, Vector3 localPosition)
        {
            transform.parent = parent;
            transform.localPosition = localPosition;
        }
        #endregion

        #region Bounds, Rect
        /// <summary>
        /// The x and y extent of the bounds.
        /// </summary>
        public static Aabb2 Bounds2(this Bounds bounds)
        {
            Vector3 min = bounds.min;
            Vector3 max = bounds.max;
            return new Aabb2(min.x, min.y, max.x, max.y);
        }

        public static Vector2 Size(this Rect rect)
        {
            return new Vector2(rect.width, rect.height);
        }

        /// <summary>
        /// The point of the rectangle at the anchor, with y growing upward: TopLeft is
        /// (xMin, yMax), Center the centre.
        /// </summary>
        public static Vector2 GetAnchored(this Rect rect, RectangleAnchor2 anchor)
        {
            Vector2 half = new Vector2(rect.width * 0.5f, rect.height * 0.5f);
            Vector2 center = new Vector2(rect.x + half.x, rect.y + half.y);
            return center + VMath.GetOffset(anchor, half);
        }
        #endregion

        #region Vectors
        public static float Magnitude(this Vector3 v)
        {
            return Mathr.Sqrt(v.x * v.x + v.y * v.y + v.z * v.z);
        }

        public static float SqrMagnitude(this Vector2 v)
        {
            return v.x * v.x + v.y * v.y;
        }

        public static float SqrMagnitude(this Vector3 v)
        {
            return v.x * v.x + v.y * v.y + v.z * v.z;
        }

        public static float Dot(this Vector3 a, Vector3 b)
        {
            return a.x * b.x + a.y * b.y + a.z * b.z;
        }

        /// <summary>
        /// True when both components are within the tolerance of zero.
        /// </summary>
        public static bool IsZero(this Vector2 v, float tolerance)
        {
            return Mathr.Abs(v.x) <= tolerance && Mathr.Abs(v.y) <= tolerance;
        }

        /// <summary>
        /// The sum of the absolute components: (3, -4) gives 7.
        /// </summary>
        public static float AbsComponents(this Vector2 v)
        {
            return Mathr.Abs(v.x) + Mathr.Abs(v.y);
        }

        /// <summary>
        /// The whole point the vector lies in: each component rounded down, so (2.7, -0.5) gives
        /// (2, -1).
        /// </summary>
        public static Point2 Point(this Vector2 v)
        {
            return new Point2(Mathr.FloorInt(v.x), Mathr.FloorInt(v.y));
        }

        /// <summary>
        /// Rounds both components to the nearest whole unit, in place.
        /// </summary>
        public static void Snap(ref this Vector2 v)
        {
            v = new Vector2(Mathr.RoundInt(v.x), Mathr.RoundInt(v.y));
        }
        #endregion

        #region Point2
        public static Vector2 Vector(this Point2 p)
        {
            return new Vector2(p.x, p.y);
        }

        /// <summary>
        /// The centre of the unit cell at the point: (2, 3) gives (2.5, 3.5).
        /// </summary>
        public static Vector2 Center(this Point2 p)
        {
            return new Vector2(p.x + 0.5f, p.y + 0.5f);
        }
        #endregion

        #region Textures
        /// <summary>
        /// The texture's size in pixels.
        /// </summary>
        public static Point2 GetSize(this Texture texture)
        {
            return new Point2(texture.width, texture.height);
        }

        /// <summary>
        /// Sets every pixel to the colour. Like SetPixels32, it needs Apply afterwards.
        /// </summary>
        public static void Clear(this Texture2D texture, Color32 color)
        {
            Color32[] pixels = new Color32[texture.width * texture.height];
            for (int i = 0; i < pixels.Length; i++)
                pixels[i] = color;
            texture.SetPixels32(pixels);
        }

        /// <summary>
        /// A grid of the texture's pixels, row by row from the bottom row as GetPixels32 gives them.
        /// </summary>
        public static IGrid2<Color32> ToMap(this Texture2D texture)
        {
            return Grid2.CreateGrid(texture.GetSize(), texture.GetPixels32());
        }
        #endregion

        #region Numbers
        public static int RoundInt(this float value)
        {
            return Mathr.RoundInt(value);
        }

        /// <summary>
        /// '0'..'9' give 0..9, any other character -1.
        /// </summary>
        public static int ToDigit(this char c)
        {
            return StringTools.ToDigit(c);
        }
        #endregion

        #region BinaryReader
        /// <summary>
        /// Four floats: x, y, width, height (the order of UnityXml.SetRect).
        /// </summary>
        public static Rect ReadRect(this BinaryReader reader)
        {
            float x = reader.ReadSingle();
            float y = reader.ReadSingle();
            float width = reader.ReadSingle();
            float height = reader.ReadSingle();
            return new Rect(x, y, width, height);
        }

        /// <summary>
        /// Four floats: min x, min y, max x, max y (the order of UnityXml.SetAabb2).
        /// </summary>
        public static Aabb2 ReadAabb2(this BinaryReader reader)
        {
            float minX = reader.ReadSingle();
            float minY = reader.ReadSingle();
            float maxX = reader.ReadSingle();
            float maxY = reader.ReadSingle();
            return new Aabb2(minX, minY, maxX, maxY);
        }
        #endregion
    }
}

// Stand-in for the Unity engine (not the engine): only what the game's code calls.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;

namespace UnityEngine
{
    [Flags]
    public enum HideFlags
    {
        None = 0,
    }

    /// <summary>
    /// Base of everything the engine holds. A destroyed object compares equal to null and converts
    /// to false, as in the engine.
    /// </summary>
    public class Object
    {
        static int _nextId = 1;

        int _id;
        string _name = "";
        internal bool _destroyed;
        internal bool _dying;

        public HideFlags hideFlags { get; set; }

        public Object()
        {
            _id = _nextId++;
        }

        /// <summary>A component's name is its game object's name.</summary>
        public string name
        {
            get
            {
                Component c = this as Component;
                if (c != null)
                    return c._gameObject != null ? c._gameObject.name : "";
                return _name;
            }
            set
            {
                Component c = this as Component;
                if (c != null)
                {
                    if (c._gameObject != null)
                        c._gameObject.name = value;
                    return;
                }
                _name = value ?? "";
            }
        }

        public int GetInstanceID()
        {
            return _id;
        }

        public override string ToString()
        {
            return name + " (" + GetType().FullName + ")";
        }

        public static implicit operator bool(Object exists)
        {
            return !IsNull(exists);
        }

        public static bool operator ==(Object x, Object y)
        {
            bool xNull = IsNull(x);
            bool yNull = IsNull(y);
            if (xNull || yNull)
                return xNull && yNull;
            return ReferenceEquals(x, y);
        }

        public static bool operator !=(Object x, Object y)
        {
            return !(x == y);
        }

        static bool IsNull(Object o)
        {
            return ReferenceEquals(o, null) || o._destroyed;
        }

        // ---- creation ----

        public static Object Instantiate(Object original)
        {
            return InstantiateAt(original, false, Vector3.zero, Quaternion.identity);
        }

        public static Object Instantiate(Object original, Vector3 position, Quaternion rotation)
        {
            return InstantiateAt(original, true, position, rotation);
        }

        static Object InstantiateAt(Object original, bool place, Vector3 position, Quaternion rotation)
        {
            if (IsNull(original))
                throw new ArgumentException("The Object you want to instantiate is null.");

            GameObject go = original as GameObject;
            Component comp = original as Component;
            if (go == null && comp != null)
                go = comp.gameObject;

            if (go == null)
            {
                // An asset (material, texture, scriptable object...): a copy of its fields.
                Object copy = (Object)original.MemberwiseClone();
                // The copy above is shallow, so its arrays, lists and class fields are the
                // original's own objects; Unity's clone of an asset gets copies of its saved data.
                copy._id = _nextId++;
                copy._name = original._name + "(Clone)";
                copy.hideFlags = HideFlags.None;
                if (copy is ScriptableObject)
                    Host.AwakeScriptable((ScriptableObject)copy);
                return copy;
            }

            var map = new Dictionary<Object, Object>();
            GameObject clone;
            Host.BeginDefer();
            try
            {
                clone = CloneTree(go, null, map);
                clone.name = go.name + "(Clone)";
                if (place)
                {
                    clone.transform.localPosition = position;
                    clone.transform.localRotation = rotation;
                }
                else
                {
                    clone.transform.localPosition = go.transform.position;
                    clone.transform.localRotation = go.transform.rotation;
                }
                foreach (KeyValuePair<Object, Object> pair in map)
                {
                    Component src = pair.Key as Component;
                    if (src != null && !(src is Transform))
                        CopyFields(src, pair.Value, map);
                }
            }
            finally
            {
                Host.EndDefer();
            }

            if (comp != null)
                return map[comp];
            return clone;
        }

        static GameObject CloneTree(GameObject source, Transform parent, Dictionary<Object, Object> map)
        {
            var go = new GameObject(source.name, parent);
            map[source] = go;
            map[source.transform] = go.transform;
            go.layer = source.layer;
            go.tag = source.tag;
            go._activeSelf = source._activeSelf;
            go.transform.localPosition = source.transform.localPosition;
            go.transform.localRotation = source.transform.localRotation;
            go.transform.localScale = source.transform.localScale;

            foreach (Component c in source._components)
            {
                if (c is Transform)
                    continue;
                Component copy = go.CreateComponent(c.GetType());
                map[c] = copy;
                Behaviour b = c as Behaviour;
                if (b != null)
                    ((Behaviour)copy)._enabled = b._enabled;
            }

            foreach (Transform child in source.transform._children)
                CloneTree(child.gameObject, go.transform, map);
            return go;
        }

        const BindingFlags AllInstance = BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly;

        /// <summary>
        /// Copies what the engine saves of a component: a script's fields that are public or
        /// [SerializeField] (not [NonSerialized], not readonly) of a type the engine saves; an engine
        /// component's (the stand-in's) fields all. References into the cloned tree go to the clones;
        /// arrays, lists and [Serializable] classes are copied.
        /// </summary>
        static void CopyFields(object source, object target, Dictionary<Object, Object> map)
        {
            for (Type t = source.GetType(); t != null && t != typeof(MonoBehaviour) && t != typeof(Behaviour)
                 && t != typeof(Component) && t != typeof(Object); t = t.BaseType)
            {
                bool engine = t.Assembly == typeof(Object).Assembly;
                foreach (FieldInfo f in t.GetFields(AllInstance))
                {
                    if (f.IsLiteral || (!engine && !IsSaved(f)))
                        continue;
                    f.SetValue(target, CopyValue(f.GetValue(source), map, 0));
                }
            }
        }

        /// <summary>
        /// As a scene load leaves a script: a saved field of a [Serializable] class, an array or a list
        /// holds an instance (an empty one), never null; a saved string is empty, never null.
        /// </summary>
        internal static void FillSaved(object script, int depth = 0)
        {
            for (Type t = script.GetType(); t != null && t.Assembly != typeof(Object).Assembly; t = t.BaseType)
            {
                foreach (FieldInfo f in t.GetFields(AllInstance))
                {
                    Type ft = f.FieldType;
                    if (ft == typeof(string) && !f.IsLiteral && IsSaved(f) && f.GetValue(script) == null)
                        f.SetValue(script, string.Empty);
                    if (f.IsLiteral || !IsSaved(f) || !ft.IsClass || ft == typeof(string) || typeof(Object).IsAssignableFrom(ft)
                        || f.GetValue(script) != null || depth > 4)
                        continue;
                    if (ft.IsArray)
                        f.SetValue(script, Array.CreateInstance(ft.GetElementType(), 0));
                    else if (ft.GetConstructor(AllInstance, null, Type.EmptyTypes, null) != null)
                    {
                        object value = Activator.CreateInstance(ft, true);
                        if (!ft.IsGenericType)
                            FillSaved(value, depth + 1);
                        f.SetValue(script, value);
                    }
                }
            }
        }

        static bool IsSaved(FieldInfo f)
        {
            if (f.IsInitOnly || f.IsDefined(typeof(NonSerializedAttribute), false))
                return false;
            if (!f.IsPublic && !f.IsDefined(typeof(SerializeField), false))
                return false;
            return IsSavedType(f.FieldType);
        }

        static bool IsSavedType(Type t)
        {
            if (t.IsPrimitive || t.IsEnum || t == typeof(string) || typeof(Object).IsAssignableFrom(t))
                return true;
            // Nesting passes here, so int[][] or List<int[]> counts as saved, though Unity saves
            // no array or list whose elements are themselves arrays or lists.
            if (t.IsArray)
                return t.GetArrayRank() == 1 && IsSavedType(t.GetElementType());
            if (t.IsGenericType)
                return t.GetGenericTypeDefinition() == typeof(List<>) && IsSavedType(t.GetGenericArguments()[0]);
            if (t.Assembly == typeof(Object).Assembly)
                return t.IsValueType;
            if (t.Assembly == typeof(object).Assembly || typeof(Delegate).IsAssignableFrom(t) || t.IsAbstract || t.IsInterface)
                return false;
            return t.IsDefined(typeof(SerializableAttribute), false);
        }

        static object CopyValue(object value, Dictionary<Object, Object> map, int depth)
        {
            // A null stays null in the clone, while Unity saves no null for a string, array, list
            // or [Serializable] class field, so its clone would hold an empty one, as FillSaved
            // builds.
            if (value == null)
                return null;
            Object uo = value as Object;
            if (!ReferenceEquals(uo, null))
            {
                Object mapped;
                return map.TryGetValue(uo, out mapped) ? mapped : uo;
            }
            Type t = value.GetType();
            if (t.IsValueType || value is string || depth > 8)
                return value;
            if (t.IsArray)
            {
                Array src = (Array)value;
                Array dst = Array.CreateInstance(t.GetElementType(), src.Length);
                for (int i = 0; i < src.Length; i++)
                    dst.SetValue(CopyValue(src.GetValue(i), map, depth + 1), i);
                return dst;
            }
            if (t.IsGenericType && t.GetGenericTypeDefinition() == typeof(List<>))
            {
                IList src = (IList)value;
                IList dst = (IList)Activator.CreateInstance(t, src.Count);
                foreach (object item in src)
                    dst.Add(CopyValue(item, map, depth + 1));
                return dst;
            }
            if (t.Assembly != typeof(Object).Assembly && IsSavedType(t))
            {
                // The copy takes the value's runtime type, so a derived object in a field declared
                // as its base stays derived; Unity saves such a field as the declared type and
                // drops the derived fields.
                ConstructorInfo ctor = t.GetConstructor(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic, null, Type.EmptyTypes, null);
                if (ctor == null)
                    return value;
                object copy = ctor.Invoke(null);
                for (Type bt = t; bt != null && bt != typeof(object); bt = bt.BaseType)
                {
                    foreach (FieldInfo f in bt.GetFields(AllInstance))
                    {
                        if (IsSaved(f))
                            f.SetValue(copy, CopyValue(f.GetValue(value), map, depth + 1));
                    }
                }
                return copy;
            }
            return value;
        }

        // ---- destruction ----

        /// <summary>Destroys at the end of the frame (after the delay in seconds).</summary>
        public static void Destroy(Object obj)
        {
            Host.QueueDestroy(obj, 0f);
        }

        public static void DestroyImmediate(Object obj)
        {
            Host.DestroyNow(obj);
        }

        /// <summary>The object's root survives Application.LoadLevel.</summary>
        public static void DontDestroyOnLoad(Object target)
        {
            if (IsNull(target))
                return;
            GameObject go = target as GameObject;
            Component c = target as Component;
            if (go == null && c != null)
                go = c.gameObject;
            if (go != null)
                go.transform.root.gameObject._dontDestroyOnLoad = true;
        }

        // ---- queries ----

        /// <summary>The first component (or game object) of the type on an active object in the scene.</summary>
        public static Object FindObjectOfType(Type type)
        {
            Object[] found = Host.FindLive(type, true);
            return found.Length > 0 ? found[0] : null;
        }

        /// <summary>The components (or game objects) of the type on active objects in the scene.</summary>
        public static Object[] FindObjectsOfType(Type type)
        {
            return Host.FindLive(type, false);
        }
    }
}

// Stand-in for the Unity engine (not the engine): only what the game's code calls.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
    /// <summary>
    /// A named object holding components (always a Transform first), active flag, layer and tag.
    /// </summary>
    public sealed class GameObject : Object
    {
        internal readonly List<Component> _components = new List<Component>();
        internal bool _activeSelf = true;
        internal bool _dontDestroyOnLoad;
        internal bool _isPrefab;
        Transform _transform;
        string _tag = "Untagged";

        /// <summary>
        /// This is a plain field that takes any int, whereas Unity's layer property rejects values
        /// outside 0 to 31 with an error.
        /// </summary>
        public int layer;

        public GameObject(string name) : this(name, null)
        {
        }

        internal GameObject(string name, Transform parent)
        {
            this.name = name;
            _transform = new Transform();
            _transform._gameObject = this;
            _components.Add(_transform);
            if (parent != null)
            {
                _transform._parent = parent;
                parent._children.Add(_transform);
            }
            Host.Register(this);
        }

        public Transform transform
        {
            get { return _transform; }
        }

        public GameObject gameObject
        {
            get { return this; }
        }

        public string tag
        {
            get { return _tag; }
            // Any string is stored here, whereas Unity refuses a tag that is not defined in the
            // tag manager and reports an error.
            set { _tag = value; }
        }

        // ---- activation ----

        public bool activeSelf
        {
            get { return _activeSelf; }
        }

        /// <summary>Active itself and all its parents, and in the scene (a prefab is not).</summary>
        public bool activeInHierarchy
        {
            get
            {
                if (_destroyed)
                    return false;
                for (Transform t = _transform; t != null; t = t._parent)
                {
                    if (!t._gameObject._activeSelf || t._gameObject._dying)
                        return false;
                    if (t._parent == null && t._gameObject._isPrefab)
                        return false;
                }
                return true;
            }
        }

        /// <summary>OnEnable/OnDisable (and Awake on first activation) follow in the subtree.</summary>
        public void SetActive(bool value)
        {
            if (_activeSelf == value)
                return;
            _activeSelf = value;
            Host.Refresh(this);
        }

        // ---- components ----

        public T AddComponent<T>() where T : Component
        {
            return (T)AddComponent(typeof(T));
        }

        /// <summary>Adds the component (and the ones it requires); Awake and OnEnable follow on an active object.</summary>
        public Component AddComponent(Type componentType)
        {
            foreach (RequireComponent req in componentType.GetCustomAttributes(typeof(RequireComponent), true))
            {
                foreach (Type needed in new[] { req.m_Type0, req.m_Type1, req.m_Type2 })
                {
                    if (needed != null && GetComponent(needed) == null)
                        AddComponent(needed);
                }
            }
            return CreateComponent(componentType);
        }

        /// <summary>Unity 4's add by class name.</summary>
        public Component AddComponent(string className)
        {
            Type t = Host.FindComponentType(className);
            if (t == null)
            {
                Debug.LogError("AddComponent: the class named " + className + " could not be found.");
                return null;
            }
            return AddComponent(t);
        }

        internal Component CreateComponent(Type componentType)
        {
            if (componentType == typeof(Transform))
                return _transform;
            if (componentType.IsAbstract || !typeof(Component).IsAssignableFrom(componentType))
                throw new ArgumentException("AddComponent: " + componentType + " is not a concrete component type");
            Component c = (Component)Activator.CreateInstance(componentType, true);
            Object.FillSaved(c);
            c._gameObject = this;
            _components.Add(c);
            Host.Refresh(this);
            return c;
        }

        public T GetComponent<T>() where T : Component
        {
            return (T)GetComponent(typeof(T));
        }

        public Component GetComponent(Type type)
        {
            foreach (Component c in _components)
            {
                if (!c._destroyed && type.IsInstanceOfType(c))
                    return c;
            }
            return null;
        }

        /// <summary>By class name.</summary>
        public Component GetComponent(string type)
        {
            foreach (Component c in _components)
            {
                if (!c._destroyed && (c.GetType().Name == type || c.GetType().FullName == type))
                    return c;
            }
            return null;
        }

        public Component[] GetComponents(Type type)
        {
            var list = new List<Component>();
            foreach (Component c in _components)
            {
                if (!c._destroyed && type.IsInstanceOfType(c))
                    list.Add(c);
            }
            return list.ToArray();
        }

        // ---- shortcuts of Unity 4 ----

        public Renderer renderer { get { return GetComponent<Renderer>(); } }
        public Collider collider { get { return GetComponent<Collider>(); } }
        public AudioSource audio { get { return GetComponent<AudioSource>(); } }
        public Animation animation { get { return GetComponent<Animation>(); } }
        public ParticleSystem particleSystem { get { return GetComponent<ParticleSystem>(); } }

        // ---- lookup ----

        /// <summary>An active game object in the scene by name, or a path "a/b" from a root.</summary>
        public static GameObject Find(string name)
        {
            if (string.IsNullOrEmpty(name))
                return null;
            string[] parts = name.TrimStart('/').Split('/');
            foreach (GameObject go in Host.LiveObjects())
            {
                if (!go.activeInHierarchy || go.name != parts[parts.Length - 1])
                    continue;
                if (parts.Length == 1)
                    return go;
                // Walk the path upwards from the match.
                Transform t = go.transform;
                bool ok = true;
                for (int i = parts.Length - 2; i >= 0 && ok; i--)
                {
                    t = t._parent;
                    ok = t != null && t.name == parts[i];
                }
                if (ok && (!name.StartsWith("/") || t._parent == null))
                    return go;
            }
            return null;
        }
    }
}

// Stand-in for the Unity engine (not the engine): only what the game's code calls.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;

namespace UnityEngine
{
    /// <summary>
    /// The host's controls (the engine's part; not a Unity type). The program or test that hosts the
    /// game drives the frames, loads levels and reads the log through this class.
    ///
    /// Per frame (Frame): Time advances; a requested level loads; Start (once, before the first
    /// Update) on scripts that are enabled on active objects; FixedUpdate at fixed steps; OnTriggerEnter;
    /// OnMouseDown/OnMouseDrag/OnMouseUp to the collider under the pointer; Update; coroutines
    /// (null, WaitForSeconds, nested IEnumerator/Coroutine); Invoke timers; LateUpdate;
    /// WaitForEndOfFrame coroutines; Destroy requests; a level requested in this frame loads;
    /// Input's pressed/released edges roll.
    /// AddComponent calls Awake then OnEnable at once on an active object (Awake is put off until
    /// the object first becomes active); SetActive and enabled call OnEnable/OnDisable; Destroy calls
    /// OnDisable and OnDestroy. Messages are found by name on every script, private ones included.
    /// An exception thrown by a message is logged and kept in Exceptions, and the frame goes on.
    /// </summary>
    public static class Host
    {
        /// <summary>Every log line: Debug output ("Log: ", "Warning: ", "Error: "), device actions, exceptions.</summary>
        public static readonly List<string> Messages = new List<string>();

        /// <summary>Exceptions thrown by the game's messages, coroutines and invokes.</summary>
        public static readonly List<Exception> Exceptions = new List<Exception>();

        /// <summary>What Debug.DrawLine/DrawRay (as GL.LINES) and GL drew in this frame, one entry per vertex; nothing is drawn.</summary>
        public static readonly List<DrawnVertex> Drawn = new List<DrawnVertex>();

        public struct DrawnVertex
        {
            public int Mode;
            public Vector3 Position;
            public Color Color;
        }

        internal static void Draw(int mode, Vector3 position, Color color)
        {
            Drawn.Add(new DrawnVertex { Mode = mode, Position = position, Color = color });
        }

        /// <summary>Builds the named scene (set by the host); called by LoadLevel inside BuildScene.</summary>
        public static Action<string> LevelLoader;

        /// <summary>The level last loaded: its index in Application.LevelNames (-1 if not listed) and its name.</summary>
        public static int LoadedLevel = -1;
        public static string LoadedLevelName;

        /// <summary>Whether Log also writes each line to the console.</summary>
        public static bool Echo = true;

        /// <summary>Whether a frame lasts its deltaTime of real time, as the engine's frames do (Rapid's clock reads real time).</summary>
        public static bool Pace = true;
        static readonly System.Diagnostics.Stopwatch _pace = System.Diagnostics.Stopwatch.StartNew();

        static readonly List<GameObject> _objects = new List<GameObject>();
        static readonly List<Coroutine> _coroutines = new List<Coroutine>();
        static readonly List<InvokeEntry> _invokes = new List<InvokeEntry>();
        static readonly List<KeyValuePair<Object, float>> _pendingDestroy = new List<KeyValuePair<Object, float>>();
        static readonly List<GameObject> _deferred = new List<GameObject>();
        static readonly Dictionary<Type, Dictionary<string, MethodInfo>> _methods = new Dictionary<Type, Dictionary<string, MethodInfo>>();
        static readonly Dictionary<string, Type> _componentTypes = new Dictionary<string, Type>();
        static int _deferDepth;
        static bool _inFrame;
        static bool _inEndOfFrame;
        static float _fixedTime;
        static string _pendingLevel;
        static GameObject _mouseTarget;
        static HashSet<KeyValuePair<Collider, Collider>> _touching = new HashSet<KeyValuePair<Collider, Collider>>();

        sealed class InvokeEntry
        {
            public MonoBehaviour Owner;
            public string Method;
            public float Time;
        }

        // ================= the host's controls =================

        /// <summary>Runs one frame of deltaTime real seconds (scaled by Time.timeScale for game time).</summary>
        public static void Frame(float deltaTime = 1f / 60f)
        {
            double wait = deltaTime - _pace.Elapsed.TotalSeconds;
            if (Pace && wait > 0)
                System.Threading.Thread.Sleep(TimeSpan.FromSeconds(wait));
            _pace.Restart();
            _inFrame = true;
            try
            {
                Time._frameCount++;
                Drawn.Clear();
                Time._deltaTime = deltaTime * Time._timeScale;
                Time._time += Time._deltaTime;

                if (_pendingLevel != null)
                    LoadPendingLevel();

                // Start, also on scripts that a Start creates.
                for (int pass = 0; pass < 16; pass++)
                {
                    bool any = false;
                    foreach (MonoBehaviour mb in LiveScripts())
                    {
                        if (mb._started || !mb._live || mb._destroyed)
                            continue;
                        mb._started = true;
                        any = true;
                        Send(mb, "Start", null);
                    }
                    if (!any)
                        break;
                }

                if (Time._fixedDeltaTime > 0f)
                {
                    // Inside FixedUpdate deltaTime reads the fixed step, as in the engine.
                    float frameDelta = Time._deltaTime;
                    Time._deltaTime = Time._fixedDeltaTime;
                    while (_fixedTime + Time._fixedDeltaTime <= Time._time)
                    {
                        _fixedTime += Time._fixedDeltaTime;
                        CallAll("FixedUpdate");
                    }
                    Time._deltaTime = frameDelta;
                }

                Triggers();

                MouseEvents();

                CallAll("Update");

                foreach (Coroutine co in _coroutines.ToArray())
                {
                    if (co._done || co._waitingFor != null || co._endOfFrame)
                        continue;
                    if (!OwnerRuns(co))
                    {
                        Stop(co);
                        continue;
                    }
                    if (Time._frameCount >= co._resumeFrame && Time._time >= co._resumeTime)
                        Step(co);
                }

                foreach (InvokeEntry inv in _invokes.ToArray())
                {
                    if (inv.Owner._destroyed)
                    {
                        _invokes.Remove(inv);
                        continue;
                    }
                    if (Time._time < inv.Time)
                        continue;
                    _invokes.Remove(inv);
                    CallByName(inv.Owner, inv.Method);
                }

                CallAll("LateUpdate");

                // Each enabled camera renders: the live scripts on its object get OnPostRender.
                foreach (Camera cam in Camera.allCameras)
                {
                    foreach (Component c in cam.gameObject._components.ToArray())
                    {
                        MonoBehaviour mb = c as MonoBehaviour;
                        if (mb != null && mb._live && !mb._destroyed)
                            Send(mb, "OnPostRender", null);
                    }
                }

                _inEndOfFrame = true;
                foreach (Coroutine co in _coroutines.ToArray())
                {
                    if (co._done || !co._endOfFrame || co._waitingFor != null || Time._frameCount < co._resumeFrame)
                        continue;
                    if (!OwnerRuns(co))
                        Stop(co);
                    else
                        Step(co);
                }
                _inEndOfFrame = false;

                foreach (KeyValuePair<Object, float> d in _pendingDestroy.ToArray())
                {
                    if (d.Value > Time._time)
                        continue;
                    _pendingDestroy.Remove(d);
                    DestroyNow(d.Key);
                }

                if (_pendingLevel != null)
                    LoadPendingLevel();

                Input.EndFrame();
            }
            finally
            {
                _inFrame = false;
                _inEndOfFrame = false;
            }
        }

        /// <summary>Application.LoadLevel: the level loads at the end of this frame (or at the start of the next one).</summary>
        public static void RequestLoadLevel(string nameOrIndex)
        {
            _pendingLevel = nameOrIndex;
        }

        /// <summary>
        /// Loads a level now: destroys every object that is not DontDestroyOnLoad (prefabs stay), runs
        /// LevelLoader inside BuildScene (only logs if none is set), then sends OnLevelWasLoaded(index).
        /// </summary>
        public static void LoadLevel(string nameOrIndex)
        {
            int index;
            string name = nameOrIndex;
            string[] levels = Application.LevelNames;
            if (int.TryParse(nameOrIndex, out index))
            {
                if (levels != null && index >= 0 && index < levels.Length)
                    name = levels[index];
            }
            else
                index = levels != null ? Array.IndexOf(levels, nameOrIndex) : -1;

            Log("LoadLevel: " + name);
            foreach (GameObject go in _objects.ToArray())
            {
                if (go._destroyed || go.transform._parent != null || go._dontDestroyOnLoad || go._isPrefab)
                    continue;
                DestroyNow(go);
            }
            _mouseTarget = null;
            LoadedLevel = index;
            LoadedLevelName = name;

            if (LevelLoader == null)
                Log("No level loader: level " + name + " is empty");
            else
                BuildScene(() => LevelLoader(name));

            SendToAll("OnLevelWasLoaded", index);
        }

        /// <summary>
        /// Builds objects as a scene load does: Awake/OnEnable of everything added inside build are
        /// put off until build returns (so fields set after AddComponent are in place, as a scene's
        /// saved values are), then called object by object.
        /// </summary>
        public static void BuildScene(Action build)
        {
            BeginDefer();
            try
            {
                build();
            }
            finally
            {
                EndDefer();
            }
        }

        /// <summary>
        /// A prefab (an asset, not in the scene): no messages, not found by Find/FindObjectOfType,
        /// activeInHierarchy false, kept over level loads; Instantiate makes live copies. Parent its
        /// children to it before adding their components.
        /// </summary>
        public static GameObject CreatePrefab(string name)
        {
            var go = new GameObject(name);
            go._isPrefab = true;
            return go;
        }

        /// <summary>Sends a message (e.g. OnApplicationQuit, OnApplicationPause) to every script on an active object.</summary>
        public static void SendToAll(string message, object argument = null)
        {
            foreach (MonoBehaviour mb in Scripts())
            {
                if (!mb._destroyed && mb._gameObject.activeInHierarchy)
                    Send(mb, message, argument);
            }
        }

        /// <summary>Destroys every object (calling OnDisable/OnDestroy), clears timers, the log and Time.</summary>
        public static void Reset()
        {
            foreach (GameObject go in _objects.ToArray())
            {
                if (!go._destroyed && go.transform._parent == null)
                    DestroyNow(go);
            }
            _objects.Clear();
            _coroutines.Clear();
            _invokes.Clear();
            _pendingDestroy.Clear();
            _deferred.Clear();
            _deferDepth = 0;
            _pendingLevel = null;
            _mouseTarget = null;
            _touching.Clear();
            _fixedTime = 0f;
            LoadedLevel = -1;
            LoadedLevelName = null;
            Time._time = 0f;
            Time._deltaTime = 0f;
            Time._frameCount = 0;
            Time._timeScale = 1f;
            Time._fixedDeltaTime = 0.02f;
            Time._clock.Restart();
            lock (Messages)
                Messages.Clear();
            lock (Exceptions)
                Exceptions.Clear();
            Drawn.Clear();
        }

        /// <summary>Records a line (debug output, or what a device would do) and prints it.</summary>
        public static void Log(string message)
        {
            lock (Messages)
                Messages.Add(message);
            if (Echo)
                Console.WriteLine(message);
        }

        // ================= objects =================

        internal static void Register(GameObject go)
        {
            _objects.Add(go);
        }

        internal static GameObject[] LiveObjects()
        {
            return _objects.ToArray();
        }

        static List<MonoBehaviour> Scripts()
        {
            var list = new List<MonoBehaviour>();
            foreach (GameObject go in _objects)
            {
                foreach (Component c in go._components)
                {
                    MonoBehaviour mb = c as MonoBehaviour;
                    if (mb != null)
                        list.Add(mb);
                }
            }
            return list;
        }

        static List<MonoBehaviour> LiveScripts()
        {
            List<MonoBehaviour> list = Scripts();
            list.RemoveAll(mb => !mb._live);
            return list;
        }

        static void CallAll(string message)
        {
            foreach (MonoBehaviour mb in LiveScripts())
            {
                if (mb._live && mb._started && !mb._destroyed && FindMethod(mb.GetType(), message) != null)
                    Send(mb, message, null);
            }
        }

        internal static Object[] FindLive(Type type, bool firstOnly)
        {
            var list = new List<Object>();
            foreach (GameObject go in _objects)
            {
                if (!go.activeInHierarchy)
                    continue;
                if (type.IsInstanceOfType(go))
                    list.Add(go);
                foreach (Component c in go._components)
                {
                    if (!c._destroyed && type.IsInstanceOfType(c))
                        list.Add(c);
                }
                if (firstOnly && list.Count > 0)
                    break;
            }
            return list.ToArray();
        }

        internal static Type FindComponentType(string className)
        {
            Type found;
            if (_componentTypes.TryGetValue(className, out found))
                return found;
            foreach (Assembly asm in AppDomain.CurrentDomain.GetAssemblies())
            {
                Type[] types;
                try
                {
                    types = asm.GetTypes();
                }
                catch (ReflectionTypeLoadException e)
                {
                    types = e.Types;
                }
                foreach (Type t in types)
                {
                    if (t != null && (t.Name == className || t.FullName == className) && typeof(Component).IsAssignableFrom(t))
                    {
                        found = t;
                        break;
                    }
                }
                if (found != null)
                    break;
            }
            _componentTypes[className] = found;
            return found;
        }

        // ================= activation =================

        internal static void BeginDefer()
        {
            _deferDepth++;
        }

        internal static void EndDefer()
        {
            if (--_deferDepth > 0)
                return;
            _deferDepth = 0;
            while (_deferred.Count > 0)
            {
                GameObject[] batch = _deferred.ToArray();
                _deferred.Clear();
                foreach (GameObject go in batch)
                {
                    if (!go._destroyed)
                        RefreshTree(go.transform);
                }
            }
        }

        /// <summary>Brings the scripts of the object and its children in line with their active/enabled state.</summary>
        internal static void Refresh(GameObject go)
        {
            if (_deferDepth > 0)
            {
                if (!_deferred.Contains(go))
                    _deferred.Add(go);
                return;
            }
            RefreshTree(go.transform);
        }

        static void RefreshTree(Transform t)
        {
            foreach (Component c in t._gameObject._components.ToArray())
            {
                MonoBehaviour mb = c as MonoBehaviour;
                if (mb != null)
                    UpdateState(mb);
            }
            foreach (Transform child in t._children.ToArray())
                RefreshTree(child);
        }

        static void UpdateState(MonoBehaviour mb)
        {
            if (mb._destroyed)
                return;
            GameObject go = mb._gameObject;
            if (!mb._awoken && go.activeInHierarchy && !mb._dying)
            {
                mb._awoken = true;
                // A component that Awake adds is set up at once, but this script's OnEnable waits
                // until its Awake is done, as in the engine.
                mb._awaking = true;
                Send(mb, "Awake", null);
                mb._awaking = false;
            }
            bool live = mb._awoken && !mb._awaking && mb._enabled && !mb._dying && !mb._destroyed && go.activeInHierarchy;
            if (live != mb._live)
            {
                mb._live = live;
                Send(mb, live ? "OnEnable" : "OnDisable", null);
            }
            if (!go.activeInHierarchy || mb._dying)
            {
                foreach (Coroutine co in _coroutines.ToArray())
                {
                    if (co._owner == (object)mb)
                        Stop(co);
                }
            }
        }

        internal static void AwakeScriptable(ScriptableObject so)
        {
            Send(so, "Awake", null);
            Send(so, "OnEnable", null);
        }

        // ================= destruction =================

        internal static void QueueDestroy(Object obj, float delay)
        {
            if (obj == null)
                return;
            _pendingDestroy.Add(new KeyValuePair<Object, float>(obj, Time._time + delay));
        }

        internal static void DestroyNow(Object obj)
        {
            if (ReferenceEquals(obj, null) || obj._destroyed)
                return;
            GameObject go = obj as GameObject;
            Component comp = obj as Component;
            if (go != null)
            {
                if (go._dying)
                    return;
                go._dying = true;
                RefreshTree(go.transform);
                var all = new List<GameObject>();
                Collect(go.transform, all);
                foreach (GameObject g in all)
                {
                    foreach (Component c in g._components.ToArray())
                    {
                        MonoBehaviour mb = c as MonoBehaviour;
                        if (mb != null && mb._awoken && !mb._destroyed)
                            Send(mb, "OnDestroy", null);
                    }
                }
                if (go.transform._parent != null)
                    go.transform._parent._children.Remove(go.transform);
                foreach (GameObject g in all)
                {
                    g._destroyed = true;
                    foreach (Component c in g._components)
                        c._destroyed = true;
                    _objects.Remove(g);
                    if (g == (object)_mouseTarget)
                        _mouseTarget = null;
                }
            }
            else if (comp is Transform)
            {
                Debug.LogError("Destroying the transform component is not permitted; destroy the game object instead.");
            }
            else if (comp != null)
            {
                if (comp._dying)
                    return;
                comp._dying = true;
                MonoBehaviour mb = comp as MonoBehaviour;
                if (mb != null)
                {
                    UpdateState(mb);
                    if (mb._awoken)
                        Send(mb, "OnDestroy", null);
                }
                if (comp._gameObject != null)
                    comp._gameObject._components.Remove(comp);
                comp._destroyed = true;
            }
            else
            {
                if (obj is ScriptableObject)
                {
                    Send(obj, "OnDisable", null);
                    Send(obj, "OnDestroy", null);
                }
                obj._destroyed = true;
            }
        }

        static void Collect(Transform t, List<GameObject> all)
        {
            all.Add(t._gameObject);
            foreach (Transform child in t._children)
                Collect(child, all);
        }

        // ================= messages =================

        /// <summary>A method by name on the script's class or its bases (game classes only), private ones included.</summary>
        static MethodInfo FindMethod(Type type, string name)
        {
            Dictionary<string, MethodInfo> byName;
            if (!_methods.TryGetValue(type, out byName))
            {
                byName = new Dictionary<string, MethodInfo>();
                _methods[type] = byName;
            }
            MethodInfo found;
            if (byName.TryGetValue(name, out found))
                return found;
            for (Type t = type; t != null && t.Assembly != typeof(Host).Assembly && found == null; t = t.BaseType)
            {
                foreach (MethodInfo m in t.GetMethods(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                {
                    if (m.Name == name && m.GetParameters().Length <= 1 && !m.ContainsGenericParameters)
                    {
                        if (found == null || m.GetParameters().Length < found.GetParameters().Length)
                            found = m;
                    }
                }
            }
            byName[name] = found;
            return found;
        }

        /// <summary>Calls the message if the object has it; a returned IEnumerator runs as a coroutine.</summary>
        static void Send(Object target, string message, object argument)
        {
            MethodInfo m = FindMethod(target.GetType(), message);
            if (m == null)
                return;
            object result = null;
            try
            {
                ParameterInfo[] ps = m.GetParameters();
                if (ps.Length == 0)
                    result = m.Invoke(target, null);
                else
                {
                    object arg = argument;
                    if (arg == null && ps[0].ParameterType.IsValueType)
                        arg = Activator.CreateInstance(ps[0].ParameterType);
                    result = m.Invoke(target, new[] { arg });
                }
            }
            catch (TargetInvocationException e)
            {
                Report(e.InnerException ?? e);
                return;
            }
            catch (ArgumentException e)
            {
                Report(e);
                return;
            }
            IEnumerator routine = result as IEnumerator;
            MonoBehaviour mb = target as MonoBehaviour;
            if (routine != null && mb != null)
                StartCoroutine(mb, routine);
        }

        static void CallByName(MonoBehaviour target, string method)
        {
            MethodInfo m = FindMethod(target.GetType(), method);
            if (m == null || m.GetParameters().Length != 0)
            {
                Debug.LogError("Trying to Invoke method: " + target.GetType().Name + "." + method + " couldn't be called.");
                return;
            }
            Send(target, method, null);
        }

        static void Report(Exception e)
        {
            lock (Exceptions)
                Exceptions.Add(e);
            Log("Exception: " + e);
        }

        static void MouseEvents()
        {
            if (Input.GetMouseButtonDown(0))
            {
                _mouseTarget = PickCollider();
                if (_mouseTarget != null)
                    SendToObject(_mouseTarget, "OnMouseDown");
            }
            else if (_mouseTarget != null && Input.GetMouseButton(0))
                SendToObject(_mouseTarget, "OnMouseDrag");

            if (Input.GetMouseButtonUp(0))
            {
                if (_mouseTarget != null)
                    SendToObject(_mouseTarget, "OnMouseUp");
                _mouseTarget = null;
            }
        }

        static void SendToObject(GameObject go, string message, object argument = null)
        {
            foreach (Component c in go._components.ToArray())
            {
                MonoBehaviour mb = c as MonoBehaviour;
                if (mb != null && !mb._destroyed && go.activeInHierarchy)
                    Send(mb, message, argument);
            }
        }

        /// <summary>
        /// OnTriggerEnter(other) to both objects when an enabled collider's bounds start to overlap a
        /// trigger's, as the physics step does; as in the engine, one of the two needs a Rigidbody.
        /// </summary>
        static void Triggers()
        {
            var colliders = new List<Collider>();
            foreach (GameObject go in _objects)
            {
                foreach (Component c in go._components)
                {
                    Collider col = c as Collider;
                    if (col != null && !col._destroyed && col.enabled && go.activeInHierarchy)
                        colliders.Add(col);
                }
            }
            var now = new HashSet<KeyValuePair<Collider, Collider>>();
            foreach (Collider trigger in colliders)
            {
                foreach (Collider other in colliders)
                {
                    if (!trigger.isTrigger || other.gameObject == trigger.gameObject || now.Contains(new KeyValuePair<Collider, Collider>(other, trigger))
                        || (trigger.GetComponent<Rigidbody>() == null && other.GetComponent<Rigidbody>() == null) || !trigger.bounds.Intersects(other.bounds))
                        continue;
                    var pair = new KeyValuePair<Collider, Collider>(trigger, other);
                    now.Add(pair);
                    if (_touching.Contains(pair) || _touching.Contains(new KeyValuePair<Collider, Collider>(other, trigger)))
                        continue;
                    SendToObject(trigger.gameObject, "OnTriggerEnter", other);
                    SendToObject(other.gameObject, "OnTriggerEnter", trigger);
                }
            }
            _touching = now;
        }

        /// <summary>The nearest enabled collider on an active object whose bounds the main camera's ray through the pointer hits.</summary>
        static GameObject PickCollider()
        {
            Camera cam = Camera.main;
            if (cam == null)
                return null;
            Ray ray = cam.ScreenPointToRay(Input.mousePosition);
            GameObject best = null;
            float bestDistance = float.MaxValue;
            foreach (GameObject go in _objects)
            {
                // Layer 2 is "Ignore Raycast"; the camera's culling mask limits what it sees.
                if (go.layer == 2 || (cam.cullingMask & (1 << go.layer)) == 0 || !go.activeInHierarchy)
                    continue;
                foreach (Component c in go._components)
                {
                    Collider col = c as Collider;
                    float distance;
                    if (col == null || col._destroyed || !col.enabled)
                        continue;
                    if (col.bounds.IntersectRay(ray, out distance) && distance < bestDistance)
                    {
                        bestDistance = distance;
                        best = go;
                    }
                }
            }
            return best;
        }

        // ================= coroutines and invokes =================

        internal static Coroutine StartCoroutine(MonoBehaviour owner, IEnumerator routine)
        {
            if (routine == null)
                throw new NullReferenceException("routine is null");
            if (!owner._gameObject.activeInHierarchy || owner._dying)
            {
                Debug.LogError("Coroutine couldn't be started because the the game object '" + owner.name + "' is inactive!");
                return null;
            }
            var co = new Coroutine();
            co._owner = owner;
            co._routine = routine;
            _coroutines.Add(co);
            Step(co);
            return co;
        }

        static bool OwnerRuns(Coroutine co)
        {
            return !co._owner._destroyed && !co._owner._dying && co._owner._gameObject.activeInHierarchy;
        }

        /// <summary>Runs the routine to its next yield and notes what it waits for.</summary>
        static void Step(Coroutine co)
        {
            bool more;
            try
            {
                more = co._routine.MoveNext();
            }
            catch (Exception e)
            {
                Report(e);
                more = false;
            }
            if (co._done)
                return;
            if (!more)
            {
                Finish(co);
                return;
            }
            object y = co._routine.Current;
            co._endOfFrame = false;
            co._waitingFor = null;
            co._resumeTime = 0f;
            co._resumeFrame = Time._frameCount + 1;
            if (y is WaitForSeconds)
                co._resumeTime = Time._time + ((WaitForSeconds)y)._seconds;
            else if (y is WaitForEndOfFrame)
            {
                co._endOfFrame = true;
                co._resumeFrame = _inFrame && !_inEndOfFrame ? Time._frameCount : Time._frameCount + 1;
            }
            else if (y is Coroutine)
            {
                if (!((Coroutine)y)._done)
                    co._waitingFor = (Coroutine)y;
            }
            else if (y is IEnumerator)
            {
                Coroutine child = StartCoroutine(co._owner, (IEnumerator)y);
                if (child != null && !child._done)
                    co._waitingFor = child;
            }
        }

        static void Finish(Coroutine co)
        {
            co._done = true;
            _coroutines.Remove(co);
            foreach (Coroutine other in _coroutines.ToArray())
            {
                if (other._waitingFor == co && !other._done)
                {
                    other._waitingFor = null;
                    if (OwnerRuns(other))
                        Step(other);
                }
            }
        }

        static void Stop(Coroutine co)
        {
            co._done = true;
            _coroutines.Remove(co);
        }

        internal static void AddInvoke(MonoBehaviour owner, string method, float time)
        {
            _invokes.Add(new InvokeEntry { Owner = owner, Method = method, Time = Time._time + time });
        }

        static void LoadPendingLevel()
        {
            string level = _pendingLevel;
            _pendingLevel = null;
            LoadLevel(level);
        }
    }
}

/*
 * Manages reusable instances of a template GameObject and keeps a registry of such pools. Pool
 * finds the template's lowest-Priority IPooled component and pre-instantiates copies up to a cap.
 * On each request it scans its handle list round-robin for an object that reports itself
 * recyclable, and creates a new one only when none is free and the cap allows. Each new copy has
 * its ICloneable components paired by type with the template's, then initialized or cloned from
 * them, and listeners hear of creation, lease and destruction. PoolCollector loads, indexes, finds
 * and XML-serializes pools, registering effect templates with the current resource database; after
 * XML loading, Deserialized must run Initialize on each pool before it can spawn.
 */
using System;
using System.Collections.Generic;

using UnityEngine;

using Rapid.Xml;
using Rapid.Collections;

namespace Rapid.Unity
{
    #region Public
    /// <summary>
    /// Pool that spawns and recycles instances of a prefab
    /// </summary>
    [Serializable]
    public sealed class Pool : IEnumerable<IPooled>, IResource, ISpawner<IPooled>, IXmlSerializable
    {
        #region Parameters
        /// <summary>
        /// The object every instance is instantiated from. Initialize throws when it is null, and
        /// CreateObject throws too when running in the editor.
        /// </summary>
        [SerializeField]
        private UnityEngine.GameObject _prefab = null;
        /// <summary>
        /// Upper limit on instances; zero or less means no limit, since every check here tests for
        /// a positive value. It also sets the handle list's starting capacity, which is 8 when
        /// there is no limit.
        /// </summary>
        [SerializeField]
        private int _maxNum = 0;
        /// <summary>
        /// Amount of entities to allocate (on start, reset, etc)
        /// </summary>
        [SerializeField]
        private int _allocateNum = 0;
        /// <summary>
        /// When set, GetObject skips the free-object scan and hands out the next handle in turn,
        /// whether or not that object is still in use.
        /// </summary>
        [SerializeField]
        private bool _forceRecycleOldest = false;
        [SerializeField]
        private bool _editable = false;
        [SerializeField]
        private bool _saveAndLoad = true;
        [SerializeField]
        private string _category = "Generic";
        /// <summary>
        /// When set, each new instance takes the template's exact name instead of the name Unity
        /// gives an instantiated copy.
        /// </summary>
        [SerializeField]
        private bool _keepOriginalName = false;
        /// <summary>
        /// Picks CloneFlat, which covers only components listed in the two IPooled component
        /// caches, over CloneRecursive, which walks the whole hierarchy by child name. No XML
        /// attribute carries it, so LoadSettingsNode leaves its serialized value as it is.
        /// </summary>
        [SerializeField]
        private bool _lazyClone = false;
        /// <summary>
        /// When set, every requested or creation position has its z replaced by the template's
        /// local z before use.
        /// </summary>
        [SerializeField]
        private bool _lockZ = false;

        /// <summary>
        /// Set by PoolCollector to the pool's position in its list; both constructors start it at
        /// -1.
        /// </summary>
        public int Index { set { _index = value; } }
        /// <summary>
        /// Pools are looked up by this value, so when two templates share a name, lookups in
        /// PoolCollector return the first one in its list.
        /// </summary>
        [SerializeIgnore]
        public string Id { get { return (_prefab != null) ? _prefab.name : "Unidentified"; } }
        public GameObject Prefab { get { return _prefab; } }
        public IPooled IPooledPrefab 
        { 
            get 
            { 
                // Resolved on first read and cached; GetBestImplementor throws here when the
                // template has no IPooled component.
                if (_prefab == null)
                    return null;
                else
                {
                    if (_prefabPooled == null)
                        _prefabPooled = GetBestImplementor(_prefab, true); 
                    return _prefabPooled; 
                }
            } 
        }
        public int MaxNum { get { return _maxNum; } }
        public bool Editable { get { return _editable; } set { _editable = value; } }

        public static readonly Type IPooledType = typeof(IPooled);
        /// <summary>
        /// Passed to Unity's GetComponents(Type) so that only ICloneable components of a source
        /// object are fetched.
        /// </summary>
        public static readonly Type IClonableType = typeof(ICloneable);

        #endregion

        /// <summary>
        /// Amount of instances spawned by this pool
        /// </summary>
        public int Instances { get { return _handles.Count; } }
        
        private int _index;

        /// <summary>
        /// Cached by Reset. AllocateObjects, GetObject and the lockZ paths read the template's
        /// local position from it, so Initialize must have run first.
        /// </summary>
        private Transform _prefabTransform = null;
        /// <summary>
        /// Set by Reset and FromXml and cleared by Destroy. AccessPrefab returns it in play mode,
        /// and CloneFlat copies from it.
        /// </summary>
        private IPooled _prefabPooled = null;

        /// <summary>
        /// Every instance this pool created, in creation order; the scans use list positions as
        /// handle indices.
        /// </summary>
        private List<IPooled> _handles = null;
        /// <summary>
        /// Round-robin cursor holding the index of the last handle handed out. CreateObject sets it
        /// to Count, one past the end, so the next scan starts again at index 0.
        /// </summary>
        private int _lastIndex = 0;

        /// <summary>
        /// Scratch list shared by InitializeRecursive and CloneRecursive that holds target
        /// components not yet paired. Each recursion level clears it, which works because a level
        /// finishes its matching before descending into children.
        /// </summary>
        private List<ICloneable> _tempClones = null;

        /// <summary>
        /// Listeners are called in the order they were added. Destroy does not clear them, so they
        /// carry over when the pool is reinitialized.
        /// </summary>
        List<ISpawnerListener<IPooled>> _listeners = new List<ISpawnerListener<IPooled>>(2);

        public void AddListener(ISpawnerListener<IPooled> listener) { _listeners.Add(listener); }

        #region Constructors

        public Pool() : base() 
        {
            _index = -1;
        }
        public Pool(XmlNode node)
        {
            _index = -1;
            // Only the template and settings are loaded here; no instances exist until Initialize
            // runs.
            FromXml(node);
        }

        #endregion

        #region Static

        public static IPooled GetBestImplementor(GameObject target, bool throwErrors)
        {
            Component[] components = target.GetComponents();
            // An object with no components fails the same way as one whose components don't
            // implement IPooled.
            if (components.Length <= 0)
            {
                if (throwErrors)
                    throw new Exception("\"" + target.name + "\" has no component implementing IPooled interface!");
                else
                    return null;
            }

            IPooled pooled = GetBestImplementor(components);

            if (pooled == null && throwErrors)
                throw new Exception("\"" + target.name + "\" has no component implementing IPooled interface!");

            return pooled;
        }
        public static IPooled GetBestImplementor(Component[] components)
        {
            IPooled pooled = null;
            // The candidate with the lowest Priority wins, and ties keep the earlier component.
            // Because best starts at 255 and the test is strict, a Priority of 255 is never
            // picked. For example, priorities 128, 5, 0 select 128, then 5, then return at 0
            // without looking further.
            byte best = 255;

            for (int i = 0; i < components.Length; i++)
            {
                IPooled component = components[i] as IPooled;
                if (component == null)
                    continue;

                if (component.Priority < best)
                {
                    best = component.Priority;
                    pooled = component;

                    if (best == 0)
                        return pooled;
                }
            }

            return pooled;
        }
        /// <summary>
        /// The index is a position in creation order and must be below Instances.
        /// </summary>
        public GameObject GetInstance(int index)
        {
            return _handles[index].gameObject;
        }

        #endregion

        #region Initialization

        /// <summary>
        /// Resets/cleans, and allocates
        /// </summary>
        public bool Initialize(object sender)
        {
            // Destroy runs before Reset so every old instance is removed and Reset allocates into
            // an empty list. The sender argument is not used.
            if (_prefab == null)
                throw new Exception("Pool has null prefab!");

            Destroy();
            Reset();

            return true;
        }
        public void Reset()
        {
            // Reset needs a non-null template. It resets the cursor, re-caches the template's
            // transform and IPooled component, despawns existing handles and then tops the pool up
            // to _allocateNum.
            _lastIndex = 0;

            if (_handles == null)
                _handles = new List<IPooled>(MaxNum <= 0 ? 8 : MaxNum);

            _prefabTransform = _prefab.transform;
            // Throws when the template has no IPooled component, which stops the pool before any
            // instance is made.
            _prefabPooled = GetBestImplementor(_prefab, true);

            DisableAll();

            if (_allocateNum > 0)
                AllocateObjects(_allocateNum);
        }

        #endregion

        #region Deallocation
        /// <summary>
        /// Disables all pooled objects
        /// </summary>
        public void DisableAll()
        {
            // Objects stay in the list and are only asked to DeSpawn; null entries are skipped.
            _lastIndex = 0;
            for (int i = 0; i < _handles.Count; i++)
            {
                IPooled pooled = _handles[i];
                if (pooled == null)
                    continue;

                pooled.DeSpawn();
            }
        }
        public void Destroy()
        {
            // The cached template references are dropped, so Reset must run again before this pool
            // can spawn.
            _prefabTransform = null;
            _prefabPooled = null;

            if (_handles == null)
                return;

            // Whenever the code runs inside the editor, including play mode there, objects are
            // removed with DestroyImmediate; in a player build they are removed with Destroy.
            bool destroyImmediate = Application.isEditor;

            for (int i = 0; i < _handles.Count; i++)
            {
                IPooled pooled = _handles[i];
                if (pooled == null)
                    continue;

                // Listeners hear of each object before its GameObject is destroyed.
                OnDestroyed(pooled);

                // A failing destroy is swallowed so the remaining objects are still processed and
                // the list is still cleared.
                try
                {
                    if (destroyImmediate)
                        UnityEngine.Object.DestroyImmediate(pooled.gameObject);
                    else
                        UnityEngine.Object.Destroy(pooled.gameObject);
                }
                catch { }
            }

            _handles.Clear();
        }

        #endregion
        #region Events

        /// <summary>
        /// Each helper passes this pool as the sender to every listener in turn.
        /// </summary>
        void OnDestroyed(IPooled obj) { for (int i = 0; i < _listeners.Count; i++) _listeners[i].OnDestroyObject(this, obj); }
        void OnCreated(IPooled obj) { for (int i = 0; i < _listeners.Count; i++) _listeners[i].OnCreateObject(this, obj); }
        void OnSpawned(IPooled obj) { for (int i = 0; i < _listeners.Count; i++) _listeners[i].OnSpawnObject(this, obj); }

        #endregion
        #region Allocation

        /// <summary>
        /// Instantiates prefabs as unactive objects.
        /// </summary>
        public void AllocateObjects(int num)
        {
            if (_prefab == null)
            {
                Debug.LogWarning("Unable to allocate objects, no prefab set in pool.");
                return;
            }

            // num is a target total, not an amount to add. For example, with 3 instances and num
            // 5, two are created; with _maxNum 4 and num 10, num becomes 4.
            num = _maxNum <= 0 ? num : Mathr.Min(_maxNum, num);

            for (int i = _handles.Count; i < num; i++)
                CreateObject(_prefabTransform.localPosition);
        }

        #endregion
        #region Spawning

        public IPooled AccessPrefab() 
        { 
            // In play mode this returns the cached component; otherwise it looks the component up
            // on the template on each call.
            return Application.isPlaying ? _prefabPooled : _prefab.GetInheritedType<IPooled>(); 
        }

        // Spawn
        public void Spawn(Vector3 position) { SpawnGet(position); }
        /// <summary>
        /// These overloads discard the returned object; they otherwise behave like the SpawnGet
        /// methods.
        /// </summary>
        public void Spawn(Vector3 position, Quaternion rotation) { SpawnGet(position, rotation); }
        public void SpawnDelayed(Vector3 position, Quaternion rotation, float delay) { SpawnGetDelayed(position, rotation, delay); }

        // SpawnGet
        public IPooled SpawnGet(Vector3 position) 
        { 
            // GetObject has already applied lockZ, reset the rotation and fired OnSpawned before
            // the object's own Spawn runs.
            IPooled pooled = GetObject(position);
            pooled.Spawn();
            return pooled;
        }
        public IPooled SpawnGet(Vector3 position, Quaternion rotation) 
        { 
            IPooled pooled = GetObject(position);
            // This is set after PrepareForLease has reset the world rotation to the template's, so
            // the caller's rotation wins.
            pooled.transform.localRotation = rotation;
            pooled.Spawn();
            return pooled;
        }
        public IPooled SpawnGetDelayed(Vector3 position, Quaternion rotation, float delay) 
        { 
            IPooled pooled = GetObject(position);
            pooled.transform.localRotation = rotation;
            pooled.Spawn(delay);
            return pooled;
        }

        /// <summary>
        /// Uses the template's local position as the spawn position.
        /// </summary>
        public IPooled GetObject() { return GetObject(_prefabTransform.localPosition); }

        public IPooled GetObject(Vector3 position)
        {
            if (_lockZ)
            {
                position.z = _prefabTransform.localPosition.z;
            }

            // Forced recycling bypasses the scan, the handle-list creation and the cap check
            // below.
            if (_forceRecycleOldest)
                return GetOldest(position);

            if (_handles == null)
                _handles = new List<IPooled>(_maxNum <= 0 ? 8 : _maxNum);

            int count = _handles.Count;
            // maxProbes is the number of handles inspected. With a positive _maxNum it is clamped
            // to between 1 and _maxNum, so an empty list still makes one pass through the loop.
            int maxProbes = count;
            if (_maxNum > 0)
                maxProbes = Mathr.Clamp(count, 1, _maxNum);

            // CreateObject leaves the cursor at Count, and this clamp keeps the scan start inside
            // the list once it wraps.
            if (_lastIndex > count)
                _lastIndex = count;

            int probe = 1;
            // Scans for a recyclable handle, starting just after the last one used and wrapping to
            // index 0 at the end of the list. All maxProbes handles are probed, so the last handle
            // used, e.g. a pool's only object, is reused too.
            for (int i = _lastIndex + 1; probe <= maxProbes; probe++, i++)
            {
                // Loop around
                if (i >= count)
                    i = 0;

                // Only true for an empty list, where the wrap to 0 is still out of range.
                if (i >= count)
                    break;

                IPooled handle = _handles[i];

                // Optimize by keeping track of last used object
                if (handle.IsRecycable)
                {
                    // The cursor remembers the reused slot so the next scan begins just after it.
                    _lastIndex = i;
                    PrepareForLease(handle);
                    handle.transform.localPosition = position;
                    return handle;
                }
            }

            // probe passes _maxNum only when the list already holds _maxNum or more handles and
            // none was free, so a full pool returns null. For example, with count 5, _maxNum 5 and
            // no free handle, probe ends at 6 and null is returned; with count 3 the scan ends at
            // 4 and a new object is made.
            if (_maxNum > 0 && probe > _maxNum)
                return null;

                // New objects are already placed at position by CreateObject and have been added
                // to the list and set inactive.
                IPooled pooled = CreateObject(position);
                PrepareForLease(pooled);
            return pooled;
        }
        public IPooled GetOldest(Vector3 position) 
        {
            if (_lockZ)
            {
                position.z = _prefabTransform.localPosition.z;
            }

            IPooled pooled = GetOldest();
            pooled.transform.localPosition = position;
            return pooled;
        }
        /// <summary>
        /// Steps the cursor forward one slot, wrapping to 0, and returns that handle whatever its
        /// state. For example, with 3 handles and a cursor of 2 it returns index 0. The list must
        /// hold at least one handle.
        /// </summary>
        public IPooled GetOldest()
        {
            int count = _handles.Count;

            int i = _lastIndex + 1;
            if (i >= count)
                i = 0;
            _lastIndex = i;

            return _handles[i];
        }

        #endregion

        #region Create

        private IPooled CreateObject(Vector3 position)
        {
            if (_lockZ)
            {
                position.z = _prefabTransform.localPosition.z;
            }

            // A null template throws in the editor but returns null in a player build.
            if (_prefab == null)
            {
                if (Application.isEditor)
                    throw new Exception("Pool has null prefab!");
                else
                    return null;
            }

            // The position is a world position, while the rotation is the template's local
            // rotation.
            GameObject go = (GameObject)UnityEngine.Object.Instantiate(_prefab, position, _prefab.transform.localRotation);
            go.hideFlags = HideFlags.None;

            IPooled pooled = GetBestImplementor(go, false);

            if (_keepOriginalName)
                go.name = _prefab.gameObject.name;

            // The PooledObject is added to the template as well, so later instances already carry
            // one and skip this branch.
            if (pooled == null)
            {
                Debug.LogWarning("Prefab \"" + _prefab.name + "\" has no component implementing IPooled interface, adding now..");

                PooledObject prefabComponent = _prefab.AddComponent<PooledObject>();
                prefabComponent.OnCreated(null);

                go.AddComponent<PooledObject>();
                pooled = go.GetInheritedType<IPooled>();
            }

            // Instance components are first paired with their template counterparts through
            // OnCreated, then receive cloned state.
            InitializeRecursive(_prefab.transform, pooled.transform);

            if (_lazyClone)
                CloneFlat(_prefabPooled, pooled);
            else
                CloneRecursive(_prefab.gameObject, go);

            _handles.Add(pooled);
            // The cursor is set to one past the end, so the next GetObject scan starts at index 0.
            _lastIndex = _handles.Count;

            OnCreated(pooled);

            // Listeners hear of the object before it is deactivated.
            go.SetActive(false);

            return pooled;
        }
        public void InitializeRecursive(Transform target)
        {
            // Calls OnCreated(null) on every ICloneable component of target and all its
            // descendants, depth first.
            foreach (Component c in target.gameObject.GetComponents())
            {
                ICloneable cloneable = c as ICloneable;
                if (cloneable == null)
                    continue;
                cloneable.OnCreated(null);
            }

            for (int i = 0; i < target.childCount; i++)
                InitializeRecursive(target.GetChild(i));
        }
        public void InitializeRecursive(Transform source, Transform target)
        {
            if (_tempClones == null)
                _tempClones = new List<ICloneable>();
            else
                _tempClones.Clear();

            Component[] targetComponents = target.gameObject.GetComponents();
            // Matching runs only when the target object has components at all.
            if (targetComponents.Length > 0)
            {
                _tempClones.AddRange(target.gameObject.GetInterfaces<ICloneable>());

                Component[] sourceComponents = source.GetComponents(IClonableType);

                ICloneable matched = null;
                // Each source ICloneable is paired with the first not-yet-paired target component
                // of exactly the same runtime type. Removing the pair means two source components
                // of one type map to two different target components, in order.
                for (int i = 0; i < sourceComponents.Length; i++)
                {
                    ICloneable cloneable = sourceComponents[i] as ICloneable;
                    if (cloneable == null)
                        continue;

                    Type t = cloneable.GetType();

                    for (int j = 0; j < _tempClones.Count; j++)
                    {
                        ICloneable candidate = _tempClones[j];

                        if (candidate.GetType() != t)
                            continue;

                        candidate.OnCreated(cloneable);
                        matched = candidate;
                        break;
                    }

                    if (matched != null)
                    {
                        _tempClones.Remove(matched);
                        matched = null;
                    }
                }
            }

            for (int i = 0; i < source.transform.childCount; i++)
            {
                Transform child = source.transform.GetChild(i);

                // Source children are matched to target children by name; a child with no
                // same-named counterpart is skipped together with its subtree.
                Transform targetChild = target.transform.FindChild(child.name);
                if (targetChild == null)
                    continue;

                InitializeRecursive(child, targetChild);
            }
        }

        private void CloneFlat(IPooled source, IPooled target)
        {
            if (source == null || target == null)
            {
                Debug.LogWarning("Couldn't clone object, " + ((source != null) ? "target" : "source") + " is null.");
                return;
            }
            // Cloning the template onto itself is skipped.
            if (source == target)
                return;

            // Only components held in each side's ComponentCache take part, and a missing cache
            // ends the clone silently.
            var sourceCache = source.ComponentCache;
            if (sourceCache == null || sourceCache.Components == null)
                return;

            var targetCache = target.ComponentCache;
            if (targetCache == null || targetCache.Components == null)
                return;


            for (int i = 0; i < sourceCache.Components.Count; i++)
            {
                Component sourceComponent = sourceCache.Components[i];
                if (sourceComponent == null)
                    continue;

                ICloneable sourceCloneable = sourceComponent as ICloneable;
                if (sourceCloneable == null)
                    continue;

                Type sourceType = sourceComponent.GetType();

                for (int j = 0; j < targetCache.Components.Count; j++)
                {
                    Component targetComponent = targetCache.Components[j];
                    if (targetComponent == null)
                        continue;

                    ICloneable targetCloneable = targetComponent as ICloneable;
                    if (targetCloneable == null)
                        continue;

                    Type targetType = targetComponent.GetType();

                    if (targetType != sourceType)
                        continue;

                    // Each source component clones into the first target component of the same
                    // runtime type. Matches are not removed, so two same-type source components
                    // both clone into that one target.
                    targetCloneable.Clone(sourceCloneable);

                    break;
                }
            }
        }

        private void CloneRecursive(GameObject source, GameObject target)
        {
			// Follows the same pairing as InitializeRecursive, but calls Clone instead of
			// OnCreated.
			if (_tempClones == null)
				_tempClones = new List<ICloneable>();
            else
                _tempClones.Clear();

            ICloneable matched = null;

            Component[] targetComponents = target.GetComponents();
            if (targetComponents.Length > 0)
            {
                _tempClones.AddRange(target.GetInterfaces<ICloneable>());

                foreach (Component component in source.GetComponents(IClonableType))
                {
                    ICloneable cloneable = component as ICloneable;
                    if (cloneable == null)
                        continue;

                    Type t = cloneable.GetType();

                    for (int j = 0; j < _tempClones.Count; j++)
                    {
                        ICloneable candidate = _tempClones[j];

                        if (candidate.GetType() != t)
                            continue;

                        candidate.Clone(cloneable);
                        matched = candidate;
                        break;
                    }

                    if (matched != null)
                    {
                        _tempClones.Remove(matched);
                        matched = null;
                    }
                }
            }

            Transform targetChild = null;
            for (int i = 0; i < source.transform.childCount; i++)
            {
                var child = source.transform.GetChild(i);

                targetChild = target.transform.FindChild(child.name);
                if (targetChild == null)
                    continue;
                
                CloneRecursive(child.gameObject, targetChild.gameObject);
            }

            // The list is left empty after each level so it holds no components between calls.
            _tempClones.Clear();
        }

        #endregion
        #region Counting

        private void PrepareForLease(IPooled p)
        {
            // This sets the world rotation to the template's local rotation; the SpawnGet
            // overloads that take a rotation override it afterwards.
            p.transform.rotation = _prefab.transform.localRotation;
            // Listeners hear of the lease before the object's own Spawn runs.
            OnSpawned(p);
        }

        #endregion

        #region Reflection

        /// <summary>
        /// Brute forcily applies all template changes to all created instances
        /// </summary>
        public void ApplyChangesToInstances()
        {
            // Every created instance is updated from the template, whether it is in use or not.
            for (int i = 0; i < _handles.Count; i++)
            {
                IPooled handle = _handles[i];
                _prefab.ApplyChanges(handle.gameObject, true);
            }
        }

        #endregion

        /* XML */

        #region XML

        public XmlNode SerializeSettingsNode()
        {
            // These attribute names must match those read in LoadSettingsNode.
            XmlNode node = new XmlNode("EntitySettings");

            node.CreateAttribute("Category", _category);
            node.CreateAttribute("Editable", Editable);
            node.CreateAttribute("Save", _saveAndLoad);
            node.CreateAttribute("ForceRecycle", _forceRecycleOldest);
            node.CreateAttribute("KeepName", _keepOriginalName);
            node.CreateAttribute("MaxObjects", _maxNum);
            node.CreateAttribute("Allocate", _allocateNum);
            node.CreateAttribute("LockZ", _lockZ);

            return node;
        }
        public void LoadSettingsNode(XmlNode node)
        {
            // Each missing attribute falls back to a default: "Generic" for Category, false for
            // the flags except Save, which defaults to true, and -1 for the counts.
            var attribute = node.TryGetAttribute("Category");
            _category = attribute != null ? attribute.Value : "Generic";

            attribute = node.TryGetAttribute("Editable");
            Editable = attribute != null ? attribute.ValueBool : false;

            attribute = node.TryGetAttribute("Save");
            _saveAndLoad = attribute != null ? attribute.ValueBool : true;
            
            attribute = node.TryGetAttribute("ForceRecycle");
            _forceRecycleOldest = attribute != null ? attribute.ValueBool : false;

            attribute = node.TryGetAttribute("KeepName");
            _keepOriginalName = attribute != null ? attribute.ValueBool : false;

            attribute = node.TryGetAttribute("MaxObjects");
            // -1 means no limit, since the checks only act on a positive _maxNum.
            _maxNum = attribute != null ? attribute.ValueInt : -1;

            attribute = node.TryGetAttribute("Allocate");
            // -1 means nothing is pre-allocated, because Reset only allocates for a positive
            // count.
            _allocateNum = attribute != null ? attribute.ValueInt : -1;

            attribute = node.TryGetAttribute("LockZ");
            _lockZ = attribute != null ? attribute.ValueBool : false;
        }

        public XmlNode ToXml()
        {
            // The template's own node becomes the pool's node, with the settings appended as a
            // child that FromXml finds again.
            XmlNode node = _prefab.ToXml(false);

            node.Add(SerializeSettingsNode());

            return node;
        }
        public void FromXml(XmlNode node)
        {
            XmlNode settings = node.TryFindChild("EntitySettings");
            if (settings != null)
                LoadSettingsNode(settings);

            // The template object is created inactive so that it never takes part in the scene as
            // a live instance.
            // Named from the saved "Name" attribute (the node itself is named "GameObject").
            GameObject go = new GameObject(node.TryGetAttributeValue<string>("Name", node.Name));
            go.SetActive(false);

            // In the editor a load error propagates; in a player build it is logged and the partly
            // loaded object is kept.
            if (Application.isEditor)
                go.FromXml(node);
            else
            {
                try
                {
                    go.FromXml(node);
                }
                catch (Exception e)
                {
                    Debug.LogWarning("Error when deserializing object \"" + node.Name + "\"!\n" + e.Message);
                }
            }

            // The template must expose IPooled after loading, or the next call fails. The loaded
            // object is the pool's prefab.
            _prefab = go;
            _prefabPooled = go.GetInheritedType<IPooled>();
            _prefabPooled.OnCreated(null);
        }

        #endregion
        #region Deserialized
        public void Deserialized()
        {
            // Rebuilds all instances from the loaded template.
            Initialize(null);
        }
        #endregion

        #region Enumeration

        /// <summary>
        /// Enumerates instances in creation order; the handle list exists only after Reset or
        /// GetObject has run.
        /// </summary>
        IEnumerator<IPooled> IEnumerable<IPooled>.GetEnumerator() { return _handles.GetEnumerator(); }
        System.Collections.IEnumerator System.Collections.IEnumerable.GetEnumerator() { return _handles.GetEnumerator(); }
        #endregion
    }

    /// <summary>
    /// Pool collector that holds all pools
    /// </summary>
    public sealed class PoolCollector : IResourceCollection, IResourceCollection<Pool>, ICollection<Pool>, IXmlSerializable
    {
        /// <summary>
        /// Initial capacity for the pool list that New creates.
        /// </summary>
        public static int DefaultCapacity = 256;

        private List<Pool> _pools = null;

        /// <summary>
        /// Static slot for a shared collector; nothing in this class assigns it.
        /// </summary>
        public static PoolCollector Current = null;

        #region IResourceCollection

        public Type ResourceType {  get { return ResourceDatabase.PoolType; }  }
        /// <summary>
        /// Always returns null, and the setter ignores its value.
        /// </summary>
        public Pool DefaultPlaceholder { get { return null; } set { } }

        #endregion

        public int Count { get { return _pools.Count; } }
        public bool IsReadOnly { get { return false; } }
        /// <summary>
        /// Goes through Find, so an empty or unknown id throws.
        /// </summary>
        public Pool this[string id] { get { return Find(id); } }

        /// <param name="append">Include previous pools</param>
        public void TryLoad(IList<Pool> collection, bool append)
        {
            if (_pools == null)
                New();

            if (!append)
                _pools.Clear();

            // Only the entries appended by this call are initialized and indexed below.
            int index = _pools.Count;
            _pools.AddRange(collection);

            for (; index < _pools.Count; index++)
            {
                Pool entry = _pools[index];
                if (entry == null)
                    continue;

                // A pool that throws is skipped silently but stays in the list; because Index is
                // assigned after Initialize, it keeps -1.
                try
                {
                    entry.Initialize(this);
                    entry.Index = index;

                    OnAdd(entry);
                }
                catch { }
            }
        }
        /// <param name="append">Include previous pools</param>
        public IEnumerable<KeyValuePair<string, bool>> TryLoadDetailed(IEnumerable<Pool> collection, bool append)
        {
            // This is an iterator, so nothing here, not even the clear, runs until the caller
            // starts enumerating, and stopping early leaves later pools uninitialized.
            if (_pools == null)
                New();

            if (!append)
                _pools.Clear();

            int index = _pools.Count;
            _pools.AddRange(collection);

            for (; index < _pools.Count; index++)
            {
                Pool entry = _pools[index];
                if (entry == null)
                    continue;

                // A pool with no template yields an error entry and is left in the list without
                // being initialized.
                if (entry.Prefab == null)
                {
                    yield return new KeyValuePair<string, bool>("Null prefab in pool", true);
                    continue;
                }

                string message = "Pool \"" + entry.Id + "\"";
                bool error = false;

                try
                {
                    entry.Initialize(this);
                    entry.Index = index;

                    OnAdd(entry);
                }
                catch (Exception ex)
                {
                    message += ": " + ex.Message;
                    error = true;
                }

                // Every non-null entry yields exactly one message, whose flag is true when
                // Initialize threw.
                yield return new KeyValuePair<string, bool>(message, error);
            }
        }

        /// <param name="append">Include previous pools</param>
        public void Load(IList<Pool> collection, bool append)
        {
            if (_pools == null)
                New();

            if (!append)
                _pools.Clear();

            int index = _pools.Count;
            _pools.AddRange(collection);

            for (; index < _pools.Count; index++)
            {
                Pool entry = _pools[index];
                if (entry == null)
                    continue;

                // Unlike the Try variants, an exception here propagates, leaving later appended
                // pools in the list but uninitialized.
                entry.Initialize(this);
                entry.Index = index;

                OnAdd(entry);
            }
        }

        public void New()
        {
            _pools = new List<Pool>(DefaultCapacity);
        }

        private void OnAdd(Pool p)
        {
            // Effects are registered only when a resource collector is current and the template's
            // IPooled is an IEffect.
            if (ResourceCollector.Current == null)
                return;

            IResourceDatabase res = ResourceCollector.Current.ResourceDatabase;

            IPooled prefab = p.AccessPrefab();
            if (prefab == null || !(prefab is IEffect))
                return;


            // Projectile effects get the projectile reference type; every other effect gets the
            // plain one.
            if (prefab is IEffectProjectile)
                res.IEffects.Add(new PoolEffectProjectileReference<IEffectProjectile>(p));
            else
                res.IEffects.Add(new PoolEffectReference<IEffect>(p));
        }

        public Pool TryFindPool(string id)
        {
            if (string.IsNullOrEmpty(id))
                return null;

            for (int i = 0; i < _pools.Count; i++)
            {
                Pool pool = _pools[i];
                // Linear search by template name; the first match wins.
                if (pool.Id == id)
                    return pool;
            }

            return null;
        }
        public Pool FindPool(string id)
        {
            if (string.IsNullOrEmpty(id))
                throw new Exception("Null string.");

            for (int i = 0; i < _pools.Count; i++)
            {
                Pool pool = _pools[i];
                if (pool.Id == id)
                    return pool;
            }

            throw new Exception("No pool found with id " + id + ".");
        }

        #region XML

        public XmlNode ToXml()
        {
            XmlNode root = new XmlNode("Pools");

            for (int i = 0; i < _pools.Count; i++)
                root.Add(_pools[i].ToXml());

            return root;
        }
        public void FromXml(XmlNode node)
        {
            // The list must already exist, for example through New, before XML can be loaded into
            // it.
            _pools.Clear();

            // One pool per child node.
            for (int i = 0; i < node.Count; i++)
            {
                XmlNode child = node[i];

                Pool pool = new Pool(child);
                pool.Index = i;
                _pools.Add(pool);

                // OnAdd can run before Initialize because Pool.FromXml has already cached the
                // template's IPooled component for AccessPrefab.
                OnAdd(pool);
            }
        }

        #endregion

        #region Deserialized
        public void Deserialized()
        {
            // Builds each pool's instances after loading; Index was already assigned in FromXml.
            for (int i = 0; i < _pools.Count; i++)
            {
                _pools[i].Initialize(this);
            }
        }
        #endregion

        #region IResourceCollection

        /// <summary>
        /// Throws for an empty id or when no pool has that name; the first match wins.
        /// </summary>
        public Pool Find(string id)
        {
            if (string.IsNullOrEmpty(id))
                throw new Exception("Null id string.");

            for (int i = 0; i < _pools.Count; i++)
            {
                if (id == _pools[i].Id)
                    return _pools[i];
            }

            throw new Exception("Couldn't find pool \"" + id + "\"");
        }
        /// <summary>
        /// Unlike Find, this has no id check and returns null when nothing matches.
        /// </summary>
        public Pool TryFind(string id)
        {
            for (int i = 0; i < _pools.Count; i++)
            {
                if (id == _pools[i].Id)
                    return _pools[i];
            }

            return null;
        }
        public string GetId(Pool resource)
        {
            return resource.Id;
        }

        public object TryFindResource(string id) { return TryFind(id); }
        public string GetId(object resource) { return (resource as Pool).Id; }

        #endregion

        #region IEnumerable&List

        /// <summary>
        /// Adding directly does not initialize the pool, set its Index or register effects.
        /// </summary>
        public void Add(Pool item) { _pools.Add(item); }
        public void Clear() { _pools.Clear();}
        public bool Contains(Pool item) { return _pools.Contains(item);  }
        public void CopyTo(Pool[] array, int arrayIndex) { _pools.CopyTo(array, arrayIndex); }
        public bool Remove(Pool item) { return _pools.Remove(item); }

        public IEnumerator<Pool> GetEnumerator() { return _pools.GetEnumerator(); }
        System.Collections.IEnumerator System.Collections.IEnumerable.GetEnumerator() { return _pools.GetEnumerator(); }

        #endregion
    }

    #endregion

    #region Presets

    /// <summary>
    /// Component cache
    /// </summary>
    [AddComponentMenu("Rapid/Generic/Pooled Object")]
    public class PooledObject : MonoExtended, IPooled
    {
        /// <summary>
        /// A reserved object is never handed out by GetObject's scan, even while inactive.
        /// </summary>
        public bool Reserved { get; set; }
        /// <summary>
        /// An object can be recycled only when it is neither active nor reserved.
        /// </summary>
        public virtual bool IsRecycable { get { return !Active && !Reserved; } }
        /// <summary>
        /// A mid-range value, so any IPooled component with a lower Priority on the same object is
        /// preferred by GetBestImplementor.
        /// </summary>
        public virtual byte Priority { get { return 128; } }
    }

    /// <summary>
    /// Wraps a pool whose template is a projectile effect; OnAdd creates one for each such pool.
    /// </summary>
    [Serializable]
    public class PoolEffectProjectileReference<TEffect> : PoolEffectReference<TEffect>, IEffectProjectileSpawner where TEffect: class, IEffectProjectile
    {
        #region Constructor


        public PoolEffectProjectileReference() { }
        public PoolEffectProjectileReference(Pool handle) : base(handle) { }

        #endregion
    }

    #endregion
}

/*
 * Refers to a pool by its string Id and resolves the Pool handle late, through the pool collector
 * registered in PoolCollector.Current. Call Initialize or TryInitialize before spawning, because
 * every spawn and prefab access goes through PoolHandle. Each SpawnGet takes an object from the
 * pool, places it, calls its Spawn, remembers it as the last spawned object and then tells every
 * listener. XML form keeps only the Id, and Deserialized resolves the handle again.
 */
using UnityEngine;
using System;

using Rapid;
using Rapid.Xml;
using Rapid.Collections;
using System.Collections.Generic;


namespace Rapid.Unity {
    [System.Serializable]
    public class PoolReference<T> : IResource, ISpawner<T>, IXmlSerializable, IObjectReference where T : class, IPooled
	{
		/// <summary>
		/// Set to typeof(T) by the parameterless constructor, which the other constructor also
		/// runs.
		/// </summary>
		internal System.Type _type;
		public string Id;
		public PoolReference() {
			_type = typeof(T);
			Id = "";
		}
		public PoolReference(Pool handle) : this()
		{		
			PoolHandle = handle;
			// A reference made from a null pool stays uninitialized with an empty Id; otherwise it
			// copies the pool's Id.
			IsInitialized = handle != null;
			Id = IsInitialized ? PoolHandle.Id : "";
		}
        string IResource.Id { get { return Id; } }
		/// <summary>
		/// Not serialized: after loading, CacheHandle rebuilds it from Id.
		/// </summary>
		[SerializeIgnore]
		public Pool PoolHandle { get; protected set; }
		[SerializeIgnore]
		public bool IsInitialized { get; protected set; }
		
		/// <summary>
		/// Reads through PoolHandle, so it throws NullReferenceException while no handle is
		/// resolved; Instances and GetInstance do the same.
		/// </summary>
		public GameObject Prefab
		{
			get { return PoolHandle.Prefab; }
		}
		public int Instances
		{
			get { return PoolHandle.Instances; }
		}
		internal string NoTypeErrorMessage
		{
			get { return "Cant initialize Pooltype with undefined type"; }
		}
		internal string FailInitErrorMessage
		{
			// The message depends on the cause: a missing PoolCollector, or a collector that has
			// no pool with this Id.
			get { return PoolCollector.Current != null ? "PoolType \""+ Id +"\" failed to initialize properly!" : "No PoolManager found"; }
		}
        public GameObject GetInstance(int index)
        {
            return PoolHandle.GetInstance(index);
        }
		public override string ToString()
		{
			return Id;
		}
		public void CacheHandle()
		{
			// Gives null when no PoolCollector exists, otherwise whatever TryFindPool returns for
			// the Id.
			PoolHandle = PoolCollector.Current == null ? null : PoolCollector.Current.TryFindPool(Id);
		}
		/// <summary>
		/// Returns true or throws, never false. An empty Id fails before any lookup; an Id with no
		/// matching pool fails after it.
		/// </summary>
		public bool Initialize(object sender)
		{
			if (IsInitialized) return true;
			if (string.IsNullOrEmpty(Id))
				throw new System.Exception(NoTypeErrorMessage);
			CacheHandle();
			if (PoolHandle == null)
				throw new System.Exception(FailInitErrorMessage);
			IsInitialized = true;
			return true;
		}
		/// <summary>
		/// Unlike Initialize, it never throws and does not check the Id; a false result leaves the
		/// reference able to retry later.
		/// </summary>
		public bool TryInitialize(object sender)
		{
			if (IsInitialized) return true;
			CacheHandle();
			IsInitialized = PoolHandle != null;
			return IsInitialized;
		}

		/// <summary>
		/// Overwritten by every SpawnGet call, so it holds only the most recent spawn.
		/// </summary>
		internal T _lastSpawned = null;
        /// <summary>
        /// Listeners are called in the order they were added, and one added twice is called twice.
        /// </summary>
        List<ISpawnerListener<T>> _listeners = new List<ISpawnerListener<T>>(2);
        public void AddListener(ISpawnerListener<T> listener) { _listeners.Add(listener); }
        private void OnSpawn(T obj)
        {
            for (int i = 0; i < _listeners.Count; i++)
                _listeners[i].OnSpawnObject(this, obj);
        }
		
		/// <summary>
		/// Null both when the pool has no prefab and when the prefab is not a T.
		/// </summary>
		public T AccessPrefab()
		{
			var prefab = PoolHandle.AccessPrefab();
			return prefab == null ? null : prefab as T;
		}
        public T GetObject()
        {
            return PoolHandle.GetObject() as T;
        }
        /// <summary>
        /// Order: fetch, Spawn, then notify listeners, so listeners see an object that has already
        /// spawned. When the pooled object is not a T, the as cast gives null and the Spawn call
        /// throws.
        /// </summary>
        public virtual T SpawnGet()
        {
            _lastSpawned = PoolHandle.GetObject() as T;
            _lastSpawned.Spawn();
            OnSpawn(_lastSpawned);
            return _lastSpawned;
        }
        public virtual T SpawnGet(Vector3 position)
        {
            _lastSpawned = PoolHandle.GetObject(position) as T;
            _lastSpawned.Spawn();
            OnSpawn(_lastSpawned);
            return _lastSpawned;
        }
        public virtual T SpawnGet(Vector3 position, Quaternion rotation)
        {
            _lastSpawned = PoolHandle.GetObject(position) as T;
            // Rotation is applied to the local rotation after the pool has placed the object, and
            // before Spawn.
            _lastSpawned.transform.localRotation = rotation;
            _lastSpawned.Spawn();
            OnSpawn(_lastSpawned);
            return _lastSpawned;
        }
        public virtual T SpawnGetDelayed(Vector3 position, Quaternion rotation, float delay)
        {
            _lastSpawned = PoolHandle.GetObject(position) as T;
            _lastSpawned.transform.localRotation = rotation;
            // The delay goes to the object's own Spawn; listeners are still told at once.
            _lastSpawned.Spawn(delay);
            OnSpawn(_lastSpawned);
            return _lastSpawned;
        }
        /// <summary>
        /// These void forms call the matching SpawnGet and discard the returned object.
        /// </summary>
        public void Spawn(Vector3 position)
        {
            SpawnGet(position);
        }
        public void Spawn(Vector3 position, Quaternion rotation)
        {
            SpawnGet(position, rotation);
        }
        public void SpawnIntensity(Vector3 position, float intensity)
        {
            SpawnGet(position);
        }
        public void SpawnIntensity(Vector3 position, Quaternion rotation, float intensity)
        {
            SpawnGet(position, rotation);
        }
        public void SpawnDelayed(Vector3 position, Quaternion rotation, float delay)
        {
            SpawnGetDelayed(position, rotation, delay);
        }
        public void SpawnDelayed(Vector3 position, Quaternion rotation, float delay, float intensity)
        {
            SpawnDelayed(position, rotation, delay);
        }
		#region CRAP

        /// <summary>
        /// The node is named after the runtime type and carries only the id attribute.
        /// </summary>
        public XmlNode ToXml()
        {
            XmlNode node = new XmlNode(this.GetType().ToString());
            node.CreateAttribute("id", Id);
            return node;
        }

        public void FromXml(XmlNode node)
        {
            Id = node.GetAttribute("id").Value;
        }
        public void Deserialized()
        {
			// Throws when the loaded Id is empty or no pool matches it.
			Initialize(null);
        }

		#endregion
	}
}

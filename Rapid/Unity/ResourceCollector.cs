/*
 * Collects the scene's resources, all set in the inspector, and builds the resource database and
 * the pool collector from them. The first collector to reach Awake or OnEnable becomes the static
 * Current and runs Initialize. Initialize registers audio collections and effect prefabs as effect
 * spawners, builds the projectile lookup, registers physic materials, loads pools and registers
 * pooled effect spawners. Static helpers send projectile hits and ricochets through Current.
 * Dispose clears the static state and the instance's references, and a later enable builds them
 * again.
 */
using UnityEngine;
using UnityObject = UnityEngine.Object;
using UnityGameObject = UnityEngine.GameObject;

using System.Collections.Generic;
using System.Text;

using Rapid.Collections;
using Rapid.Xml;
using Rapid.Game;

namespace Rapid.Unity {
	[AddComponentMenu("Rapid/Managers/Resource Collector")]
	public class ResourceCollector : MonoBehaviour
	{
        /// <summary>
        /// Made by CreateResourceDatabase during Initialize. It is null before that, after Dispose,
        /// and when Initialize runs outside play mode.
        /// </summary>
        private IResourceDatabase _resourceDatabase;
        public IResourceDatabase ResourceDatabase { get { return _resourceDatabase; } }

		/// <summary>
		/// Loaded into the PoolCollector during Initialize. OnLoadedPools then walks the same list.
		/// </summary>
		[SerializeField] [HideInInspector]
		public List<Pool> Pools;
        [SerializeField] [HideInInspector]
        public List<ParticleEmitterExtended> ParticleEmitters;
        [SerializeField] [HideInInspector]
        public List<ShurikenExtended> ShurikenParticles;
        [HideInInspector] [SerializeField]
        public List<Rapid.Sprites.SpriteParticleEmitter> SpriteParticleEmitters;
        /// <summary>
        /// Prefabs that carry an IEffectSpawner. Each one is instantiated and the spawner on the
        /// copy is registered; the prefab itself is not.
        /// </summary>
        [SerializeField] [HideInInspector]
        public List<GameObject> Effects;
        [SerializeField] [HideInInspector]
        public List<PhysicMaterialExtended> PhysicMaterials;
        /// <summary>
        /// Initialize calls its Initialize with no null check, so this field and its Codes list
        /// must be set.
        /// </summary>
        [SerializeField]
        public ProjectileLookup ProjectileLookup;

        [SerializeField] [HideInInspector]
        public List<Material> Materials;
        [SerializeField] [HideInInspector]
        public List<AnimationClip> Animations;
        [SerializeField] [HideInInspector]
        public List<AudioClip> AudioClips;

        [SerializeField]
        protected Texture2D DefaultTexture2D;
        [SerializeField]
        protected Material DefaultMaterial;
        [SerializeField]
        protected Shader DefaultShader;
        public PhysicMaterialExtended DefaultPhysicMaterial;

        public bool DebugMessages = true;
        /// <summary>
        /// When true, pools load through Load. Otherwise TryLoad is used, with a per-pool report if
        /// DebugMessages is also on.
        /// </summary>
        public bool ThrowExceptions = true;
		[SerializeField]
		protected bool InitializePoolManager = true;
		/// <summary>
		/// The same object is published as PoolCollector.Current while this collector is live.
		/// </summary>
		PoolCollector _poolmanager = null;

        /// <summary>
        /// Keyed by the Unity PhysicMaterial's instance id. It stays null when the lookup is off,
        /// and FindPhysicMaterialExtended then searches PhysicMaterials.
        /// </summary>
        protected Dictionary<int, PhysicMaterialExtended> _physicMaterialLookup = null;
        [SerializeField]
        bool _usePhysicsMaterialLookup = true;
		
		public static ResourceCollector Current = null;
		/// <summary>
		/// Shared by all collectors. CheckInitialized returns at once only when this flag and
		/// Current are both set.
		/// </summary>
		static bool _initialized = false;
        public bool InitializeAllResourceCollections = false; 
        /// <summary>
		/// Dispose instance.
		/// </summary>	
		public static void Dispose()
		{
            // The statics are cleared first, and then the old instance drops its own references.
            // With no Current it only resets the statics.
            ResourceCollector collector = Current;
            Current = null;
            _initialized = false;
            if (collector != null)
                collector.DisposeInstance();
		}
        /// <summary>
        /// Prints the specified message, if application is in editor mode.
        /// </summary>
        /// <param name="message">Message.</param>
        static void Print(string message)
        {
            Print(message, false);
        }
        static void Print(string message, bool warning)
        {
            // In a player build nothing is logged, whatever DebugMessages says.
            if (!UnityEngine.Application.isEditor)
                return;
            if (warning)
                UnityEngine.Debug.LogWarning(message);
            else
                UnityEngine.Debug.Log(message);
        }
        /// <summary>
        /// Checks if instance is available, and logs a warning if not. Attempts to initialize if it hasn't been done yet.
        /// </summary>
        public static void CheckInitialized()
        {
            // When Current is set but the flag is false, for example after a Print-only return in
            // edit mode reset nothing, Initialize still runs again on that Current.
            if (_initialized && Current != null)
                return;
            if (Current == null) {
                // First try to search for an instance if no static instance is set yet.
                UnityObject[] found = UnityObject.FindObjectsOfType(typeof(ResourceCollector));
                // With several collectors in the scene, the first one returned by
                // FindObjectsOfType is used.
                if (found != null && found.Length > 0)
                    Current = (ResourceCollector)found[0];
            }
            if (Current == null) {
                Debug.LogWarning("Unable to locate ResourceManager");
                return;
            }
            Current.Initialize();
        }
        /// <summary>
        /// Needs _resourceDatabase, so it may run only from Initialize after the database exists.
        /// Pools whose prefab is missing are skipped. For each other pool the prefab's hierarchy is
        /// initialized, and its pooled prefab is registered as an effect when it implements
        /// IEffectSpawner.
        /// </summary>
        internal void OnLoadedPools()
        {
            for (int i = 0; i < Pools.Count; i++)
            {
                Pool p = Pools[i];
                if (p.AccessPrefab() == null)
                    continue;
                p.InitializeRecursive(p.Prefab.transform);
                IEffectSpawner spawner = p.IPooledPrefab as IEffectSpawner;
                if (spawner != null)
                    _resourceDatabase.IEffects.Add(spawner);
            }
        }
		internal void Initialize()
		{
			// Current and the flags are set before the play-mode check. An edit-mode call
			// therefore counts as initialized even though no database is built.
			Current = this;
			_initialized = true;
			_disposed = false;
            if (DebugMessages)
                Print(GetType().ToString() + ".Initialize()");
            // Returns when the application is neither playing nor loading a level, so no resources
            // are built in the editor outside play mode.
            if (!UnityEngine.Application.isLoadingLevel && !UnityEngine.Application.isPlaying)
            {
                if (DebugMessages)
                    Print("Ignored initializing " + GetType().ToString() + " (application not running)");
                return;
            }

            if (DebugMessages)
                Print("Initializing Resource Database");
            _resourceDatabase = CreateResourceDatabase();
            // A database from an override may already have an effects collection; only a missing
            // one gets the default with room for 0x100 entries.
            if (_resourceDatabase.IEffects == null)
                _resourceDatabase.IEffects = new ResourceCollection<IEffectSpawner>("Effects", 0x100, new RapidResourceIdLookup<IEffectSpawner>());

            if (DebugMessages)
				Print("Adding Audio Effects");
            // Audio collections are registered before the prefab effects, so they come first in
            // the effects collection.
            if (AudioEffectCollector._current != null)
            {
                AudioEffectCollector collector = AudioEffectCollector._current;
                for (int i = 0; i < collector.SoundCollections.Count; i++)
                {
                    AudioCollection snd = collector.SoundCollections[i];
                    ResourceDatabase.IEffects.Add(snd);
                }
            }
			
			if (DebugMessages)
				Print("Adding Effects");
            if (Effects != null)
            {
                for (int i = 0; i < Effects.Count; i++)
                {
                    GameObject prefab = Effects[i];
                    if (prefab == null)
                        continue;
                    IEffectSpawner spawner = prefab.GetInheritedType<IEffectSpawner>();
                    if (spawner == null)
                        continue;
                    // Object.Instantiate names the copy with a "(Clone)" suffix, and the next
                    // lines give it back the prefab's name and local position.
                    UnityObject instance = Object.Instantiate(prefab);
                    if (!(instance is GameObject))
                        continue;
                    GameObject go = (GameObject)instance;
                    go.name = prefab.name;
                    go.transform.localPosition = prefab.transform.localPosition;
                    _resourceDatabase.IEffects.Add(go.GetInheritedType<IEffectSpawner>());
                }
            }
            // Must come before the physic materials, whose InitializeProjectileLookup calls read
            // this lookup.
            ProjectileLookup.Initialize();

			if (DebugMessages)
				Print("Adding Physic Materials");
            if (_usePhysicsMaterialLookup)
                _physicMaterialLookup = new Dictionary<int, PhysicMaterialExtended>();
            if (PhysicMaterials != null)
            {
                if (_resourceDatabase.IPhysicMaterialsExtended == null)
                    _resourceDatabase.IPhysicMaterialsExtended = new ResourceCollection<PhysicMaterialExtended>("PhysicMaterials", Mathr.ClosestNextPowerOfTwo(PhysicMaterials.Count), new RapidResourceIdLookup<PhysicMaterialExtended>());
                for (int i = 0; i < PhysicMaterials.Count; i++)
                {
                    PhysicMaterialExtended material = PhysicMaterials[i];
                    material.Initialize();
                    // A material without projectile hit effects has no lookup.
                    if (material.ProjectileHitEffects != null)
                        material.InitializeProjectileLookup(ProjectileLookup);
                    ResourceDatabase.IPhysicMaterialsExtended.Add(material);
                    if (_usePhysicsMaterialLookup)
                        _physicMaterialLookup.Add(material.Material.GetInstanceID(), material);
                }
            }

			if (InitializePoolManager)
			{
				if (DebugMessages)
				    Print("Initializing PoolManager");
				_poolmanager = new PoolCollector();
                PoolCollector.Current = _poolmanager;
				
                // In each of the three branches OnLoadedPools runs after loading, so pooled
                // effects join the effects collection.
                if (ThrowExceptions) {
                    _poolmanager.Load(Pools, true);
                    OnLoadedPools();
                }
                else if (DebugMessages) {
                    int loadedCount = 0, failedCount = 0;
                    StringBuilder loaded = new StringBuilder();
                    StringBuilder failed = new StringBuilder();
                    foreach (KeyValuePair<string, bool> kv in _poolmanager.TryLoadDetailed(Pools, true)) {
                        // In the detailed report, an entry whose value is true is counted as
                        // failed and one whose value is false as loaded.
                        if (kv.Value) {
                            failed.AppendLine(kv.Key);
                            failedCount++;
                        } else {
                            loaded.AppendLine(kv.Key);
                            loadedCount++;
                        }
                    }
                    OnLoadedPools();
                    if (loaded.Length > 0)
                        Print("Loaded pools [" + loadedCount + "]:\n" + loaded, false);
                    if (failed.Length > 0)
                        Print("Failed to load pools [" + failedCount + "]:\n" + failed, true);
                }
                else {
                    _poolmanager.TryLoad(Pools, true);
                    OnLoadedPools();
                }
			}

            if (DefaultPhysicMaterial != null)
                DefaultPhysicMaterial.Initialize();
            // Each physic material's Initialize runs here a second time, after pools are loaded.
            // This loop has no null check on PhysicMaterials.
            for (int i = 0; i < PhysicMaterials.Count; i++)
                PhysicMaterials[i].Initialize();

            if (DebugMessages)
                Print("Done initializing " + GetType().ToString());
		}

        /// <summary>
        /// Constructs the runtime-specific resource database (override if swapping out resource database type). 
        /// You should not add resources here, only the resource collections (which is initialized by resource collector).
        /// </summary>
        protected virtual IResourceDatabase CreateResourceDatabase()
        {
            // An empty list leaves its collection null, but the lists themselves must not be null,
            // since Count is read on each.
            ResourceDatabase database = new ResourceDatabase()
            {
                AnimationClips = Animations.Count <= 0 ? null : new ResourceCollection<AnimationClip>("Animation clips", Animations, new UnityResourceIdLookup<AnimationClip>()),
                AudioClips = AudioClips.Count <= 0 ? null : new ResourceCollection<AudioClip>("Audio clips", AudioClips, new UnityResourceIdLookup<AudioClip>()),
                Materials = Materials.Count <= 0 ? null : new ResourceCollection<Material>("Materials", Materials, new UnityResourceIdLookup<Material>()),
            };
            if (InitializeAllResourceCollections)
            {
                // When placeholders are set, DefaultMaterial is used before a new material made
                // from DefaultShader.
                database.InitializeDeadCollections(32, 32, 32, 8, 64, 16, 4, 8, 64, 4, 4, 4);
                database.Textures2D.DefaultPlaceholder = DefaultTexture2D;
                if (DefaultMaterial != null)
                    database.Materials.DefaultPlaceholder = DefaultMaterial;
                else if (DefaultShader != null)
                    database.Materials.DefaultPlaceholder = new Material(DefaultShader);
                if (DefaultPhysicMaterial != null)
                    database.PhysicMaterialsExtended.DefaultPlaceholder = DefaultPhysicMaterial;
            }
            return database;
        }

		protected virtual void OnEnable()
		{
			// Awake has normally set Current already, so the OnEnable that follows returns here
			// and Initialize runs once for each enable cycle.
			if (Current != null)
				return;
			Current = this;
			Initialize();
		}
		protected virtual void Awake()
		{
			if (Current != null)
				return;
			Current = this;
			Initialize();
		}
		protected virtual void OnDisable()
		{
			// Only the current collector tears the shared state down; a spare one leaves it.
			if (Current == this)
				Dispose();
		}
        protected virtual void OnDestroy()
        {
            if (Current == this)
                Dispose();
        }
        protected virtual void OnApplicationQuit()
        {
            // Unlike OnDisable and OnDestroy, this disposes whichever collector is Current.
            Dispose();
        }
        protected virtual void DisposeInstance()
        {
            _poolmanager = null;
            _resourceDatabase = null;
            _physicMaterialLookup = null;
            // Clears the pool collector's static too, so pool references can no longer resolve
            // handles.
            PoolCollector.Current = null;
            TryDebug();
        }
		bool _disposed = false;
        /// <summary>
        /// Logs the dispose message at most once per Initialize, which resets _disposed. When
        /// DebugMessages is off, the flag is never set. Any exception raised while printing is
        /// swallowed.
        /// </summary>
        void TryDebug()
        {
            if (_disposed)
                return;
            if (DebugMessages)
            {
                _disposed = true;
                try
                {
                    Print(GetType().ToString() + ".Dispose()");
                }
                catch { }
            }
        }

        public PhysicMaterialExtended FindPhysicMaterialExtended(PhysicMaterial sourceMat)
        {
            // Gives null for a null material or one that was never registered.
            if (sourceMat == null)
                return null;
            PhysicMaterialExtended material;
            // Gives null for a material that was not registered. Without the lookup the list is
            // searched.
            if (_physicMaterialLookup == null)
                return PhysicMaterials.Find(p => p.Material == sourceMat);
            _physicMaterialLookup.TryGetValue(sourceMat.GetInstanceID(), out material);
            return material;
        }
        public static void OnProjectileHit(ref RaycastHit hit, int bulletCode)
        {
            // Needs a live Current and a hit with a collider. Surfaces whose material is not
            // registered are ignored.
            PhysicMaterialExtended material = Current.FindPhysicMaterialExtended(hit.collider.sharedMaterial);
            if (material == null)
                return;
            material.OnProjectileHit(bulletCode, hit.point, Quaternion.FromToRotation(Vector3.up, hit.normal));
        }
        /* These are simply for convenience, saves one line. */
        public static void OnRicochet(int projectileCode, ref RaycastHit hit)
        {
            Current.ProjectileLookup.OnRicochet(projectileCode, ref hit);
        }
        public static void OnRicochet(int projectileCode, Vector3 point, Vector3 normal)
        {
            Current.ProjectileLookup.OnRicochet(projectileCode, point, normal);
        }
        /// <summary>
        /// Each Vector2 becomes a Vector3 with z = 0 through Unity's implicit conversion.
        /// </summary>
        public static void OnRicochet(int projectileCode, Vector2 point, Vector2 normal)
        {
            Current.ProjectileLookup.OnRicochet(projectileCode, point, normal);
        }
        public void ApplyPrefabChangesToInstances(GameObject prefab)
        {
            // Finds the resource by the prefab's name, looking at pools first and then at effect
            // spawners. When neither matches, nothing happens.
            string id = prefab.name;
            object resource = _resourceDatabase.IPools.TryFindResource(id);
            if (resource != null)
            {
                (resource as Pool).ApplyChangesToInstances();
                return;
            }
            resource = _resourceDatabase.IEffects.TryFindResource(id);
            if (resource != null)
            {
                IEffectSpawner spawner = resource as IEffectSpawner;
                for (int i = 0; i < ((ISpawner)spawner).Instances; i++)
                    prefab.ApplyChanges(((ISpawner)spawner).GetInstance(i), true);
                return;
            }
        }

        public void ApplyInstanceChangesToPrefab(UnityGameObject instance)
        {
            // Uses the instance's name as the resource id.
            ApplyInstanceChangesToPrefab(instance, instance.name);
        }
        public void ApplyInstanceChangesToPrefab(UnityGameObject instance, string resourceId)
        {
        }
	}
}

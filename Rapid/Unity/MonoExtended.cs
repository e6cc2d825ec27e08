/*
 * A MonoBehaviour base class that sends component lookups through a ComponentCache on the same
 * GameObject, exposes layer, activity, position, rotation and bounds as properties, and adds
 * spawn, clone and XML save/load hooks. Awake and OnCreated both call CacheComponents, which gets
 * or adds the cache, refreshes it and stores the Transform. The transform and ComponentCache
 * getters fill their fields lazily if used before that. Spawn activates the object and then has
 * the cache notify behaviours, while DeSpawn only deactivates it. Each serialization method builds
 * its own XmlSerializerUnity with its own option set.
 */
using UnityEngine;
using Rapid;
using Rapid.Xml;
using System.Collections;

namespace Rapid.Unity
{
    /// <summary>
    /// MonoBehaviour adapter class
    /// Provide methods and member for common operations and functionality
    /// </summary>
    [AddComponentMenu("Rapid/Generic/Mono Extended")]
    public class MonoExtended : MonoBehaviour, IObject, IBehaviour, ICloneable, IXmlSerializable
    {
        /// <summary>
        /// Set by CacheComponents or on first use of the transform getter; CachedTransform reads it
        /// directly, so it is null before either runs.
        /// </summary>
        [System.NonSerialized] protected Transform _transform = null;
        /// <summary>
        /// Holds the ComponentCache component on this GameObject; GetComponent, GetOrAddComponent,
        /// GetInterface and the renderer, collider and rigidbody properties all go through it.
        /// </summary>
        [System.NonSerialized] protected ComponentCache _cache = null;


        public MonoExtended()
        {
        }


        public virtual GameObject Prefab
        {
            get
            {
                // The pool is looked up by the GameObject's name, so renaming the object through
                // Name changes which prefab, if any, is returned; with no matching pool the result
                // is null.
                Pool pool = PoolCollector.Current.TryFind( name );
                return pool != null ? pool.Prefab : null;
            }
        }


        // Transform member is slow by default, so try to use a cached/fast instance
        public new Transform transform
        {
            get
            {
                // The first access pays for one GetComponent call and later accesses return the
                // stored field.
                if( _transform == null )
                {
                    _transform = GetComponent<Transform>();
                }

                return _transform;
            }
        }

        /// <summary>
        /// Returns the cached transform without looking it up
        /// </summary>
        /// <returns></returns>
        public Transform CachedTransform
        {
            get { return _transform; }
        }


        public IComponentCache ComponentCache
        {
            get
            {
                if( _cache == null )
                {
                    // If CacheComponents has not run yet, this adds the cache component when it is
                    // missing but does not call ReCache.
                    _cache = gameObject.GetOrAddComponent<ComponentCache>();
                }

                return _cache;
            }
        }


        public bool Active
        {
            get
            {
                // Uses activeInHierarchy, so the getter can return false right after setting true
                // if a parent GameObject is inactive.
                return gameObject.activeInHierarchy;
            }
            set
            {
                SetActive(value);
            }
        }


        /// <summary>
        /// Name of the game object
        /// </summary>
        public string Name
        {
            get
            {
                return gameObject.name;
            }
            set
            {
                gameObject.name = value;
            }
        }


        /// <summary>
        /// The name is combined with ID to form a unique name, Name+ID
        /// </summary>
        public string UniqueName
        {
            get
            {
                // Plain concatenation, for example Name "Enemy" with instance ID -1234 gives
                // "Enemy-1234".
                return Name + GetInstanceID();
            }
        }


        public virtual int Layer
        {
            get
            {
                return gameObject.layer;
            }
            set
            {
                gameObject.layer = value;
            }
        }


        public virtual Vector2 Position2
        {
            get
            {
                Vector3 v = transform.position;
                return new Vector2(v.x, v.y);
            }
            set
            {
                // Only x and y are replaced, so the current z depth is kept.
                Vector3 v = transform.position;
                v.x = value.x;
                v.y = value.y;
                transform.position = v;
            }
        }


        public float RotationZ
        {
            get
            {
                return transform.eulerAngles.z;
            }
            set
            {
                // Writes through Euler angles and keeps x and y; reading back can give an
                // equivalent angle, for example setting -90 may read as 270.
                Vector3 v = transform.eulerAngles;
                v.z = value;
                transform.eulerAngles = v;
            }
        }


        public Vector3 Position3
        {
            get
            {
                return transform.position;
            }
            set
            {
                transform.position = value;
            }
        }


        public Quaternion Rotation
        {
            get
            {
                return transform.rotation;
            }
            set
            {
                transform.rotation = value;
            }
        }


        public virtual Vector2 Center2
        {
            get
            {
                // Derived from Bounds3, so it follows the same collider-then-renderer order.
                return Bounds2.Center;
            }
        }


        public virtual Vector3 Center3
        {
            get
            {
                return Bounds3.center;
            }
        }


        public virtual Aabb2 Bounds2
        {
            get
            {
                return Bounds3.Bounds2();
            }
        }


        public virtual Bounds Bounds3
        {
            get
            {
                // A collider's bounds are preferred over a renderer's when both exist.
                Collider collider = this.collider;

                if( collider != null )
                {
                    return collider.bounds;
                }

                // Let's see if there is an renderer
                Renderer renderer = this.renderer;

                // With neither a collider nor a renderer, the result is a zero-size box centred on
                // Position3.
                if( renderer != null )
                {
                    return renderer.bounds;
                }

                // Return an empty bounds that have the position of this game object
                return new Bounds( Position3, Vector3.zero );
            }
        }


        public Camera AppropriateCamera
        {
            get
            {
                // Chooses the camera for this GameObject on every access, with no caching.
                return CameraManager.FindBestCamera( gameObject );
            }
        }


        public virtual Renderer renderer
        {
            // These three properties hide the built-in component shortcuts and resolve through
            // ComponentCache, which is created on demand.
            get { return this.ComponentCache.GetComponent<Renderer>(); }
        }

        public virtual Collider collider
        {
            get { return this.ComponentCache.GetComponent<Collider>(); }
        }

        public virtual Rigidbody rigidbody
        {
            get { return this.ComponentCache.GetComponent<Rigidbody>(); }
        }


        /// <summary>
        /// Check if the layer is in a masking bit, for example: IsInMask( layerMask.value );
        /// </summary>
        /// <param name="mask"></param>
        /// <returns>True if in mask</returns>
        public bool IsInMask( int mask )
        {
            // The mask is a bit field, so a layer of 8 is inside a mask only when bit 8 (value
            // 256) is set.
            return gameObject.LayerInMask( mask );
        }


        /// <summary>
        /// Set active status based on bool. Convenient for multiple boolean expression mapping methods
        /// </summary>
        /// <param name="active"></param>
        public virtual void SetActive( bool active )
        {
            gameObject.SetActive( active );
        }


        protected virtual void Awake()
        {
            // CacheComponents gets or adds the cache, calls ReCache and then stores the Transform
            // from the cache, so subclasses overriding Awake should call the base to keep the
            // cache filled.
            CacheComponents();
        }


        /// <summary>
        /// Find and cache components so they can be quickly accessed later
        /// </summary>
        public virtual void CacheComponents()
        {
            // Add or get the cache object
            _cache = gameObject.GetOrAddComponent<ComponentCache>();

            // Cache components
            _cache.ReCache();

            // Store global cache separately
            _transform = _cache.GetComponent<Transform>();
        }


        /// <summary>
        /// Hides Component.GetComponent so lookups on this object go through the cache; a reference
        /// typed as Component still calls Unity's version.
        /// </summary>
        public T GetComponent<T>() where T : Component
        {
            return ComponentCache.GetComponent<T>();
        }


        /// <summary>
        /// Adds the component through the cache when it is missing, so the new component can also
        /// be found by later cache lookups.
        /// </summary>
        public T GetOrAddComponent<T>() where T : Component
        {
            return ComponentCache.GetOrAddComponent<T>();
        }


        public T GetInterface<T>() where T : class
        {
            return ComponentCache.GetInterface<T>();
        }


        public virtual void OnCreated( ICloneable source )
        {
            // Rebuilds the cache for a newly created object.
            CacheComponents();
        }


        /// <summary>
        /// Should overwrite and call base first
        /// </summary>
        /// <param name="source"></param>
        public virtual void Clone( ICloneable source )
        {
            // Notify the source that it has been cloned
            source.OnCloned();
        }


        /// <summary>
        /// Called optionally after cloning
        /// </summary>
        public virtual void OnCloned()
        {
        }


        /// <summary>
        /// Waits the given seconds of scaled game time and then performs an immediate Spawn.
        /// </summary>
        IEnumerator SpawnRoutine( float delay )
        {
            yield return new WaitForSeconds( delay );
            Spawn();
            yield break;
        }


        /// <summary>
        /// Spawn after the given delay
        /// </summary>
        /// <param name="delay"></param>
        public virtual void Spawn( float delay )
        {
            // The coroutine belongs to this object, so deactivating it during the delay stops the
            // routine and Spawn never runs.
            StartCoroutine( SpawnRoutine( delay ) );
        }


        /// <summary>
        /// Instantaneously spawn
        /// </summary>
        public virtual void Spawn()
        {
            // Activation comes first so behaviours receiving the spawn call already run on an
            // active GameObject.
            SetActive( true );

            ComponentCache.CallSpawnOnBehaviours();
        }


        /// <summary>
        /// Will make the object inactive
        /// </summary>
        public virtual void DeSpawn()
        {
            // Unlike Spawn, no behaviours are notified here.
            SetActive( false );
        }


        public virtual void OnSpawn()
        {
        }


        #region Serialization


        public virtual void Deserialized()
        {
        }


        public virtual XmlNode ToXml()
        {
            // ToXml and SerializeAllMembers use identical options, including private members and
            // attribute reading.
            XmlSerializerUnity serializer = new XmlSerializerUnity( SerializerOptions.ReadAttributes | SerializerOptions.SerializeAllPrivateMembers );
            return serializer.Serialize( this );
        }


        public virtual XmlNode SerializeAllMembers()
        {
            XmlSerializerUnity serializer = new XmlSerializerUnity( SerializerOptions.ReadAttributes | SerializerOptions.SerializeAllPrivateMembers );
            return serializer.Serialize( this );
        }


        public virtual void FromXml( XmlNode node )
        {
            // Loading uses a differently configured serializer: public members are not serialized
            // automatically and default attributes are included.
            XmlSerializerUnity serializer = new XmlSerializerUnity();

            serializer.SerializeAllPublicMembers = false;
            serializer.IncludeDefaultAttributes = true;
            serializer.Deserialize( this, node, GetType(), null, "" );
        }


        public virtual XmlNode SaveStateXml()
        {
            // The transform state is written first; the node is then renamed to the runtime type
            // name and merged with the members selected by SerializationTools.SaveAttributes.
            XmlNode node = transform.ToXml();

            node.Name = GetType().ToString();
            node.Merge( new XmlSerializerUnity( SerializerOptions.SerializeDefaultsProperties ).Serialize( this, "", SerializationTools.SaveAttributes ) );

            return node;
        }


        public virtual void LoadStateXml( XmlNode node )
        {
            // Mirrors SaveStateXml: the transform is restored from the same node before the saved
            // members are deserialized.
            transform.FromXml( node );
            new XmlSerializerUnity( SerializerOptions.SerializeDefaultsProperties ).Deserialize( this, node, GetType(), SerializationTools.SaveAttributes, "" );
        }

        #endregion


        #region Need interface
                
        /// <summary>
        /// Explicit implementation so the interface member maps to the built-in gameObject without
        /// adding a public member.
        /// </summary>
        GameObject IComponent.gameObject
        {
            get { return gameObject; }
        }


        #endregion
    }
}

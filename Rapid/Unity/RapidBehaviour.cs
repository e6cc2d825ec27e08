using UnityEngine;
using Rapid.Xml;
using System;

namespace Rapid.Unity
    {
    /// <summary>
    /// Base component that routes component lookups through a ComponentCache on the same
    /// GameObject. It also offers 2D and 3D position, bounds and XML hooks. Members declared with
    /// new are bypassed when called through a Component or MonoBehaviour reference.
    /// </summary>
    public abstract class RapidBehaviour : MonoBehaviour, IBehaviour, ICloneable, IXmlSerializable
        {
        [NonSerialized] protected Transform _transform = null;
        [NonSerialized] protected ComponentCache _cache = null;

        #region - - - Interface Properties - - -
        /// <summary>
        /// Get or set the GameObject's layer.
        /// </summary>
        public int Layer
        {
        get{ return gameObject.layer; }
        set{ gameObject.layer = value; }
        }
        /// <summary>
        /// Get the current GameObject's transform.
        /// </summary>
        public new Transform transform
        {
        // Uses the cached GetComponent below, so the first access adds a ComponentCache to the
        // GameObject if it has none.
        get
            {
            if( _transform == null )
                _transform = GetComponent<Transform>();
            return _transform;
            }
        }
        /// <summary>
        /// Get or set a cached component dictionary.
        /// </summary>
        public IComponentCache ComponentCache
        {
        get
            {
            // Gets or adds the cache component on first use, then holds on to it.
            if( _cache == null )
                _cache = gameObject.GetOrAddComponent<ComponentCache>();
            return _cache;
            }
        }
        /// <summary>
        /// Get or set whether or not this GameObject is active.
        /// </summary>
        public bool Active
        {
        // Reads activeInHierarchy, so this stays false under an inactive parent even after being
        // set to true.
        get { return gameObject.activeInHierarchy; }
        // Goes through SetActive so that overrides apply.
        set { SetActive(value); }
        }
        /// <summary>
        /// Get or set the name of this GameObject.
        /// </summary>
        public string Name
        {
        get{ return gameObject.name; }
        set{ gameObject.name = value; }
        }
        /// <summary>
        /// Get a unique name for this GameObject, using its name and instance id.
        /// </summary>
        public string UniqueName
        {
        // Name and instance id are joined with no separator, so "Enemy" with id -1234 gives
        // "Enemy-1234".
        get{ return Name + GetInstanceID(); }
        }
        /// <summary>
        /// Get or set the center 2-dimensional position of the GameObject.
        /// Note that setting this will only change these values, not the Z-axis position.
        /// </summary>
        public Vector2 Position2
        {
        // Z is dropped on read, and the setter keeps the current Z.
        get{ return transform.position; }
        set
            {
            var pt = transform.position;
            pt.x = value.x;
            pt.y = value.y;
            transform.position = pt;
            }
        }

        public float RotationZ
        {
            get
            {
                // Unity reports euler angles in 0..360, so a rotation of -30 reads back as 330.
                return transform.eulerAngles.z;
            }

            set
            {
                // Only Z is replaced; X and Y keep their current values.
                Vector3 euler = transform.eulerAngles;
                euler.z = value;
                transform.eulerAngles = euler;
            }
        }

        /// <summary>
        /// Get or set the center 3-dimensional position of the GameObject.
        /// </summary>
        public Vector3 Position3
        {
        get{ return transform.position; }
        set{ transform.position = value; }
        }
        /// <summary>
        /// Get or set the GameObject's quaternion rotation.
        /// </summary>
        public Quaternion Rotation
        {
        get{ return transform.rotation; }
        set{ transform.rotation = value; }
        }
        /// <summary>
        /// Get the center point of the object's 2-dimensional bounds.
        /// </summary>
        public virtual Vector2 Center2
        {
        get{ return Bounds2.Center; }
        }
        /// <summary>
        /// Get the center point of the object's 3-dimensional bounds.
        /// </summary>
        public virtual Vector3 Center3
        {
        get{ return Bounds3.center; }
        }
        /// <summary>
        /// Get the current 2-dimensional bounding.
        /// </summary>
        public virtual Aabb2 Bounds2
        {
        get{ return Bounds3.Bounds2(); }
        }
        /// <summary>
        /// Get the current 3-dimensional bounding.
        /// </summary>
        public virtual Bounds Bounds3
        {
        get
            {
            // A collider's bounds take priority over a renderer's. With neither, the bounds are a
            // zero-size box at the position.
            Collider col = collider;
            if( col != null )
                return col.bounds;

            Renderer rend = renderer;
            if( rend != null )
                return rend.bounds;

            return new Bounds(Position3, Vector3.zero);
            }
        }
        #endregion

        #region - - - Internal - - -
        /// <summary>
        /// Check whether this GameObject is within the given layer mask.
        /// </summary>
        public bool IsInMask (int mask)
            {
            return gameObject.LayerInMask(mask);
            }
        /// <summary>
        /// Set whether or not this GameObject (and its children) is active or not.
        /// </summary>
        public virtual void SetActive (bool active)
            {
            gameObject.SetActive(active);
            }
        /// <summary>
        /// Cache any base class components associated with this GameObject.
        /// </summary>
        public virtual void CacheComponents ()
            {
            // Goes through the cached GetComponent, so the lookup is stored in ComponentCache.
            _transform = GetComponent<Transform>();
            }
        /// <summary>
        /// Subclasses that override Awake need to call base.Awake for CacheComponents to run.
        /// </summary>
        protected virtual void Awake ()
            {
            CacheComponents();
            }
        /// <summary>
        /// Get a component from the cache, or grab it from the GameObject and cache it, then
        /// return it.
        /// </summary>
        public new T GetComponent<T> ()
            where T : Component
            {
            // Hides MonoBehaviour.GetComponent, and lookups are stored in the ComponentCache
            // component.
            return ComponentCache.GetComponent<T>();
            }
        /// <summary>
        /// Get or add a component from this GameObject, and cache it before returning.
        /// </summary>
        public new T GetOrAddComponent<T> ()
            where T : Component
            {
            return ComponentCache.GetOrAddComponent<T>();
            }
        /// <summary>
        /// Get an interface from the cache if it exists, otherwise attempt to grab it from the
        /// GameObject.  Could return null on failure. 
        /// </summary>
        public T GetInterface<T> ()
            where T : class
            {
            return ComponentCache.GetInterface<T>();
            }
        /// <summary>
        /// Called immediately after created via instantiation.
        /// </summary>
        public virtual void OnCreated (ICloneable source)
            {
            }
        /// <summary>
        /// Clone all data from the source object.
        /// </summary>
        public virtual void Clone (ICloneable source)
            {
            }
        /// <summary>
        /// Called immediately after Clone.
        /// </summary>
        public virtual void OnCloned ()
            {
            }
        /// <summary>
        /// Called immediately after an object is spawned via a Spawnable.
        /// </summary>
        public virtual void OnSpawn ()
            {
            }
        /// <summary>
        /// Called immediately after Xml.Deserialize has been called with an output
        /// generated by this script.
        /// </summary>
        public virtual void Deserialized ()
            {
            }
        /// <summary>
        /// Serialize the data of this script to a new XmlNode, which can be serialized to string.
        /// </summary>
        public virtual XmlNode ToXml ()
            {
            // The node name is the full type name, including the namespace.
            return new XmlNode(GetType().ToString());
            }
        /// <summary>
        /// Clone all data from the given XmlNode back into this class.
        /// </summary>
        public virtual void FromXml (XmlNode node)
            {
            }
        /// <summary>
        /// Serialize the state of this script to a new XmlNode, which can be serialized to
        /// string.
        /// </summary>
        public virtual XmlNode SaveStateXml ()
            {
            return new XmlNode(GetType().ToString());
            }
        /// <summary>
        /// Clone the state of this script from the given XmlNode back into this class.
        /// </summary>
        public virtual void LoadStateXml (XmlNode node)
            {
            }
        #endregion

        #region IBehaviour Implementation
        /// <summary>
        /// This explicit implementation exposes the component's renderer through the interface.
        /// </summary>
        Renderer IBehaviour.renderer
        {
        get{ return renderer; }
        }
        #endregion

        #region IComponent Implementation
        GameObject IComponent.gameObject
        {
        get{ return gameObject; }
        }
        #endregion
        }
    }

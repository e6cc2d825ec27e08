using System;
using System.Linq;
using UnityEngine;
using Rapid.Xml;
using Rapid.Unity;
using Rapid;

namespace Rapid.Unity.Gui
{
    /// <summary>
    /// Base for GUI components. It caches the Transform and a ComponentCache, exposes 2D position,
    /// rotation and bounds, and provides empty clone and XML hooks to override.
    /// </summary>
    public abstract class GuiBehaviour : MonoBehaviour, Rapid.IObject, IBehaviour, ICloneable, IComponent, Rapid.Xml.IXmlSerializable
    {
        [NonSerialized]
        protected Transform _transform;
        [NonSerialized]
        protected ComponentCache _cache;

        // Layer that this gui control responds on
        public int Layer { get { return gameObject.layer; } set { gameObject.layer = value; } }

        /// <summary>
        /// Hides Component.transform with a cached lookup. It calls gameObject.GetComponent
        /// directly, not the cache-backed GetComponent below.
        /// </summary>
        public new Transform transform
        {
            get
            {
                if (_transform == null)
                    _transform = gameObject.GetComponent<Transform>();
                return _transform;
            }
        }
        public IComponentCache ComponentCache
        {
            get
            {
                // Reading this can add a ComponentCache component to the GameObject.
                if (_cache == null)
                    _cache = this.gameObject.GetOrAddComponent<ComponentCache>();
                return _cache;
            }
        }

        public bool Active { get { return gameObject.activeInHierarchy; } set { SetActive(value); } }
        public string Name { get { return gameObject.name; } set { gameObject.name = value; } }
        /// <summary>
        /// The instance ID is appended with no separator: "Ok" with ID -1234 gives "Ok-1234".
        /// </summary>
        public string UniqueName { get { return Name + GetInstanceID(); } }

        // Basic gui-control-related properties
        public Vector2 Position2 { get { return transform.position; } set { Vector3 v = transform.position; v.x = value.x; v.y = value.y; transform.position = v; } }
        /// <summary>
        /// Only the z euler angle changes. Unity reports euler angles in 0..360, so setting -90
        /// reads back as 270. Position2 likewise keeps z: (1, 2, 5) set to (3, 4) becomes (3, 4,
        /// 5).
        /// </summary>
        public float RotationZ { get { return transform.eulerAngles.z; } set { Vector3 e = transform.eulerAngles; e.z = value; transform.eulerAngles = e; } }
        public Vector3 Position3 { get { return transform.position; } set { transform.position = value; } }
        public Quaternion Rotation { get { return transform.rotation; } set { transform.rotation = value; } }

        public virtual Vector2 Center2 { get { return Bounds2.Center; } }
        public virtual Vector3 Center3 { get { return Bounds3.center; } }
        public virtual Aabb2 Bounds2 { get { return Bounds3.Bounds2(); } }
        /// <summary>
        /// Renderer bounds win over collider bounds. With neither, the bounds are a zero-size box
        /// at the position, so width and height are 0.
        /// </summary>
        public virtual Bounds Bounds3 { get { Renderer r = renderer; if (r != null) return r.bounds; Collider c = collider; if (c != null) return c.bounds; return new Bounds(Position3, Vector3.zero); } }

        protected GuiBehaviour() : base() { }

        public bool IsInMask(int mask)
        {
            return gameObject.LayerInMask(mask);
        }

        public virtual void SetActive(bool active)
        {
            gameObject.SetActive(active);
        }

        /// <summary>
        /// Overrideable function that should reset/create whatever objects there
        /// are in the local scope that are required for the Control to function.
        /// </summary>
        public virtual void CacheComponents()
        {
            // _cache is set first because the GetComponent call below goes through it.
            _cache = this.gameObject.GetOrAddComponent<ComponentCache>();
            _transform = this.GetComponent<Transform>();
        }

        protected virtual void Awake()
        {
            CacheComponents();
        }

        /// <summary>
        /// Wrapper for getting a generic component from a script.
        /// </summary>
        public new T GetComponent<T>() where T : Component
        {
            // All generic component lookups on this type go through the ComponentCache, adding one
            // if missing.
            return this.ComponentCache.GetComponent<T>();
        }

        /// <summary>
        /// Wrapper for getting a generic component from a script.
        /// </summary>
        public new T GetOrAddComponent<T>() where T : Component
        {
            return this.ComponentCache.GetOrAddComponent<T>();
        }

        /// <summary>
        /// Wrapper for getting a generic interface component from a script.
        /// </summary>
        public T GetInterface<T>() where T : class
        {
            return this.ComponentCache.GetInterface<T>();
        }


        /// <summary>
        /// Called when an ICloneable object is cloned from another object
        /// </summary>
        public virtual void OnCreated(ICloneable source)
        {
        }

        /// <summary>
        /// Virtual function that should be overridden to perform direct member-wise copy
        /// </summary>
        public virtual void Clone(ICloneable other)
        {
        }

        /// <summary>
        /// Called whenever a source class has been cloned
        /// </summary>
        public virtual void OnCloned()
        {
        }

        /// <summary>
        /// Used to reset template_able objects, this function executes after the Clone command.
        /// </summary>
        public virtual void OnSpawn()
        {
        }

        /// <summary>
        /// Virtual function that should be overridden to perform initialization after deserialized initialization
        /// </summary>
        public virtual void Deserialized()
        {
        }

        /// <summary>
        /// Used for IXmlSerializable, saving this object as an Xml.Node instance
        /// </summary>
        public virtual XmlNode ToXml()
        {
            // The node is named after the full type name.
            return new XmlNode(this.GetType().ToString());
        }

        /// <summary>
        /// Used for IXmlSerializable, applies the data in the XmlNode to this object
        /// </summary>
        public virtual void FromXml(XmlNode node)
        {
        }

        /// <summary>
        /// Used for IXmlSerializable, saving this object as a state of the current instance as an Xml.Node instance
        /// </summary>
        public virtual XmlNode SaveStateXml()
        {
            return new XmlNode(this.GetType().ToString());
        }

        /// <summary>
        /// Used for IXmlSerializable, applies the state data in the XmlNode to this object
        /// </summary>
        public virtual void LoadStateXml(XmlNode node)
        {
        }

        // Explicit interface implementations backed by unity's declarations
        UnityEngine.Renderer IBehaviour.renderer { get { return base.renderer; } }
        /// <summary>
        /// Explicit implementations map the interface members onto Unity's inherited members.
        /// </summary>
        UnityEngine.GameObject IComponent.gameObject { get { return base.gameObject; } }
    }
}

// Stand-in for the Unity engine (not the engine): only what the game's code calls.
using System;

namespace UnityEngine
{
    public enum RigidbodyConstraints
    {
        None = 0, FreezePositionX = 2, FreezePositionY = 4, FreezePositionZ = 8, FreezeRotationX = 16,
        FreezeRotationY = 32, FreezeRotationZ = 64, FreezePosition = 14, FreezeRotation = 112, FreezeAll = 126
    }

    public enum RigidbodyInterpolation { None, Interpolate, Extrapolate }

    public enum CollisionDetectionMode { Discrete, Continuous, ContinuousDynamic }

    public class PhysicMaterial : Object
    {
    }

    /// <summary>No simulation: a collider is a shape whose world bounds rays are tested against.</summary>
    public class Collider : Component
    {
        public bool enabled = true;
        public bool isTrigger;
        public PhysicMaterial sharedMaterial;

        public PhysicMaterial material
        {
            get { return sharedMaterial; }
            set { sharedMaterial = value; }
        }

        /// <summary>World axis-aligned box of the local shape through the transform.</summary>
        public Bounds bounds
        {
            // A unit BoxCollider turned 45 degrees about y gives a world box about 1.41 wide in x
            // and z, so rays can hit empty space beside its corners that Unity's oriented box
            // would miss.
            get { return Renderer.WorldBounds(transform, LocalBounds()); }
        }

        internal virtual Bounds LocalBounds()
        {
            return new Bounds(Vector3.zero, Vector3.zero);
        }
    }

    public class BoxCollider : Collider
    {
        public Vector3 center;
        public Vector3 size = Vector3.one;

        internal override Bounds LocalBounds()
        {
            return new Bounds(center, size);
        }
    }

    public class SphereCollider : Collider
    {
        public Vector3 center;
        public float radius = 0.5f;

        internal override Bounds LocalBounds()
        {
            return new Bounds(center, Vector3.one * (radius * 2f));
        }
    }

    public class CapsuleCollider : Collider
    {
        public Vector3 center;
        public float radius = 0.5f;
        public float height = 2f;
        /// <summary>Axis of the height: 0 = x, 1 = y, 2 = z.</summary>
        public int direction = 1;

        internal override Bounds LocalBounds()
        {
            Vector3 size = Vector3.one * (radius * 2f);
            size[direction] = Math.Max(height, radius * 2f);
            return new Bounds(center, size);
        }
    }

    public class MeshCollider : Collider
    {
        public Mesh sharedMesh;
        public bool convex;
        public bool smoothSphereCollisions;

        internal override Bounds LocalBounds()
        {
            return sharedMesh != null ? sharedMesh.bounds : base.LocalBounds();
        }
    }

    public class CharacterController : Collider
    {
        public Vector3 center;
        public float radius = 0.5f;
        public float height = 2f;
        public float slopeLimit = 45f;
        public float stepOffset = 0.3f;

        internal override Bounds LocalBounds()
        {
            return new Bounds(center, new Vector3(radius * 2f, Math.Max(height, radius * 2f), radius * 2f));
        }
    }

    /// <summary>2D shape (Unity 4.3): holds its size; nothing picks or simulates it.</summary>
    public class Collider2D : Behaviour
    {
    }

    public class BoxCollider2D : Collider2D
    {
        public Vector2 size = Vector2.one;
    }

    /// <summary>Holds the settings; there is no simulation.</summary>
    public class Rigidbody : Component
    {
        public float mass = 1f;
        public float drag;
        public float angularDrag = 0.05f;
        public bool useGravity = true;
        public bool isKinematic;
        public bool freezeRotation;
        public RigidbodyConstraints constraints;
        public RigidbodyInterpolation interpolation;
        public CollisionDetectionMode collisionDetectionMode;
        public Vector3 centerOfMass;
    }

    public struct JointMotor
    {
        public float targetVelocity;
        public float force;
        public bool freeSpin;
    }

    public struct JointLimits
    {
        public float min;
        public float minBounce;
        public float max;
        public float maxBounce;
    }

    public struct JointSpring
    {
        public float spring;
        public float damper;
        public float targetPosition;
    }

    public class Joint : Component
    {
        public Vector3 axis = Vector3.right;
        public Vector3 anchor;
        public float breakForce = float.PositiveInfinity;
        public float breakTorque = float.PositiveInfinity;
    }

    public class HingeJoint : Joint
    {
        public JointMotor motor;
        public JointLimits limits;
        public JointSpring spring;
        public bool useMotor;
        public bool useLimits;
        public bool useSpring;
    }

    public struct RaycastHit
    {
        public Vector3 point { get; set; }
        public Vector3 normal { get; set; }
        public float distance { get; set; }
        public Collider collider { get; internal set; }
        public Transform transform { get { return collider != null ? collider.transform : null; } }
    }

    public struct ContactPoint
    {
        public Vector3 point { get; internal set; }
        public Vector3 normal { get; internal set; }
    }

    public class Collision
    {
        public Vector3 relativeVelocity { get; internal set; }
        public ContactPoint[] contacts { get; internal set; } = new ContactPoint[0];
    }

    /// <summary>Rays are tested against the world bounds of enabled colliders on active objects.</summary>
    public static class Physics
    {
        public const int IgnoreRaycastLayer = 1 << 2;
        public const int DefaultRaycastLayers = ~IgnoreRaycastLayer;

        public static Vector3 gravity = new Vector3(0f, -9.81f, 0f);

        public static bool Raycast(Ray ray, float distance = float.PositiveInfinity, int layerMask = DefaultRaycastLayers)
        {
            RaycastHit hit;
            return Raycast(ray, out hit, distance, layerMask);
        }

        /// <summary>The nearest collider whose bounds the ray enters within distance (not from inside).</summary>
        public static bool Raycast(Ray ray, out RaycastHit hitInfo, float distance = float.PositiveInfinity, int layerMask = DefaultRaycastLayers)
        {
            hitInfo = default(RaycastHit);
            float best = float.PositiveInfinity;
            foreach (Object o in Object.FindObjectsOfType(typeof(Collider)))
            {
                var c = (Collider)o;
                if (c == null || !c.enabled || !c.gameObject.activeInHierarchy || (layerMask & (1 << c.gameObject.layer)) == 0)
                    continue;
                // A sphere of radius 0.5 at the origin is tested as a 1-unit box, so a diagonal
                // ray hits the box corner about 0.87 from the centre instead of the sphere surface
                // at 0.5 as in Unity, and the normal is a box face's.
                Bounds b = c.bounds;
                float d;
                if (!b.IntersectRay(ray, out d) || d < 0f || d > distance || d >= best)
                    continue;
                best = d;
                Vector3 p = ray.GetPoint(d);
                hitInfo = new RaycastHit { point = p, distance = d, normal = FaceNormal(b, p, ray.direction), collider = c };
            }
            return hitInfo.collider != null;
        }

        // Normal of the box face the point lies on.
        static Vector3 FaceNormal(Bounds b, Vector3 p, Vector3 direction)
        {
            Vector3 lo = b.min, hi = b.max;
            int axis = 0;
            float sign = 0f, nearest = float.PositiveInfinity;
            for (int i = 0; i < 3; i++)
            {
                float dl = Math.Abs(p[i] - lo[i]), dh = Math.Abs(p[i] - hi[i]);
                // Faces that the ray enters (against its direction) come first.
                if (direction[i] > 0f && dl < nearest) { nearest = dl; axis = i; sign = -1f; }
                if (direction[i] < 0f && dh < nearest) { nearest = dh; axis = i; sign = 1f; }
            }
            Vector3 n = Vector3.zero;
            n[axis] = sign;
            return n;
        }
    }
}

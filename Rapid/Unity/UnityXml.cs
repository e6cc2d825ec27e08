/*
 * Converts Unity values (vectors, rotations, colors, rectangles, layers, 2D boxes) to and from the
 * value lists of Rapid.Xml attributes, and builds and reads XmlNode trees for transforms, game
 * objects and a fixed set of built-in components. Saving starts at GameObject.ToXml, which takes
 * the transform's node, adds name, layer and tag, then attaches a Components node from
 * ComponentsToXml and a Children node from ChildrenToXml, which recurses back into ToXml for each
 * child. Loading runs the other way: GameObject.FromXml applies transform, layer and tag, hands
 * each Components child to LoadComponent, then recurses into Children. LoadComponent dispatches
 * built-in names through the lazily filled static _nameToInt table and resolves other names by
 * reflection to IComponent types. Each subtype collider and hinge reader calls the matching base
 * reader first, then reads its own fields.
 */
using UnityEngine;
using Rapid.Xml;
using Rapid.Reflection;
using System;
using System.Collections.Generic;

namespace Rapid.Unity
{
    public static class UnityXml
    {
        /// <summary>
        /// Clears old values first so the attribute holds exactly x then y, the index order
        /// GetVector2 reads back.
        /// </summary>
        public static void SetVector2(
            this XmlAttribute a,
            Vector2 v)
        {
            a.Values.Clear();
            a.Values.Add(v.x);
            a.Values.Add(v.y);
        }

        public static Vector2 GetVector2(
            this XmlAttribute a)
        {
            // Reads indices 0 and 1 positionally, so the order written by SetVector2 must be kept.
            return new Vector2(a.TryGetFloat(0), a.TryGetFloat(1));
        }

        /// <summary>
        /// Writes x, y, z at indices 0 to 2, the layout GetVector3 and the three-value branch of
        /// GetQuaternion both expect.
        /// </summary>
        public static void SetVector3(
            this XmlAttribute a,
            Vector3 v)
        {
            a.Values.Clear();
            a.Values.Add(v.x);
            a.Values.Add(v.y);
            a.Values.Add(v.z);
        }

        public static Vector3 GetVector3(
            this XmlAttribute a)
        {
            return new Vector3(a.TryGetFloat(0), a.TryGetFloat(1), a.TryGetFloat(2));
        }

        /// <summary>
        /// Writes x, y, z, w at indices 0 to 3, the order GetVector4 reads back.
        /// </summary>
        public static void SetVector4(
            this XmlAttribute a,
            Vector4 v)
        {
            a.Values.Clear();
            a.Values.Add(v.x);
            a.Values.Add(v.y);
            a.Values.Add(v.z);
            a.Values.Add(v.w);
        }

        public static Vector4 GetVector4(
            this XmlAttribute a)
        {
            return new Vector4(a.TryGetFloat(0),
                               a.TryGetFloat(1),
                               a.TryGetFloat(2),
                               a.TryGetFloat(3));
        }

        /// <summary>
        /// Stores the rotation as three Euler angles in degrees rather than four quaternion
        /// components, so GetQuaternion can rebuild it with Quaternion.Euler.
        /// </summary>
        public static void SetQuaternion(
            this XmlAttribute a,
            Quaternion q)
        {
            // Unity reports eulerAngles in the 0 to 360 range, so a rotation read back may show
            // different angles that describe the same orientation.
            var v = q.eulerAngles;

            a.Values.Clear();
            a.Values.Add(v.x);
            a.Values.Add(v.y);
            a.Values.Add(v.z);
        }

        public static Quaternion GetQuaternion(
            this XmlAttribute a)
        {
		    // Two or more values take the full X, Y, Z path; exactly one value is treated as a
		    // Z-only rotation, so a stored "90" becomes Quaternion.Euler(0, 0, 90).
		    return a.Values.Count > 1 ? 
                Quaternion.Euler(a.TryGetFloat(0), a.TryGetFloat(1), a.TryGetFloat(2)) :
                Quaternion.Euler(0, 0, a.TryGetFloat(0));
        }

        /// <summary>
        /// Each 0 to 1 float channel goes through Mathr.PercentToByte, so the stored layout is the
        /// same four byte-style values that SetColor32 writes and GetColor reads.
        /// </summary>
        public static void SetColor(
            this XmlAttribute a,
            Color c)
        {
            a.Values.Clear();
            a.Values.Add(Mathr.PercentToByte(c.r));
            a.Values.Add(Mathr.PercentToByte(c.g));
            a.Values.Add(Mathr.PercentToByte(c.b));
            a.Values.Add(Mathr.PercentToByte(c.a));
        }

        /// <summary>
        /// Writes the four byte channels unchanged, in r, g, b, a order.
        /// </summary>
        public static void SetColor32(
            this XmlAttribute a,
            Color32 c)
        {
            a.Values.Clear();
            a.Values.Add(c.r);
            a.Values.Add(c.g);
            a.Values.Add(c.b);
            a.Values.Add(c.a);
        }

        /// <summary>
        /// Writes only three channels; because the count is then below four, GetColor and
        /// GetColor32 fill alpha with 255.
        /// </summary>
        public static void SetColorRGB(
            this XmlAttribute a,
            Color c)
        {
            a.Values.Clear();
            a.Values.Add(Mathr.PercentToByte(c.r));
            a.Values.Add(Mathr.PercentToByte(c.g));
            a.Values.Add(Mathr.PercentToByte(c.b));
        }

        public static Color GetColor(
            this XmlAttribute a)
        {
            // Builds a Color32 and relies on Unity's implicit Color32-to-Color conversion, which
            // divides each byte by 255. For example, values 255, 128, 0 with no fourth value give
            // roughly (1, 0.502, 0, 1).
            return new Color32(
                a.TryGetByte(0),
                a.TryGetByte(1),
                a.TryGetByte(2),
                a.Values.Count < 4 ? (byte)255 : a.TryGetByte(3));
        }

        public static Color32 GetColor32(
            this XmlAttribute a)
        {
            // Same layout as GetColor, with alpha defaulting to 255 when fewer than four values
            // are stored.
            return new Color32(
                a.TryGetByte(0),
                a.TryGetByte(1),
                a.TryGetByte(2),
                a.Values.Count < 4 ? (byte)255 : a.TryGetByte(3));
        }

        /// <summary>
        /// Order is x, y, width, height, matching the property initialiser in GetRect.
        /// </summary>
        public static void SetRect(
            this XmlAttribute a,
            Rect r)
        {
            a.Values.Clear();
            a.Values.Add(r.x);
            a.Values.Add(r.y);
            a.Values.Add(r.width);
            a.Values.Add(r.height);
        }

        public static Rect GetRect(
            this XmlAttribute a)
        {
            return new Rect()
            {
                x = a.TryGetFloat(0),
                y = a.TryGetFloat(1),
                width = a.TryGetFloat(2),
                height = a.TryGetFloat(3)
            };
        }

        /// <summary>
        /// Saves the layer by name; GetLayer accepts either that name or a plain integer index.
        /// </summary>
        public static void SetLayer(
            this XmlAttribute a,
            Layer layer)
        {
            a.Values.Clear();
            a.Values.Add(layer.Name);
        }

        public static Layer GetLayer(
            this XmlAttribute a)
        {
            int layerIndex;
            // An integer value takes precedence, so any text that parses as a whole number is used
            // as a layer index, never looked up as a name.
            if (a.IsInteger(out layerIndex))
            {
                // Layer number explicity defined in xml file
                return new Layer(layerIndex);
            }

            // Otherwise the whole attribute text is passed on as a layer name.
            return new Layer(a.Value);
        }

        /// <summary>
        /// Clears and fills the attribute directly rather than through Values, in the order min x,
        /// min y, max x, max y that GetAabb2 reads back.
        /// </summary>
        public static void SetAabb2(
            this XmlAttribute a,
            Aabb2 box)
        {
            a.Clear();
            a.Add(box.Min.x);
            a.Add(box.Min.y);
            a.Add(box.Max.x);
            a.Add(box.Max.y);
        }

        public static Aabb2 GetAabb2(
            this XmlAttribute a)
        {
            // Starts from an all-zero box, then overwrites each corner coordinate from the
            // matching index.
            var box = new Aabb2(0, 0, 0, 0);

            box.Min.x = a.TryGetFloat(0);
            box.Min.y = a.TryGetFloat(1);
            box.Max.x = a.TryGetFloat(2);
            box.Max.y = a.TryGetFloat(3);

            return box;
        }

        /// <summary>
        /// Only attributes that are present are applied, so a node without Rotation leaves the
        /// current local rotation as it is.
        /// </summary>
        public static void FromXml(
            this Transform transform,
            XmlNode node)
        {
            XmlAttribute att;

            if (node.TryGetAttribute("Position", out att))
            {
                transform.localPosition = att.GetVector3();
            }

            if (node.TryGetAttribute("Rotation", out att))
            {
                // Read through GetQuaternion, so a single-value Rotation attribute is taken as a
                // rotation about Z.
                transform.localRotation = att.GetQuaternion();
            }
        }

        /// <summary>
        /// Writes local position and local Euler angles in degrees as three values each, which
        /// matches the three-value branch of GetQuaternion.
        /// </summary>
        public static XmlNode ToXml(this Transform transform)
        {
            // The "Transform" name is a placeholder when this is called from GameObject.ToXml,
            // which renames the node.
            var node = new XmlNode("Transform");
            var pos = transform.localPosition;
            var rot = transform.localEulerAngles;

            node.CreateAttribute("Position", pos.x, pos.y, pos.z);
            node.CreateAttribute("Rotation", rot.x, rot.y, rot.z);

            return node;
        }

        /// <summary>
        /// Save a UnityEngine.GameObject object to Rapid.Xml.XmlNode object.
        /// </summary>
        /// <param name="gameObject">The UnityEngine.GameObject object.</param>
        /// <returns>The XmlNode object.</returns>
        public static XmlNode ToXml(
            this GameObject gameObject,
            bool allPublic = false)
        {
            // Reusing the transform node puts Position and Rotation directly on the GameObject
            // node, which is exactly the node GameObject.FromXml passes to Transform.FromXml.
            XmlNode node = gameObject.transform.ToXml();
            XmlNode childrennode;
            XmlNode componentsnode;

            node.Name = "GameObject";
            node.CreateAttribute("Name", gameObject.name);
            // The layer is written as its integer index, which the Int32.TryParse branch in
            // FromXml reads back directly.
            node.CreateAttribute("Layer", gameObject.layer);

            // The default "Untagged" and empty tags are left out, and a missing Tag attribute
            // leaves the tag unchanged when loading.
            if (!string.IsNullOrEmpty(gameObject.tag) &&
                (gameObject.tag != "Untagged"))
            {
                node.CreateAttribute("Tag", gameObject.tag);
            }

            componentsnode = ComponentsToXml(gameObject, allPublic);

            // An empty Components node is dropped; the loader finds it through TryFindChild, so
            // its absence is fine.
            if (componentsnode.Count > 0)
            {
                node.Add(componentsnode);
            }

            // Recursion through ChildrenToXml and ToXml goes as deep as the hierarchy.
            if (gameObject.transform.childCount > 0)
            {
                childrennode = ChildrenToXml(gameObject, allPublic);
                node.Add(childrennode);
            }

            return node;
        }

        /// <summary>
        /// Iterating a Transform visits its direct children in sibling order, and each child is
        /// fully serialised, including its own children.
        /// </summary>
        public static XmlNode ChildrenToXml(
            GameObject gameObject,
            bool allPublic = false)
        {
            XmlNode node = new XmlNode("Children");

            foreach (Transform child in gameObject.transform)
            {
                node.Add(child.gameObject.ToXml(allPublic));
            }

            return node;
        }

        /// <summary>
        /// Built-in components are written first in a fixed order, followed by every component that
        /// implements IXmlSerializable, in GetComponents order.
        /// </summary>
        public static XmlNode ComponentsToXml(
            GameObject gameObject,
            bool allPublic = false)
        {
            XmlNode node = new XmlNode("Components");
            // These components are all within the scope of this file from unity
            // so they can have their functions called directly.

            var rb = gameObject.GetComponent<Rigidbody>();
            // GetComponent returns a single component, so only the first of each built-in type on
            // the object is saved.
            if (rb != null)
            {
                node.Add(rb.ToXml());
            }

            var hinge = gameObject.GetComponent<HingeJoint>();
            if (hinge != null)
            {
                node.Add(hinge.ToXml());
            }

            var bc = gameObject.GetComponent<BoxCollider>();
            if (bc != null)
            {
                node.Add(bc.ToXml());
            }

            var sc = gameObject.GetComponent<SphereCollider>();
            if (sc != null)
            {
                node.Add(sc.ToXml());
            }

            var cc = gameObject.GetComponent<CapsuleCollider>();
            if (cc != null)
            {
                node.Add(cc.ToXml());
            }

            var mc = gameObject.GetComponent<MeshCollider>();
            if (mc != null)
            {
                node.Add(mc.ToXml());
            }

            var control = gameObject.GetComponent<CharacterController>();
            if (control != null)
            {
                node.Add(control.ToXml());
            }

            // Components not within the scope of this unity file
            foreach (Component component in gameObject.GetComponents())
            {
                // So we use its IXmlSerializable interface to return us an XmlNode
                var serializable = component as IXmlSerializable;

                // Components that do not implement IXmlSerializable are skipped without any
                // output.
                if (serializable != null)
                {
                    // With allPublic set, a MonoExtended component contributes two nodes: the
                    // SerializeAllMembers output first, then its own ToXml output.
                    if (allPublic)
                    {
                        var extended = component as MonoExtended;
                        if (extended != null)
                        {
                            node.Add(extended.SerializeAllMembers());
                        }
                    }

                    node.Add(serializable.ToXml());
                }
            }

            // The node may be empty; ToXml checks Count before attaching it.
            return node;
        }

        public static void FromXml(
            this GameObject gameObject,
            XmlNode node)
        {
            // The transform reads its attributes from the same node, because ToXml stores Position
            // and Rotation on the GameObject node itself.
            gameObject.transform.FromXml(node);

            XmlAttribute xmlatt;
            string name;
            int layerNumber;

            if (node.HasAttribute("Layer"))
            {
                xmlatt = node.GetAttribute("Layer");
                name = xmlatt.Value;
                layerNumber = 0;
                // Numeric text is used as a layer index, as written by ToXml; any other text is
                // resolved as a layer name through LayerMask.NameToLayer.
                if (Int32.TryParse(name, out layerNumber))
                {
                    gameObject.layer = layerNumber;
                }
                else
                {
                    gameObject.layer = LayerMask.NameToLayer(name);
                }
            }

            if (node.HasAttribute("Tag"))
            {
                // Unity rejects tags that are not defined in the project's tag list, so the stored
                // tag must exist there.
                gameObject.tag = node.GetAttribute("Tag").Value;
            }

            XmlNode components;
            // Components are applied in document order, and an exception from LoadComponent stops
            // the loop, so later components and all children are not loaded.
            if (node.TryFindChild("Components", out components))
            {
                foreach (XmlNode comp in components)
                {
                    gameObject.LoadComponent(comp);
                }
            }

            // Checks if the prefab file has children, 
            // creates objects if needed
            XmlNode children;
            if (node.TryFindChild("Children", out children))
            {
                foreach (XmlNode child in children)
                {
                    // A missing Name falls back to "Unnamed". If two XML children share a name,
                    // the second one finds the object created for the first and loads over it.
                    string childName = child.TryGetAttributeValue<string>("Name", "Unnamed");
                    // FindChild matches a direct child by name, so existing children of a prefab
                    // are updated in place rather than duplicated.
                    Transform childTransform = gameObject.transform.FindChild(childName);
                    bool childAlreadyExists = childTransform != null;

                    var childGo = !childAlreadyExists ? new GameObject(childName) : childTransform.gameObject;

                    // A newly created child is deactivated while it is configured, so Awake and
                    // OnEnable on components added during loading wait until the whole subtree is
                    // set up.
                    if (!childAlreadyExists)
                    {
                        childGo.SetActive(false);
                    }

                    // Parenting happens before FromXml so the stored local position and rotation
                    // are applied relative to this object.
                    childGo.transform.parent = gameObject.transform;

                    childGo.FromXml(child);
                    // Every loaded child ends up active, including an existing child that was
                    // inactive before.
                    childGo.SetActive(true);
                }
            }
        }

        /// <summary>
        /// Filled on the first LoadComponent call and shared by all later calls. It maps built-in
        /// component names to the case numbers of the switch in LoadComponent.
        /// </summary>
        static Dictionary<string, int> _nameToInt;

        /// <summary>
        /// Loads a component with the name of node. 
        /// (example: 'BoxCollider' would load a BoxCollider to this game object).
        /// 
        /// Supported components:
        /// Rigidbody, HingeJoint, BoxCollider, SphereCollider, CapsuleCollider,
        /// MeshCollider, CharacterController, Animation, AudioSource
        /// 
        /// Or any component type which implements IComponent.
        /// </summary>
        /// <param name="node">The xml node describing the component.</param>
        public static void LoadComponent(
            this GameObject gameObject,
            XmlNode node)
        {
            // A null node or an empty name is rejected with an exception before any lookup is
            // made.
            if (node == null)
            {
                throw new Exception("Unable to load component, null node.");
            }

            if (string.IsNullOrEmpty(node.Name))
            {
                throw new Exception("Unable to load component, null name string in node: " + node);
            }

            string name = node.Name;

            // Since this file is in the scope of unity3D we can climb through
            // common components given the name of the xmlnode rather than using
            // reflection.

            if (_nameToInt == null)
            {
                // The capacity of 9 equals the number of entries; a new built-in name needs both
                // an entry here and a matching switch case.
                _nameToInt = new Dictionary<string, int>(9)
                {
                    { "Rigidbody", 0 },
                    { "HingeJoint", 1 },
                    { "BoxCollider", 2 },
                    { "SphereCollider", 3 },
                    { "CapsuleCollider", 4 },
                    { "MeshCollider", 5 },
                    { "CharacterController", 6 },
                    { "Animation", 7 },
                    { "AudioSource", 8 }
                };
            }

            int nameAsInt;
            // The match is exact and case-sensitive under the default string comparer. A matched
            // name returns after its case and never reaches the reflection path below.
            if (_nameToInt.TryGetValue(name, out nameAsInt))
            {
                switch (nameAsInt)
                {
                    case 0:
                        var rigidbody = gameObject.GetOrAddComponent<Rigidbody>();
                        rigidbody.FromXml(node);
                        break;
                    case 1:
                        var hingeJoint = gameObject.GetOrAddComponent<HingeJoint>();
                        hingeJoint.FromXml(node);
                        break;
                    case 2:
                        var boxCollider = gameObject.GetOrAddComponent<BoxCollider>();
                        boxCollider.FromXml(node);
                        break;
                    case 3:
                        var sphereCollider = gameObject.GetOrAddComponent<SphereCollider>();
                        sphereCollider.FromXml(node);
                        break;
                    case 4:
                        // An existing CapsuleCollider is reused and one is added only when absent,
                        // so loading the same node twice updates the collider instead of stacking
                        // a second one.
                        var capsuleCollider = gameObject.GetComponent<CapsuleCollider>();
                        if (capsuleCollider == null)
                        {
                            capsuleCollider = gameObject.AddComponent<CapsuleCollider>();
                        }

                        capsuleCollider.FromXml(node);
                        break;
                    case 5:
                        var meshCollider = gameObject.GetOrAddComponent<MeshCollider>();
                        meshCollider.FromXml(node);
                        break;
                    case 6:
                        var characterController = gameObject.GetOrAddComponent<CharacterController>();
                        characterController.FromXml(node);
                        break;
                    case 7:
                        var animation = gameObject.GetOrAddComponent<Animation>();
                        animation.FromXml(node);
                        break;
                    case 8:
                        var audioSource = gameObject.GetOrAddComponent<AudioSource>();
                        audioSource.FromXml(node);
                        break;
                }

                return;
            }

            // Check if it's a game component
            IComponent component = null;

            // The reflection path handles game components whose node name is a type name.
            string componentName = node.Name;

            // Decipher the name into a type.
            var type = Type.GetType(componentName);
            // Type.GetType with a name that is not assembly-qualified searches only the calling
            // assembly and mscorlib, so ReflectionTools.GetTypeByName is tried as the fallback.
            if (type == null)
            {
                type = ReflectionTools.GetTypeByName(componentName);
            }

            if (type != null)
            {
                // A resolved type that does not implement IComponent throws InvalidCastException
                // here rather than reaching the message below.
                component = (IComponent)gameObject.GetComponent(type);
                // An existing component of the type is reused; one is added only when none is
                // found.
                if (component == null)
                {
                    component = (IComponent)gameObject.AddComponent(type);
                }
            }

            // Last option check all the assemblies for types which end
            // with the name
            if (component == null)
            {
                // Only the last dot-separated segment is used, so "Game.Units.Turret" is looked up
                // as "Turret" through the string overloads of GetComponent and AddComponent.
                string[] namePieces = node.Name.Split('.');
                if (namePieces.Length < 1)
                {
                    throw new Exception("Unable to identify component type in node " + node);
                }

                string simplifiedName = namePieces[namePieces.Length - 1];

                // Any exception here, including a failed IComponent cast, is swallowed and leaves
                // component null, so it surfaces as the exception below.
                try
                {
                    component = (IComponent)gameObject.GetComponent(simplifiedName);
                    if (component == null)
                    {
                        component = (IComponent)gameObject.AddComponent(simplifiedName);
                    }
                }
                catch
                {
                    component = null;
                }
            }

            // The message includes the whole node so the failing XML can be identified.
            if (component == null)
            {
                throw new Exception("Unable to load component type \"" + componentName + "\" (type doesn't exist or doesn't inherit IComponent and MonoBehaviour).\n" + node);
            }

            // Whichever path found the component, it reads its own settings from the same node.
            component.FromXml(node);
        }

        /// <summary>
        /// Every property is optional. Enum-valued attributes are converted with GetValue&lt;T&gt;,
        /// and CenterOfMass is read as a three-value vector.
        /// </summary>
        public static void FromXml(
            this Rigidbody body,
            XmlNode node)
        {
            if (node.HasAttribute("Drag"))
            {
                body.drag = node.GetAttribute("Drag").ValueFloat;
            }
            if (node.HasAttribute("AngularDrag"))
            {
                body.angularDrag = node.GetAttribute("AngularDrag").ValueFloat;
            }
            if (node.HasAttribute("Mass"))
            {
                body.mass = node.GetAttribute("Mass").ValueFloat;
            }
            if (node.HasAttribute("UseGravity"))
            {
                body.useGravity = node.GetAttribute("UseGravity").ValueBool;
            }
            if (node.HasAttribute("FreezeRotation"))
            {
                // ToXml writes FreezeRotation; it is read back here.
                body.freezeRotation = node.GetAttribute("FreezeRotation").ValueBool;
            }
            if (node.HasAttribute("IsKinematic"))
            {
                body.isKinematic = node.GetAttribute("IsKinematic").ValueBool;
            }
            if (node.HasAttribute("Constraints"))
            {
                body.constraints = node.GetAttribute("Constraints").GetValue<RigidbodyConstraints>();
            }
            if (node.HasAttribute("CollisionDetectionMode"))
            {
                body.collisionDetectionMode = node.GetAttribute("CollisionDetectionMode").GetValue<CollisionDetectionMode>();
            }
            if (node.HasAttribute("CenterOfMass"))
            {
                body.centerOfMass = node.GetAttribute("CenterOfMass").GetVector3();
            }
            if (node.HasAttribute("Interpolation"))
            {
                body.interpolation = node.GetAttribute("Interpolation").GetValue<RigidbodyInterpolation>();
            }
        }

        /// <summary>
        /// The attribute names match the keys that FromXml checks.
        /// </summary>
        public static XmlNode ToXml(this Rigidbody body)
        {
            var node = new XmlNode("Rigidbody");
            node.CreateAttribute("Drag", body.drag);
            node.CreateAttribute("AngularDrag", body.angularDrag);
            node.CreateAttribute("Mass", body.mass);
		    node.CreateAttribute("UseGravity", body.useGravity);
		    node.CreateAttribute("FreezeRotation", body.freezeRotation);
		    node.CreateAttribute("IsKinematic", body.isKinematic);
		    node.CreateAttribute("Constraints", body.constraints);
            node.CreateAttribute("CollisionDetectionMode", body.collisionDetectionMode);
            node.CreateAttribute("Interpolation", body.interpolation);
            return node;
        }

        /// <summary>
        /// This is the shared base reader that each concrete collider reader calls first; Enabled,
        /// IsTrigger and Material are all optional here.
        /// </summary>
        public static void FromXml(
            this Collider collider,
            XmlNode node)
        {
            if (node.HasAttribute("Enabled"))
            {
                collider.enabled = node.GetAttribute("Enabled").ValueBool;
            }

            if (node.HasAttribute("IsTrigger"))
            {
                collider.isTrigger = node.GetAttribute("IsTrigger").ValueBool;
            }

            if (node.HasAttribute("Material"))
            {
                // The material is looked up by name in the current resource database; when the
                // lookup gives null, the collider keeps its current material.
                var mat = ResourceCollector.Current.
                    ResourceDatabase.IPhysicMaterialsExtended.TryFind(node.GetAttribute("Material").Value);

                if (mat != null)
                {
                    collider.material = mat.Material;
                }
            }
        }

        /// <summary>
        /// Unlike the optional base fields, Center and Size are read with no HasAttribute check, so
        /// the node is expected to carry both.
        /// </summary>
        public static void FromXml(
            this BoxCollider collider,
            XmlNode node)
        {
            FromXml(collider as Collider, node); // Pass down.
            collider.center = node.GetAttribute("Center").GetVector3();
            collider.size = node.GetAttribute("Size").GetVector3();
        }

        public static void FromXml(
            this SphereCollider collider,
            XmlNode node)
        {
            FromXml(collider as Collider, node); // Pass down.
            // Center and Radius are read unconditionally, as ToXml always writes them.
            collider.center = node.GetAttribute("Center").GetVector3();
            collider.radius = node.GetAttribute("Radius").ValueFloat;
        }

        public static void FromXml(
            this CapsuleCollider collider,
            XmlNode node)
        {
            FromXml(collider as Collider, node); // Pass down.
            collider.center = node.GetAttribute("Center").GetVector3();
            collider.radius = node.GetAttribute("Radius").ValueFloat;
            collider.height = node.GetAttribute("Height").ValueFloat;
            // Direction is Unity's axis index for the capsule: 0 for X, 1 for Y, 2 for Z.
            collider.direction = node.GetAttribute("Direction").ValueInt;
        }

        public static void FromXml(
            this MeshCollider collider,
            XmlNode node)
        {
            FromXml(collider as Collider, node); // Pass down.
            // Convex and SmoothSphereCollisions are read unconditionally; the collider's mesh
            // itself is not part of the node.
            collider.convex = node.GetAttribute("Convex").ValueBool;
            collider.smoothSphereCollisions = node.GetAttribute("SmoothSphereCollisions").ValueBool;
        }

		/// <summary>
		/// Does not pass down to the Collider reader, so Enabled, IsTrigger and Material attributes
		/// are not applied to a CharacterController; every field here is optional.
		/// </summary>
		public static void FromXml(
            this CharacterController controller,
            XmlNode node)
		{
			if (node.HasAttribute("Center"))
			{
				controller.center = node.GetAttribute("Center").GetVector3();
			}
			if (node.HasAttribute("Radius"))
			{
				controller.radius = node.GetAttribute("Radius").ValueFloat;
			}
			if (node.HasAttribute("Height"))
			{
				controller.height = node.GetAttribute("Height").ValueFloat;
			}
			if (node.HasAttribute("SlopeLimit"))
			{
				controller.slopeLimit = node.GetAttribute("SlopeLimit").ValueFloat;
			}
			if (node.HasAttribute("StepOffset"))
			{
				controller.stepOffset = node.GetAttribute("StepOffset").ValueFloat;
			}
		}

        /// <summary>
        /// The Material attribute holds the shared material's name, or an empty string when there
        /// is none; Center and Size use the three-value vector layout.
        /// </summary>
        public static XmlNode ToXml(this BoxCollider collider)
        {
            var center = new XmlAttribute("Center");
            center.SetVector3(collider.center);
            var size = new XmlAttribute("Size");
            size.SetVector3(collider.size);

            return new XmlNode("BoxCollider", new XmlAttribute[] {
                new XmlAttribute("Material", collider.sharedMaterial != null ? collider.sharedMaterial.name : ""),
                new XmlAttribute("Enabled", collider.enabled),
                new XmlAttribute("IsTrigger", collider.isTrigger),
                center,
                size });
        }

        /// <summary>
        /// Same base attributes as the box collider, with Radius in place of Size.
        /// </summary>
        public static XmlNode ToXml(this SphereCollider collider)
        {
            var center = new XmlAttribute("Center");
            center.SetVector3(collider.center);

            return new XmlNode("SphereCollider", new XmlAttribute[] {
                new XmlAttribute("Material", collider.sharedMaterial != null ? collider.sharedMaterial.name : ""),
                new XmlAttribute("Enabled", collider.enabled),
                new XmlAttribute("IsTrigger", collider.isTrigger),
                center,
                new XmlAttribute("Radius", collider.radius) });
        }

        public static XmlNode ToXml(this CapsuleCollider collider)
        {
            var center = new XmlAttribute("Center");
            center.SetVector3(collider.center);

            return new XmlNode("CapsuleCollider", new XmlAttribute[] {
                new XmlAttribute("Material", collider.sharedMaterial != null ? collider.sharedMaterial.name : ""),
                new XmlAttribute("Enabled", collider.enabled),
                new XmlAttribute("IsTrigger", collider.isTrigger),
                center,
                new XmlAttribute("Radius", collider.radius),
                new XmlAttribute("Height", collider.height),
                // The loader requires Direction, so it is written.
                new XmlAttribute("Direction", collider.direction) });
        }

        /// <summary>
        /// No Center is written, and MeshCollider.FromXml does not read one.
        /// </summary>
        public static XmlNode ToXml(this MeshCollider collider)
        {
            return new XmlNode("MeshCollider", new XmlAttribute[] {
                new XmlAttribute("Material", collider.sharedMaterial != null ? collider.sharedMaterial.name : ""),
                new XmlAttribute("Enabled", collider.enabled),
                new XmlAttribute("IsTrigger", collider.isTrigger),
                new XmlAttribute("Convex", collider.convex),
                new XmlAttribute("SmoothSphereCollisions", collider.smoothSphereCollisions) });
        }

		/// <summary>
		/// Writes the same five keys that the CharacterController reader checks; the base collider
		/// attributes are not included.
		/// </summary>
		public static XmlNode ToXml(this CharacterController collider)
		{
            var center = new XmlAttribute("Center");
            center.SetVector3(collider.center);

            return new XmlNode("CharacterController", new XmlAttribute[] {
                center,
                new XmlAttribute("Radius", collider.radius),
                new XmlAttribute("Height", collider.height),
                new XmlAttribute("SlopeLimit", collider.slopeLimit),
                new XmlAttribute("StepOffset", collider.stepOffset) });
		}

        /// <summary>
        /// This is the base joint reader that HingeJoint.FromXml calls first; the connected body is
        /// neither read nor written.
        /// </summary>
        public static void FromXml(
            this Joint joint,
            XmlNode node)
        {
            if (node.HasAttribute("Axis"))
            {
                joint.axis = node.GetAttribute("Axis").GetVector3();
            }
            if (node.HasAttribute("Anchor"))
            {
                joint.anchor = node.GetAttribute("Anchor").GetVector3();
            }
            if (node.HasAttribute("BreakForce"))
            {
                joint.breakForce = node.GetAttribute("BreakForce").ValueFloat;
            }
            if (node.HasAttribute("BreakTorque"))
            {
                joint.breakTorque = node.GetAttribute("BreakTorque").ValueFloat;
            }
        }

        public static void FromXml(
            this HingeJoint joint,
            XmlNode node)
        {
            FromXml(joint as Joint, node); // Pass down.

            // Child nodes named Motor, Limits and Spring each replace the whole struct, because
            // Unity returns these joint structs by value. Other child names are ignored, and a
            // repeated name makes the last one win.
            foreach (XmlNode child in node)
            {
                if (child.Name == "Motor")
                {
                    // The loaders start from a fresh struct, so a missing attribute becomes zero
                    // or false instead of keeping the joint's current value.
                    joint.motor = LoadJointMotor(child);
                }
                if (child.Name == "Limits")
                {
                    joint.limits = LoadJointLimit(child);
                }
                if (child.Name == "Spring")
                {
                    joint.spring = LoadJointSpring(child);
                }
            }

            // The use flags are applied after the structs and only when present.
            if (node.HasAttribute("UseMotor"))
            {
                joint.useMotor = node.GetAttribute("UseMotor").ValueBool;
            }
            if (node.HasAttribute("UseLimits"))
            {
                joint.useLimits = node.GetAttribute("UseLimits").ValueBool;
            }
            if (node.HasAttribute("UseSpring"))
            {
                joint.useSpring = node.GetAttribute("UseSpring").ValueBool;
            }
        }

        /// <summary>
        /// The "Joint" name is a placeholder; HingeJoint.ToXml renames the node.
        /// </summary>
        public static XmlNode ToXml(this Joint joint)
        {
            var axis = new XmlAttribute("Axis");
            axis.SetVector3(joint.axis);
            var anchor = new XmlAttribute("Anchor");
            anchor.SetVector3(joint.anchor);

            return new XmlNode("Joint", new XmlAttribute[] {
                axis,
                anchor,
                new XmlAttribute("BreakForce", joint.breakForce),
                new XmlAttribute("BreakTorque", joint.breakTorque) });
        }

        public static XmlNode ToXml(this HingeJoint joint)
        {
            // Builds on the base joint node so Axis, Anchor, BreakForce and BreakTorque are shared
            // with the base reader.
            var node = ToXml(joint as Joint);

            // The rename is required because LoadComponent dispatches on the node name, and only
            // "HingeJoint" is in its table.
            node.Name = "HingeJoint";
            node.CreateAttribute("UseMotor", joint.useMotor);
            node.CreateAttribute("UseLimits", joint.useLimits);
            node.CreateAttribute("UseSpring", joint.useSpring);

            // The child names Motor, Limits and Spring are the ones HingeJoint.FromXml scans for.
            node.Add(joint.motor.ToXml());
            node.Add(joint.limits.ToXml());
            node.Add(joint.spring.ToXml());

            return node;
        }

        /// <summary>
        /// Starts from a default struct, so an absent attribute leaves that field at zero.
        /// </summary>
        public static JointLimits LoadJointLimit(XmlNode node)
        {
            JointLimits limits = new JointLimits();

            if (node.HasAttribute("Min"))
            {
                limits.min = node.GetAttribute("Min").ValueFloat;
            }
            if (node.HasAttribute("MinBounce"))
            {
                limits.minBounce = node.GetAttribute("MinBounce").ValueFloat;
            }
            if (node.HasAttribute("Max"))
            {
                limits.max = node.GetAttribute("Max").ValueFloat;
            }
            if (node.HasAttribute("MaxBounce"))
            {
                limits.maxBounce = node.GetAttribute("MaxBounce").ValueFloat;
            }

            return limits;
        }

        /// <summary>
        /// Absent attributes leave the field at its default, zero or false.
        /// </summary>
        public static JointMotor LoadJointMotor(XmlNode node)
        {
            JointMotor motor = new JointMotor();

            if (node.HasAttribute("TargetVelocity"))
            {
                motor.targetVelocity = node.GetAttribute("TargetVelocity").ValueFloat;
            }
            if (node.HasAttribute("Force"))
            {
                motor.force = node.GetAttribute("Force").ValueFloat;
            }
            if (node.HasAttribute("FreeSpin"))
            {
                motor.freeSpin = node.GetAttribute("FreeSpin").ValueBool;
            }

            return motor;
        }

        /// <summary>
        /// Absent attributes leave the field at zero.
        /// </summary>
        public static JointSpring LoadJointSpring(XmlNode node)
        {
            JointSpring spring = new JointSpring();

            if (node.HasAttribute("Spring"))
            {
                spring.spring = node.GetAttribute("Spring").ValueFloat;
            }
            if (node.HasAttribute("Damper"))
            {
                spring.damper = node.GetAttribute("Damper").ValueFloat;
            }
            if (node.HasAttribute("TargetPosition"))
            {
                spring.targetPosition = node.GetAttribute("TargetPosition").ValueFloat;
            }

            return spring;
        }

        /// <summary>
        /// Node name and keys match what LoadJointMotor and the Motor branch of HingeJoint.FromXml
        /// read.
        /// </summary>
        public static XmlNode ToXml(this JointMotor motor)
        {
            return new XmlNode("Motor", new XmlAttribute[] {
                new XmlAttribute("Force", motor.force),
                new XmlAttribute("FreeSpin", motor.freeSpin),
                new XmlAttribute("TargetVelocity", motor.targetVelocity) });
        }

        /// <summary>
        /// Keys match LoadJointLimit.
        /// </summary>
        public static XmlNode ToXml(this JointLimits limits)
        {
            return new XmlNode("Limits", new XmlAttribute[] {
                new XmlAttribute("Min", limits.min),
                new XmlAttribute("Max", limits.max),
                new XmlAttribute("MinBounce", limits.minBounce),
                new XmlAttribute("MaxBounce", limits.maxBounce) });
        }

        /// <summary>
        /// Keys match LoadJointSpring.
        /// </summary>
        public static XmlNode ToXml(this JointSpring spring)
        {
            return new XmlNode("Spring", new XmlAttribute[] {
                new XmlAttribute("Damper", spring.damper),
                new XmlAttribute("Spring", spring.spring),
                new XmlAttribute("TargetPosition", spring.targetPosition) });
        }

        /// <summary>
        /// The flags and CullingType are applied first. Clips are added only when an Animations
        /// child exists and a ResourceCollector is current.
        /// </summary>
        public static void FromXml(
            this Animation animation,
            XmlNode node)
        {
            if (node.HasAttribute("PlayAutomatically"))
            {
                animation.playAutomatically = node.GetAttribute("PlayAutomatically").ValueBool;
            }
            if (node.HasAttribute("AnimatePhysics"))
            {
                animation.animatePhysics = node.GetAttribute("AnimatePhysics").ValueBool;
            }
            if (node.HasAttribute("CullingType"))
            {
                animation.cullingType = Enum<AnimationCullingType>.Parse(node.GetAttribute("CullingType").Value);
            }

            XmlNode animations;
            // Returning here also skips the Clip attribute at the end, so a default clip can only
            // be set from a node that has an Animations child.
            if (!node.TryFindChild("Animations", out animations))
            {
                return;
            }

            // Without a current ResourceCollector, no clip can be resolved, so adding clips and
            // choosing the default clip are both skipped.
            if (ResourceCollector.Current == null)
            {
                return;
            }

            foreach (XmlNode anim in animations)
            {
                // Each child of Animations is named after a clip resource; names not found in the
                // database are skipped.
                var clip = ResourceCollector.Current.ResourceDatabase.IAnimationClips.TryFind(anim.Name);
                if (clip == null)
                {
                    continue;
                }

                // LocalName, when present, sets the name the clip is registered under on this
                // Animation, so one resource can be added more than once under different names.
                string name = anim.HasAttribute("LocalName") ? anim.GetAttribute("LocalName").Value : clip.name;

                if (anim.HasAttribute("Range"))
                {
                    XmlAttribute range = anim.GetAttribute("Range");
                    // Range gives the first and last frame of the clip section to add; AddLoopFrame
                    // is optional and off when absent.
                    animation.AddClip(clip, name, range.TryGetInt(0), range.TryGetInt(1), anim.TryGetAttributeValue<bool>("AddLoopFrame", false));
                }
                else
                {
                    // Without a Range, the whole clip is added under the chosen name.
                    animation.AddClip(clip, name);
                }
            }

            if (node.HasAttribute("Clip"))
            {
                // Runs after the loop, so it can name a clip just added, including one registered
                // under a LocalName.
                animation.clip = animation.GetClip(node.GetAttribute("Clip").Value);
            }
        }

        public static void FromXml(
            this AudioSource source,
            XmlNode node)
        {
            // Each call passes the source's current value as the fallback argument, so any
            // attribute missing from the node leaves that setting unchanged.
            source.volume = node.TryGetAttributeValue<float>("Volume", source.volume);
            source.pitch = node.TryGetAttributeValue<float>("Pitch", source.pitch);
            source.loop = node.TryGetAttributeValue<bool>("Loop", source.loop);
            source.mute = node.TryGetAttributeValue<bool>("Mute", source.mute);
            source.playOnAwake = node.TryGetAttributeValue<bool>("PlayOnAwake", source.playOnAwake);
            source.bypassEffects = node.TryGetAttributeValue<bool>("BypassEffects", source.bypassEffects);

            // Unlike the surrounding settings, the clip is replaced only when a Clip attribute is
            // present, and it is looked up by name in the audio clip database.
            if (node.HasAttribute("Clip"))
            {
                source.clip = ResourceCollector.Current.ResourceDatabase.IAudioClips.TryFind(node.GetAttribute("Clip").Value);
            }

            source.dopplerLevel = node.TryGetAttributeValue<float>("DopplerLevel", source.dopplerLevel);
            source.ignoreListenerPause = node.TryGetAttributeValue<bool>("IgnoreListenerPause", source.ignoreListenerPause);
            source.ignoreListenerVolume = node.TryGetAttributeValue<bool>("IgnoreListenerVolume", source.ignoreListenerVolume);
            source.maxDistance = node.TryGetAttributeValue<float>("MaxDistance", source.maxDistance);
            source.minDistance = node.TryGetAttributeValue<float>("MinDistance", source.minDistance);
            source.pan = node.TryGetAttributeValue<float>("Pan", source.pan);
            source.panLevel = node.TryGetAttributeValue<float>("PanLevel", source.panLevel);
            source.priority = node.TryGetAttributeValue<int>("Priority", source.priority);
            // Enum settings such as RolloffMode and VelocityUpdateMode use the same fallback
            // pattern with their enum type.
            source.rolloffMode = node.TryGetAttributeValue<AudioRolloffMode>("RolloffMode", source.rolloffMode);
            source.spread = node.TryGetAttributeValue<float>("Spread", source.spread);
            source.velocityUpdateMode = node.TryGetAttributeValue<AudioVelocityUpdateMode>("VelocityUpdateMode", source.velocityUpdateMode);

            // Optionally set time or time samples. Time has presedence.

            if (node.HasAttribute("Time"))
            {
                // The playback position is set after Clip, so it applies to the clip assigned
                // above.
                source.time = node.GetAttribute("Time").ValueFloat;
            }
            else
            {
                if (node.HasAttribute("TimeSamples"))
                {
                    // Used only when Time is absent; the value counts samples of the clip rather
                    // than seconds.
                    source.timeSamples = node.GetAttribute("TimeSamples").ValueInt;
                }
            }
        }
    }
}

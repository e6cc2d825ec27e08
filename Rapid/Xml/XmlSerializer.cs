using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;
using Rapid.Reflection;

namespace Rapid.Xml {
	/// <summary>
	/// A class for serializing objects into XmlNode trees.
	/// </summary>
	public class XmlSerializer : Serializer {
		#region Variables
		/// <summary>
		/// Cached so each layout lookup reuses one Type handle instead of evaluating typeof on
		/// every call.
		/// </summary>
		internal static Type XmlLayoutType = typeof(XmlLayout);

		// Types
		protected static readonly Type XmlSerializableType = typeof(IXmlSerializable);
		#endregion
		#region Constructors
		public XmlSerializer(SerializerOptions options) { _options = options; }
		#endregion
		#region Static Methods
		// GET LAYOUT OPTIONS
		public static XmlLayoutOptions GetLayoutOptions<T>(T m) where T : MemberInfo {
			// Only the first XmlLayout found is used, even though the attribute allows multiple
			// instances; inherited ones are included.
			object[] layouts = m.GetCustomAttributes(XmlLayoutType, true);
			return (layouts == null || layouts.Length <= 0) ? XmlLayoutOptions.None : ((XmlLayout)(layouts[0])).Layout;
		}
		/// <summary>
		/// The member's own XmlLayout wins; without one, the layout declared on type t is used
		/// instead.
		/// </summary>
		public static XmlLayoutOptions GetLayoutOptions<T>(T m, Type t) where T : MemberInfo {
			object[] layouts = m.GetCustomAttributes(XmlLayoutType, true);
			return (layouts == null || layouts.Length <= 0) ? GetLayoutOptions(t) : ((XmlLayout)(layouts[0])).Layout;
		}
		public static XmlLayoutOptions GetLayoutOptions(Type t) {
			object[] layouts = t.GetCustomAttributes(XmlLayoutType, true);
			return (layouts == null || layouts.Length <= 0) ? XmlLayoutOptions.None : ((XmlLayout)(layouts[0])).Layout;
		}
		#endregion
		#region Methods
		/// <summary>
		/// Builds the location suffix for error messages, falling back to "Xml" when no source name
		/// has been set.
		/// </summary>
		protected string SourceError(XmlNode node) {
			string str = _knownSource ? _source : "Xml";
			if (node != null)
				str += " node: " + node.ToString();
			return str;
		}
		#endregion

		#region Serialization
		public XmlNode Serialize(object obj) {
			return Serialize(obj, String.Empty);
		}
		public XmlNode Serialize(object obj, string rootName) {
			return Serialize(obj, rootName, _defaultAttributes);
		}
		/// <summary>
		/// Resets the member attribute filter and the visited-object list on every call, so state
		/// never carries over from an earlier serialization.
		/// </summary>
		public XmlNode Serialize(object obj, string rootName, IEnumerable<Type> attributes) {
			// Apply variables
			_attributes = new List<Type>(attributes);
			ClearSerializedList();

			// Serialize and return node
			return SerializeInternal(obj, rootName, (obj == null) ? XmlLayoutOptions.None : GetLayoutOptions(obj.GetType()));
		}
		#endregion
		#region Deserialization
		public void Deserialize(object obj, XmlNode node, Type t, IEnumerable<Type> attributes, string source) {
			SetSource(source);
			Deserialize(obj, node, t, attributes);
		}
		#endregion

		#region Serialization Internal
		/// <summary>
		/// Returns null for a null obj, and for a non-basic object that is still being serialized
		/// further up, which breaks reference cycles.
		/// </summary>
		protected XmlNode SerializeInternal(object obj, string rootName, XmlLayoutOptions layout) {
			// XmlNode.Add ignores the null, so a null element is left out as a null member is
			if (obj == null)
				return null;

			// Get type
			Type type = obj.GetType();

			// Add this object to the serialized list while it is written (removed at each return
			// below), so that a reference back to it is not followed
			if (!ReflectionTools.IsBasic(type)) {
				// Already being serialized further up, return a null pointer
				if (_serializedObjects.Contains(obj)) {
					// Callers that add this result to a parent node receive null for a reference
					// back up the chain.
					return null;
				}

				// Add to the list
				_serializedObjects.Add(obj);
			}

			// Figure out the root name
			string name = rootName;
			// Name priority is the explicit rootName, then the type's serialized name, then the
			// type's full name.
			if (String.IsNullOrEmpty(name)) {
				// Object name
				name = SerializationTools.GetSerializedName(type);
				if (String.IsNullOrEmpty(name))
					name = type.FullName;
			}

			// Create node
			XmlNode node = new XmlNode(name, layout);

			// Is basic type, put in value attribute
			if (ReflectionTools.IsBasic(type)) {
				// Basic values carry no children; the value sits in a single "Value" attribute,
				// which DeserializeInternal reads back by that same name.
				node.CreateAttribute("Value", obj);
				return node;
			}

			// Custom type
			if (IsCustomType(type)) {
				// A subclass that claims the type writes the whole node itself, so reflected
				// members are skipped.
				SerializeCustomType(type, obj, node);
				_serializedObjects.Remove(obj);
				return node;
			}

			// Collections write their elements as children (a dictionary entry holds its key)
			if (obj is IDictionary) {
				foreach (DictionaryEntry e in (IDictionary)obj) {
					XmlNode entry = node.CreateChild("Entry");
					entry.CreateAttribute("Key", e.Key);
					entry.Add(SerializeInternal(e.Value, String.Empty, layout));
				}
				_serializedObjects.Remove(obj);
				return node;
			}
			if (obj is IList) {
				foreach (object e in (IList)obj)
					node.Add(SerializeInternal(e, String.Empty, layout));
				_serializedObjects.Remove(obj);
				return node;
			}

			// Serialize fields and properties
			IEnumerable<FieldInfo> fields = SerializationTools.GetAllFields(type, _attributes, IncludeDefaultAttributes, SerializeAllPublicMembers);
			// Fields are written before properties, and deserialization reads them in the same
			// order.
			IEnumerable<PropertyInfo> props = SerializationTools.GetAllProperties(type, _attributes, IncludeDefaultAttributes, SerializeAllPublicMembers);

			// Serialize fields
			foreach (FieldInfo f in fields) {
				// Get the object for this field
				object value = f.GetValue(obj);

				// Must not be null and must be valid
				if (value == null)
					continue;

				// Handle the field
				SerializeField(node, value, f);
			}

			// Serialize properties
			foreach (PropertyInfo p in props) {
				// Reading is required
				if (!p.CanRead) continue;

				// Get the object for this field
				object value = null;
				// A getter that throws drops only that property from the output, not the whole
				// object.
				try {
					value = p.GetValue(obj, null);
				} catch {
					continue;
				}

				// Must not be null and must be valid
				if (value == null)
					continue;

				// Handle the field
				SerializeField(node, value, p);
			}

			// Return node
			_serializedObjects.Remove(obj);
			return node;
		}
		/// <summary>
		/// The branch is chosen from the runtime type of the value, not the declared member type,
		/// so a derived instance is written by its real shape.
		/// </summary>
		protected void SerializeField<T>(XmlNode node, object obj, T f) where T : MemberInfo {
			// Get specifics
			Type t = obj.GetType();
			Type elementType;

			// Basic type, make an attribute from it
			string name = SerializationTools.GetSerializedName(f);
			if (ReflectionTools.IsBasic(t)) {
				node.CreateAttribute(name, obj);
			}

			// Array
			else if (ReflectionTools.IsArray(t, out elementType)) {
				// Basic type, make array from attribute
				Array arr = (Array)obj;
				// Arrays of basic elements go into one attribute on the parent node rather than
				// into child nodes.
				if (ReflectionTools.IsBasic(elementType)) {
					node.CreateAttribute(name, arr);
				}

				// Custom type, serialize in a special manner
				else if (IsCustomValueType(elementType)) {
					SerializeCustomTypeArray(node, obj, f, elementType);
				}

				// Multi-dimensional array, not yet supported...
				else if (ReflectionTools.IsArray(elementType)) {
				}

				// Make array into single child
				else {
					// Complex arrays become a child node named after the capitalized member,
					// holding one child per element that is named from the array type.
					XmlNode array_node = new XmlNode(StringTools.CapitalizeWord(name));
					string element_name = StringTools.CapitalizeWord(SerializationTools.GetSerializedName(t));
					if (String.IsNullOrEmpty(element_name))
						element_name = t.Name.Replace("[]", "");

					// Elements use the member's layout only; a layout declared on the element type
					// is not consulted here.
					XmlLayoutOptions layout = GetLayoutOptions(f);

					// Add each value as a child of this node
					for (int k = 0; k < arr.Length; k++) {
						// Each element goes through SerializeInternal, so a null element, or one
						// still being serialized further up, yields a null child that is left out.
						object ele = arr.GetValue(k);
						array_node.Add(SerializeInternal(ele, StringTools.CapitalizeWord(element_name), layout));
					}

					// Add
					node.Add(array_node);
				}
			}

			// Custom type, serialize value type in a special manner
			else if (IsCustomValueType(t)) {
				SerializeFieldCustom(f, t, obj, node);
			}
			
			// Another class, regular object serialization
			else if (t.IsClass) {
				// Class-typed members become child nodes whose name is the capitalized member
				// name, matching the lookup in DeserializeField.
				XmlNode child = SerializeInternal(obj, StringTools.CapitalizeWord(name), GetLayoutOptions(f, t));
				// Polymorphic members record the concrete runtime type in an attribute so that
				// reading can create the derived class.
				if (child != null && SerializationTools.IsDynamic(f))
					child.CreateAttribute(SerializationTools.GetDynamicType(f), t.ToString());
				node.Add(child);
			}

			// Last case, when the value is neither one of the above, create an attribute out of it (makes things  like enums work)
			else {
				// Enums and other non-class, non-basic values end up here as a plain attribute.
				node.CreateAttribute(name, obj);
			}
		}
		/// <summary>
		/// Resolves the target type from the node's name, which matches the full type name written
		/// when no root name and no serialized name were given.
		/// </summary>
		private object Deserialize(XmlNode node) {
			Type type = ReflectionTools.GetTypeByName(node.Name);
			if (type == null)
				throw new DeserializationException("Can't find type \"" + node.Name + "\" in assembly, failed to deserialize " + SourceError(node));

			return Deserialize(node, type);
		}
		private object Deserialize(XmlNode node, Type t) {
			return Deserialize(node, t, _attributes);
		}
		/// <summary>
		/// Replaces the attribute filter and clears the visited list; list and dictionary elements
		/// pass the current filter, so it holds for the rest of the deserialization.
		/// </summary>
		private object Deserialize(XmlNode node, Type t, IEnumerable<Type> attributes) {
			SetAttributes(attributes);
			ClearSerializedList();
			return DeserializeInternal(node, t);
		}
		private void Deserialize(object obj, XmlNode node, Type t, IEnumerable<Type> attributes) {
			_attributes = (attributes != null) ? new List<Type>(attributes) : null;
			ClearSerializedList();
			DeserializeInternal(obj, node, t);
		}
		#endregion
		#region Deserialization Internal
		/// <summary>
		/// Returns null instead of throwing whenever errors are collected or turned off; the caller
		/// stores whatever comes back.
		/// </summary>
		protected object DeserializeInternal(XmlNode node, Type t) {
			// Basic type, get the value
			if (ReflectionTools.IsBasic(t)) {
				// Basic type means there's an attribute inside
				XmlAttribute the_attribute = node.TryGetAttribute("Value");
				return (the_attribute == null) ? null : the_attribute.GetValue(t);
			}

			// Polymorphism check
			string dyn_attribute_name = null;
			// For a dynamic type, the attribute named by IsDynamicOptional holds the concrete type
			// name.
			if (SerializationTools.IsDynamic(t)) {
				// Might be an optional dynamic
				bool dyn_optional = SerializationTools.IsDynamicOptional(t, out dyn_attribute_name);

				// Get the value of the type
				XmlAttribute attri = node.TryGetAttribute(dyn_attribute_name);
				string dyn_type = (attri == null) ? String.Empty : attri.Value;

				// Invalid type
				if (String.IsNullOrEmpty(dyn_type)) {
					// If the type attribute is missing and the type is optional or errors are off,
					// the declared type t is used as is.
					if (UseErrors && !dyn_optional) {
						DeserializationException err = new DeserializationException("Couldn't find attribute \"" + dyn_attribute_name + "\" when deserializing type " + t.ToString() + Environment.NewLine + SourceError(node));
						if (ThrowErrors) throw err;
						_collectedErrors.Add(err);
						return null;
					}
				}

				// Found type, it must be the declared type or derive from it
				else {
					Type dyn_resolved = ReflectionTools.GetTypeByName(dyn_type);
					// A resolved type that does not derive from the declared type is treated as
					// unknown, which leads to the null-type error below.
					t = (dyn_resolved != null && t.IsAssignableFrom(dyn_resolved)) ? dyn_resolved : null;
				}
			}

			// Check for null type
			if (t == null) {
				if (UseErrors) {
					DeserializationException err = new DeserializationException("Unable to deserialize Xml, unknown type." + Environment.NewLine + SourceError(node));
					if (ThrowErrors) throw err;
					_collectedErrors.Add(err);
				}
				return null;
			}

			// Custom type
			if (IsCustomType(t)) {
				return DeserializeCustomType(node, t);
			}

			// Create the object
			object obj = null;
			// Requires a public parameterless constructor. When errors are off, a failure leaves
			// obj null and member filling continues on null.
			try {
				obj = Activator.CreateInstance(t);
			} catch {
				if (UseErrors) {
					DeserializationException err = new DeserializationException("Can't create instance of type " + t + "." + Environment.NewLine + SourceError(node));
					if (ThrowErrors) throw err;
					_collectedErrors.Add(err);
					return null;
				}
			}

			// Handle fields or properties, fields are first (as xml order is fields then properties)
			DeserializeInternal(obj, node, t);

			// Return the object
			return obj;
		}
		/// <summary>
		/// Fills an existing instance. Properties without a setter are skipped, and Deserialized
		/// runs only after every member is set.
		/// </summary>
		internal void DeserializeInternal(object obj, XmlNode node, Type t) {
			// Get stuffs
			IEnumerable<FieldInfo> fields = SerializationTools.GetAllFields(t, _attributes, IncludeDefaultAttributes, SerializeAllPublicMembers);
			IEnumerable<PropertyInfo> props = SerializationTools.GetAllProperties(t, _attributes, IncludeDefaultAttributes, SerializeAllPublicMembers);

			// Go through fields
			foreach (FieldInfo f in fields) {
				// Handle the field
				DeserializeField(f, f.FieldType, obj, node);
			}

			// Go through properties
			foreach (PropertyInfo p in props) {
				// Writing is required
				if (!p.CanWrite) continue;

				// Handle the field
				DeserializeField(p, p.PropertyType, obj, node);
			}

			// XmlSerializableType interface
			if (ReflectionTools.IsRelated(t, XmlSerializableType)) {
				// The interface check is made on t, not on obj, so a null obj here would throw
				// when Deserialized is called.
				IXmlSerializable xml_serial = obj as IXmlSerializable;
				if (UseErrors) {
					try {
						// Call Deserialized()
						xml_serial.Deserialized();
					} catch (Exception err) {
						DeserializationException derr = new DeserializationException("Error while deserializing: " + err.Message + Environment.NewLine + SourceError(node));
						if (ThrowErrors) throw derr;
						_collectedErrors.Add(derr);
					}
				} else {
					xml_serial.Deserialized();
				}
			}
		}
		// Helper
		protected XmlAttribute TryGetAttribute(XmlNode node, string attribute, bool optional) {
			XmlAttribute attri = node.TryGetAttribute(attribute);
			// A missing attribute is reported only when it is required and errors are on; the
			// caller always gets the possibly-null attribute back.
			if (attri == null && UseErrors && !optional) {
				Exception err = new Exception("No attribute found \"" + attribute + "\" in " + SourceError(node));
				if (ThrowErrors) throw err;
				_collectedErrors.Add(err);
			}
			return attri;
		}
		// Field handling
		protected void DeserializeField<T>(T f, Type t, object obj, XmlNode node) where T : MemberInfo {
			// Names
			bool optional = false;
			string key = String.Empty;

			// Save xml
			if (_save) {
				// Optional
				optional = SerializationTools.SaveIsOptional(f);
				key = SerializationTools.GetSaveName(f);
			}

			// Regular xml
			else {
				// Optional
				optional = SerializationTools.IsOptional(f);
				key = SerializationTools.GetSerializedName(f);
			}

			// Handle basic type
			Type element_type;
			if (ReflectionTools.IsBasic(t)) {
				// Try to get the attribute
				XmlAttribute attri = TryGetAttribute(node, key, optional);
				// An empty attribute leaves the member at its current value instead of resetting
				// it.
				if (attri != null && !attri.IsEmpty) {
					// Enums must be parsed as such
					if (t.IsEnum) {
						object enum_val = null;
						// Enums use CombinedValues so that a flags value split across several
						// values is joined before Enum.Parse.
						string enum_text = attri.CombinedValues();
						try {
							enum_val = Enum.Parse(t, enum_text);
						} catch {
							if (UseErrors) {
								Exception err = new Exception("Unable to parse Enum value \"" + enum_text + "\" as " + t + ". " + SourceError(node));
								if (ThrowErrors) throw err;
								_collectedErrors.Add(err);
							}
							return;
						}
						ReflectionTools.SetValue(f, obj, enum_val);
					}

					// Might as well parse everything else
					else {
						// Because GetValue<T> doesn't support inheritance the type's parsed manually
						object val = null;
						try {
							val = attri.GetValue(t);
						} catch {
							if (UseErrors) {
								Exception err = new Exception("Unable to parse value \"" + attri.Value + "\" as " + t + ". " + SourceError(node));
								if (ThrowErrors) throw err;
								_collectedErrors.Add(err);
							}
							return;
						}

						ReflectionTools.SetValue(f, obj, val);
					}
				}
			}

			// Point types
			else if (t == ReflectionTools.Point2Type) {
				XmlAttribute point_attr = TryGetAttribute(node, key, optional);
				if (point_attr != null)
					ReflectionTools.SetValue(f, obj, point_attr.ValuePoint2);
			} else if (t == ReflectionTools.Point3Type) {
				XmlAttribute point_attr = TryGetAttribute(node, key, optional);
				if (point_attr != null)
					ReflectionTools.SetValue(f, obj, point_attr.ValuePoint3);
			} else if (t == ReflectionTools.Point4Type) {
				XmlAttribute point_attr = TryGetAttribute(node, key, optional);
				if (point_attr != null)
					ReflectionTools.SetValue(f, obj, point_attr.ValuePoint4);
			}

			// Array
			//
			// If the element type is a basic type, then parsing is done
			// through node attributes.
			// If it's a custom type, then parsing is done through a unique
			// method, unless it's an array or a .NET collection, in which
			// case it's handled as a class and so parsed as such.
			// Otherwise, if all checks above fail, then we know to parse
			// the array as a collection of child nodes (CLASSIC).
			else if (ReflectionTools.IsArray(t, out element_type)) {
				// Array of basic values
				if (ReflectionTools.IsBasic(element_type)) {
					XmlAttribute node_attr = TryGetAttribute(node, key, optional);

					// Values found
					if (node_attr != null && !node_attr.IsEmpty) {
						// Get array
						ReflectionTools.SetValue(f, obj, node_attr.ToArray(element_type));
					}
				}

				// Custom type array
				else if (IsCustomValueType(element_type)) {
					DeserializeArrayCustom(f, obj, node, optional, key, element_type);
				}

				// Multi dimensional array (2D)
				else if (ReflectionTools.IsArray(element_type)) {
					// Can they do more than 2D arrays???
					Type inner_type = element_type.GetElementType();
					if (ReflectionTools.IsArray(inner_type)) {
						// Only two levels of nested arrays are supported; deeper nesting always
						// throws, whatever the error settings.
						throw new NotImplementedException("TODO: > 2 DIMENSIONAL ARRAYS");
					}

					// Try to find the parent node of the 2d array
					XmlNode list_node;
					if (!node.TryFindChild(StringTools.CapitalizeWord(key), out list_node))
						return;

					// Children in this node are arrays like the parent array - that's why we extracted the first
					// layer in the first place, so we could link each nested array (which are stored as list
					// items) to the proper element type to apply a sub DeserializeArray call to deserialize
					// the nested array in and return it in an array for the parent array to then be applied to
					// the first field callee.
					if (!list_node.HasChildren)
						return;

					// Gather up array
					Array rows = Array.CreateInstance(inner_type.MakeArrayType(), list_node.Count);
					for (int k = 0; k < list_node.Count; k++) {
						XmlNode row_node = list_node[k];
						// A row node with no children yields a null row.
						Array row = DeserializeArray(row_node, inner_type);
						rows.SetValue(row, k);
					}

					// Apply to field
					ReflectionTools.SetValue(f, obj, rows);
				}

				// Collection array (Classic?)
				else {
					// Create array
					Array arr = DeserializeArray(node, key, element_type);

					// Not null?
					if (arr != null)
						ReflectionTools.SetValue(f, obj, arr);
				}
			}

			// Custom type, most likely value type (Single, Point, etc?)
			else if (IsCustomValueType(t)) {
				DeserializeFieldCustom(f, t, obj, node, optional, key);
			}

			// Class
			else if (t.IsClass) {
				// Node
				string node_key = StringTools.CapitalizeWord(key);

				// Find child
				XmlNode value_node;
				// Class members are looked up as a child node whose name is the capitalized key,
				// mirroring SerializeField.
				if (!node.TryFindChild(node_key, out value_node)) {
					if (UseErrors && !optional) {
						DeserializationException err = new DeserializationException("Could not find node \"" + node_key + "\" in " + SourceError(node));
						if (ThrowErrors) throw err;
						_collectedErrors.Add(err);
					}
					return;
				}

				// IList
				if (ReflectionTools.IsIList(t)) {
					// Create a list & store it
					ReflectionTools.SetValue(f, obj, DeserializeList(value_node, t));
				}

				// IDictionary
				else if (ReflectionTools.IsIDictionary(t)) {
					// Create a dicitonary & store it
					ReflectionTools.SetValue(f, obj, DeserializeDicitonary(value_node, t));
				}

				// LinkedList
				else if (ReflectionTools.IsLinkedList(t)) {
					// These collection kinds always throw, even when errors are only collected.
					throw new NotImplementedException("TODO: LINKED LIST");
				}

				// Stack
				else if (ReflectionTools.IsStack(t)) {
					throw new NotImplementedException("TODO: STACK");
				}

				// Queue
				else if (ReflectionTools.IsQueue(t)) {
					throw new NotImplementedException("TODO: QUEUE");
				}

				// Any .NET collection
				else if (ReflectionTools.IsDotNetCollection(t)) {
					// ICollection
					Type item;
					// Any other .NET collection that is not an ICollection is silently left unset.
					if (ReflectionTools.IsICollection(t, out item)) {
						throw new NotImplementedException("TODO: ICOLLECTION");
					}
				}

				// Class
				else {
					// value node's first child is the class
					Type the_type = t;

					// Default to type attribute if instanciated class is dynamic
					if (SerializationTools.IsDynamic(f)) {
						// GetAttribute is used, not TryGetAttribute, so a dynamic member must
						// carry its type attribute.
						Type dyn_resolved = ReflectionTools.GetTypeByName(value_node.GetAttribute(SerializationTools.GetDynamicType(f)).Value);
						// An unresolvable or unrelated type gives null, which DeserializeInternal
						// reports as an unknown type.
						the_type = (dyn_resolved != null && t.IsAssignableFrom(dyn_resolved)) ? dyn_resolved : null;
					}

					// Custom type means they can hold raw data
					if (IsCustomType(t)) {
						ReflectionTools.SetValue(f, obj, DeserializeCustomType(value_node, the_type));
					}

					// Regular serialized class
					else {
						ReflectionTools.SetValue(f, obj, DeserializeInternal(value_node, the_type));
					}
				}
			}
		}
		protected System.Array DeserializeArray(XmlNode node, string elementName, Type elemType) {
			// Nope
			XmlNode list_node = null;
			if (!node.TryFindChild(StringTools.CapitalizeWord(elementName), out list_node))
				return null;

			// Get array
			return DeserializeArray(list_node, elemType);
		}
		/// <summary>
		/// An empty node gives null, not a zero-length array, so the member keeps its current
		/// value.
		/// </summary>
		protected System.Array DeserializeArray(XmlNode node, Type elemType) {
			// No children could mean anything ?
			if (!node.HasChildren)
				return null;

			// Get all the children in the array
			ArrayList contents = new ArrayList(node.Count);
			for (int k = 0; k < node.Count; k++) {
				XmlNode element_node = node[k];
				// Null results from failed elements are kept in place, so the array length always
				// equals the child count.
				contents.Add(DeserializeInternal(element_node, elemType));
			}

			// Set and return array
			return contents.ToArray(elemType);
		}
		/// <summary>
		/// A non-generic list falls back to resolving each element's type from its node name.
		/// </summary>
		protected IList DeserializeList(XmlNode node, Type listType) {
			// Get inner type
			Type[] list_argz = listType.GetGenericArguments();
			Type item_type = list_argz.Length > 0 ? list_argz[0] : null;

			// Create the list & go through its children to build it up
			IList list = (IList)Activator.CreateInstance(listType);
			for (int k = 0; k < node.Count; k++) {
				XmlNode en = node[k];
				// Each element goes through Deserialize with the current attribute filter.
				list.Add(item_type != null ? Deserialize(en, item_type) : Deserialize(en));
			}

			// Return the list
			return list;
		}
		protected IDictionary DeserializeDicitonary(XmlNode node, Type dictType) {
			// Get inner type
			Type[] dictargs = dictType.GetGenericArguments();
			Type key_type = dictargs.Length > 0 ? dictargs[0] : null;
			Type value_type = dictargs.Length > 1 ? dictargs[1] : null;

			// Create the list & go through its children to build it up
			IDictionary dict = (IDictionary)Activator.CreateInstance(dictType);
			for (int k = 0; k < node.Count; k++) {
				XmlNode en = node[k];
				// Every entry needs a "Key" attribute; its first child holds the value, and an entry
				// without one holds null. A repeated key makes IDictionary.Add throw.
				dict.Add((key_type != null) ? en.GetAttribute("Key").GetValue(key_type) : en.GetAttribute("Key").TryGetValue(0), !en.HasChildren ? null : (value_type != null) ? Deserialize(en.GetChild(0), value_type) : Deserialize(en.GetChild(0)));
			}

			// Return the list
			return dict;
		}
		#endregion

		#region Virtual Methods
		/// <summary>
		/// Subclasses override these hooks to handle raw-data types. By default nothing is custom,
		/// so the throwing defaults are never reached.
		/// </summary>
		protected virtual bool IsCustomType(Type t) { return false; }
		protected virtual bool IsCustomValueType(Type t) { return false; }
		protected virtual void SerializeCustomType(Type t, object obj, XmlNode node) { throw new NotImplementedException(); }
		protected virtual void SerializeFieldCustom<T>(T f, Type t, object obj, XmlNode node) where T : MemberInfo { throw new NotImplementedException(); }
		protected virtual void SerializeCustomTypeArray<T>(XmlNode node, object obj, T f, Type elementType) { throw new NotImplementedException(); }
		protected virtual object DeserializeCustomType(XmlNode node, Type t) { throw new NotImplementedException(); }
		protected virtual void DeserializeFieldCustom<T>(T f, Type t, object obj, XmlNode node, bool optional, string elementName) where T : MemberInfo { throw new NotImplementedException(); }
		protected virtual void DeserializeArrayCustom<T>(T f, object obj, XmlNode node, bool optional, string elementName, Type elemType) where T : MemberInfo { throw new NotImplementedException(); }
		#endregion
	}
}

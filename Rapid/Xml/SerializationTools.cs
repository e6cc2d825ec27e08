using System;
using System.Collections.Generic;
using System.Reflection;

namespace Rapid.Xml {
	/// <summary>
	/// Picks the members a serializer writes and reads, and their names and flags.
	/// </summary>
	public static class SerializationTools {
		/// <summary>
		/// Attributes that mark members for serialization when defaults are included.
		/// </summary>
		public static readonly IEnumerable<Type> DefaultAttributes = new Type[] { typeof(SerializeAttribute) };
		/// <summary>
		/// Attributes that mark members for state saves.
		/// </summary>
		public static readonly IEnumerable<Type> SaveAttributes = new Type[] { typeof(SerializeAttribute) };
		/// <summary>
		/// The attribute that holds the concrete type of a dynamic (abstract or interface) member.
		/// </summary>
		private const string DynamicTypeAttribute = "Type";

		private const BindingFlags MemberFlags = BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly;

		/// <summary>
		/// A type has no serialized name of its own, so callers fall back to its type name.
		/// </summary>
		public static string GetSerializedName(Type t) {
			return String.Empty;
		}
		public static string GetSerializedName(MemberInfo m) {
			return m.Name;
		}
		public static string GetSaveName(MemberInfo m) {
			return GetSerializedName(m);
		}

		/// <summary>
		/// Fields of t and its base types that are not ignored and are public (when allPublic) or
		/// carry one of the attributes (or a default attribute, when includeDefault).
		/// </summary>
		public static IEnumerable<FieldInfo> GetAllFields(Type t, IEnumerable<Type> attributes, bool includeDefault, bool allPublic) {
			List<FieldInfo> list = new List<FieldInfo>();
			for (Type b = t; b != null; b = b.BaseType) {
				foreach (FieldInfo f in b.GetFields(MemberFlags)) {
					if (IsSerialized(f, f.IsPublic, attributes, includeDefault, allPublic))
						list.Add(f);
				}
			}
			return list;
		}
		/// <summary>
		/// Properties (no indexers) picked by the same rules as GetAllFields; a property is public
		/// when its getter is.
		/// </summary>
		public static IEnumerable<PropertyInfo> GetAllProperties(Type t, IEnumerable<Type> attributes, bool includeDefault, bool allPublic) {
			List<PropertyInfo> list = new List<PropertyInfo>();
			for (Type b = t; b != null; b = b.BaseType) {
				foreach (PropertyInfo p in b.GetProperties(MemberFlags)) {
					if (p.GetIndexParameters().Length > 0)
						continue;
					MethodInfo get = p.GetGetMethod(true);
					// An override is taken once, where its base type declares it.
					if (get != null && get.GetBaseDefinition() != get)
						continue;
					if (IsSerialized(p, get != null && get.IsPublic, attributes, includeDefault, allPublic))
						list.Add(p);
				}
			}
			return list;
		}
		private static bool IsSerialized(MemberInfo m, bool isPublic, IEnumerable<Type> attributes, bool includeDefault, bool allPublic) {
			if (m.IsDefined(typeof(SerializeIgnoreAttribute), true))
				return false;
			return (allPublic && isPublic) || HasAny(m, attributes) || (includeDefault && HasAny(m, DefaultAttributes));
		}
		private static bool HasAny(MemberInfo m, IEnumerable<Type> attributes) {
			if (attributes == null)
				return false;
			foreach (Type a in attributes) {
				if (m.IsDefined(a, true))
					return true;
			}
			return false;
		}

		private static SerializeFlags GetFlags(MemberInfo m) {
			SerializeAttribute a = (SerializeAttribute)Attribute.GetCustomAttribute(m, typeof(SerializeAttribute), true);
			return (a == null) ? SerializeFlags.DefaultFlags : a.Flags;
		}
		/// <summary>
		/// The member may be missing from the xml.
		/// </summary>
		public static bool IsOptional(MemberInfo m) {
			return (GetFlags(m) & SerializeFlags.Optional) != 0;
		}
		/// <summary>
		/// The member may be missing from a state save: it is optional or not part of the save.
		/// </summary>
		public static bool SaveIsOptional(MemberInfo m) {
			return (GetFlags(m) & (SerializeFlags.Optional | SerializeFlags.NotSlated)) != 0;
		}

		/// <summary>
		/// An abstract or interface type: the concrete type is written beside the value.
		/// </summary>
		public static bool IsDynamic(Type t) {
			return t.IsAbstract || t.IsInterface;
		}
		public static bool IsDynamic(MemberInfo m) {
			FieldInfo f = m as FieldInfo;
			return IsDynamic(f != null ? f.FieldType : ((PropertyInfo)m).PropertyType);
		}
		/// <summary>
		/// The attribute name that holds the concrete type of a dynamic member.
		/// </summary>
		public static string GetDynamicType(MemberInfo m) {
			return DynamicTypeAttribute;
		}
		/// <summary>
		/// Gives the attribute name that holds the concrete type; an abstract type or interface
		/// cannot be created, so the attribute is never optional.
		/// </summary>
		public static bool IsDynamicOptional(Type t, out string attributeName) {
			attributeName = DynamicTypeAttribute;
			return !IsDynamic(t);
		}
	}
}

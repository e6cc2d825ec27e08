using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;

namespace Rapid.Reflection {
	/// <summary>
	/// Type tests and member access used by the serializers.
	/// </summary>
	public static class ReflectionTools {
		public static readonly Type Point2Type = typeof(Point2);
		public static readonly Type Point3Type = typeof(Point3);
		public static readonly Type Point4Type = typeof(Point4);

		/// <summary>
		/// Primitives, strings, decimals and enums: values written as plain text.
		/// </summary>
		public static bool IsBasic(Type t) {
			return t.IsPrimitive || t.IsEnum || t == typeof(string) || t == typeof(decimal);
		}
		public static bool IsArray(Type t) {
			return t.IsArray;
		}
		public static bool IsArray(Type t, out Type elementType) {
			elementType = t.IsArray ? t.GetElementType() : null;
			return t.IsArray;
		}
		/// <summary>
		/// t is other, derives from it or implements it.
		/// </summary>
		public static bool IsRelated(this Type t, Type other) {
			return other.IsAssignableFrom(t);
		}
		public static bool IsIList(Type t) {
			return typeof(IList).IsAssignableFrom(t);
		}
		public static bool IsIDictionary(Type t) {
			return typeof(IDictionary).IsAssignableFrom(t);
		}
		public static bool IsLinkedList(Type t) {
			return IsGeneric(t, typeof(LinkedList<>));
		}
		public static bool IsStack(Type t) {
			return t == typeof(Stack) || IsGeneric(t, typeof(Stack<>));
		}
		public static bool IsQueue(Type t) {
			return t == typeof(Queue) || IsGeneric(t, typeof(Queue<>));
		}
		/// <summary>
		/// A type from the .NET collection namespaces.
		/// </summary>
		public static bool IsDotNetCollection(Type t) {
			return t.Namespace != null && t.Namespace.StartsWith("System.Collections");
		}
		/// <summary>
		/// True for ICollection&lt;T&gt; (item is T) and for ICollection (item is object).
		/// </summary>
		public static bool IsICollection(Type t, out Type item) {
			foreach (Type i in t.GetInterfaces()) {
				if (i.IsGenericType && i.GetGenericTypeDefinition() == typeof(ICollection<>)) {
					item = i.GetGenericArguments()[0];
					return true;
				}
			}
			item = typeof(ICollection).IsAssignableFrom(t) ? typeof(object) : null;
			return item != null;
		}
		private static bool IsGeneric(Type t, Type definition) {
			return t.IsGenericType && t.GetGenericTypeDefinition() == definition;
		}
		/// <summary>
		/// Finds a type by its full name, then by its short name, in every loaded assembly.
		/// </summary>
		public static Type GetTypeByName(string name) {
			if (String.IsNullOrEmpty(name))
				return null;
			Type t = Type.GetType(name);
			if (t != null)
				return t;
			Assembly[] assemblies = AppDomain.CurrentDomain.GetAssemblies();
			foreach (Assembly a in assemblies) {
				t = a.GetType(name);
				if (t != null)
					return t;
			}
			foreach (Assembly a in assemblies) {
				Type[] types;
				try {
					types = a.GetTypes();
				} catch (ReflectionTypeLoadException e) {
					types = e.Types;
				}
				foreach (Type s in types) {
					if (s != null && s.Name == name)
						return s;
				}
			}
			return null;
		}
		/// <summary>
		/// Sets a field or property of obj.
		/// </summary>
		public static void SetValue(MemberInfo m, object obj, object value) {
			FieldInfo f = m as FieldInfo;
			if (f != null)
				f.SetValue(obj, value);
			else
				((PropertyInfo)m).SetValue(obj, value, null);
		}
	}
}

using System;
using System.Collections.Generic;
using System.Globalization;
using System.Text;

namespace Rapid.Xml {
	/// <summary>
	/// A named xml attribute holding one or more values, written as name="v1 v2". Values are
	/// kept as given (parsed text is kept as strings) and converted with the invariant culture.
	/// </summary>
	public class XmlAttribute {
		#region Variables
		public string Name;
		public List<object> Values = new List<object>();
		#endregion
		#region Constructors
		public XmlAttribute() { }
		public XmlAttribute(string name) { Name = name; }
		public XmlAttribute(string name, object value) {
			Name = name;
			Add(value);
		}
		#endregion
		#region Properties
		/// <summary>
		/// The first value as text, "" when there is none.
		/// </summary>
		public string Value {
			get { return (Values.Count > 0) ? ToText(Values[0]) : String.Empty; }
		}
		/// <summary>
		/// No values, or a single empty one.
		/// </summary>
		public bool IsEmpty {
			get { return Values.Count == 0 || (Values.Count == 1 && Value.Length == 0); }
		}
		public int ValueInt { get { return GetValue<int>(0); } }
		public float ValueFloat { get { return GetValue<float>(0); } }
		public bool ValueBool { get { return GetValue<bool>(0); } }
		public byte ValueByte { get { return GetValue<byte>(0); } }
		public Point2 ValuePoint2 { get { return new Point2(TryGetInt(0), TryGetInt(1)); } }
		public Point3 ValuePoint3 { get { return new Point3(TryGetInt(0), TryGetInt(1), TryGetInt(2)); } }
		public Point4 ValuePoint4 { get { return new Point4(TryGetInt(0), TryGetInt(1), TryGetInt(2), TryGetInt(3)); } }
		#endregion
		#region Methods
		/// <summary>
		/// Adds a value; an array adds each element, a point adds each coordinate.
		/// </summary>
		public void Add(object value) {
			Array arr = value as Array;
			if (arr != null) {
				foreach (object o in arr)
					Add(o);
			} else if (value is Point2) {
				Point2 p = (Point2)value;
				Values.Add(p.x);
				Values.Add(p.y);
			} else if (value is Point3) {
				Point3 p = (Point3)value;
				Values.Add(p.x);
				Values.Add(p.y);
				Values.Add(p.z);
			} else if (value is Point4) {
				Point4 p = (Point4)value;
				Values.Add(p.x);
				Values.Add(p.y);
				Values.Add(p.z);
				Values.Add(p.w);
			} else {
				Values.Add(value);
			}
		}
		public void Clear() {
			Values.Clear();
		}
		/// <summary>
		/// Takes the other attribute's values; the name stays.
		/// </summary>
		public void Overwrite(XmlAttribute other) {
			Values.Clear();
			Values.AddRange(other.Values);
		}
		/// <summary>
		/// All values as text, separated as they are written.
		/// </summary>
		public string CombinedValues() {
			StringBuilder b = new StringBuilder();
			AppendValues(b);
			return b.ToString();
		}
		public void ToString(ref StringBuilder builder) {
			builder.Append(Name);
			builder.Append(XmlCollection.AttributeAssignFlag);
			builder.Append(XmlCollection.AttributeContainFlag);
			AppendValues(builder);
			builder.Append(XmlCollection.AttributeContainFlag);
		}
		private void AppendValues(StringBuilder builder) {
			for (int i = 0; i < Values.Count; i++) {
				if (i > 0)
					builder.Append(XmlCollection.ValueSeparator);
				builder.Append(ToText(Values[i]));
			}
		}
		/// <summary>
		/// The value at index as T; throws when it is missing or does not parse.
		/// </summary>
		public T GetValue<T>(int index) {
			return (T)Convert(Values[index], typeof(T));
		}
		/// <summary>
		/// The whole attribute as T.
		/// </summary>
		public T GetValue<T>() {
			return (T)GetValue(typeof(T));
		}
		/// <summary>
		/// The whole attribute as type t: strings and enums take all values, other types the
		/// first one.
		/// </summary>
		public object GetValue(Type t) {
			if (t == typeof(string) || t.IsEnum)
				return Convert(CombinedValues(), t);
			return Convert(Values[0], t);
		}
		/// <summary>
		/// The value at index, null when there is none.
		/// </summary>
		public object TryGetValue(int index) {
			return (index >= 0 && index < Values.Count) ? Values[index] : null;
		}
		public float TryGetFloat(int index) { return TryGet<float>(index); }
		public byte TryGetByte(int index) { return TryGet<byte>(index); }
		public int TryGetInt(int index) { return TryGet<int>(index); }
		private T TryGet<T>(int index) {
			try {
				return GetValue<T>(index);
			} catch {
				return default(T);
			}
		}
		public bool IsInteger(out int value) {
			return int.TryParse(Value, NumberStyles.Integer, CultureInfo.InvariantCulture, out value);
		}
		/// <summary>
		/// Every value as an element of type elementType.
		/// </summary>
		public Array ToArray(Type elementType) {
			Array arr = Array.CreateInstance(elementType, Values.Count);
			for (int i = 0; i < Values.Count; i++)
				arr.SetValue(Convert(Values[i], elementType), i);
			return arr;
		}
		#endregion
		#region Conversion
		private static string ToText(object value) {
			return System.Convert.ToString(value, CultureInfo.InvariantCulture) ?? String.Empty;
		}
		private static object Convert(object value, Type t) {
			if (value != null && t.IsInstanceOfType(value))
				return value;
			if (t.IsEnum) {
				string s = value as string;
				return (s != null) ? Enum.Parse(t, s) : Enum.ToObject(t, value);
			}
			return System.Convert.ChangeType(value, t, CultureInfo.InvariantCulture);
		}
		#endregion
	}
}

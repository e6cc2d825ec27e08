using System;
using System.Reflection;
using Rapid.Reflection;
using Rapid.Xml;
using UnityEngine;

namespace Rapid.Unity
{
    /// <summary>
    /// XmlSerializer that also writes and reads the engine's value types (Vector2, Vector3,
    /// Vector4, Quaternion, Color, Color32, Rect) and Layer, each as one attribute in the form of
    /// UnityXml (a Quaternion as Euler angles, a Color as bytes). An array of them is one
    /// attribute holding the values of all elements in a row.
    /// </summary>
    public class XmlSerializerUnity : XmlSerializer
    {
        public XmlSerializerUnity() : base(SerializerOptions.DefaultOptions)
        {
        }

        public XmlSerializerUnity(SerializerOptions options) : base(options)
        {
        }

        /// <summary>
        /// The number of values one element of the type takes in an attribute, 0 for a type this
        /// serializer does not handle. A Layer is one name or index.
        /// </summary>
        private static int ValueCount(Type t)
        {
            if (t == typeof(Vector2)) return 2;
            if (t == typeof(Vector3)) return 3;
            if (t == typeof(Vector4)) return 4;
            if (t == typeof(Quaternion)) return 3;
            if (t == typeof(Color)) return 4;
            if (t == typeof(Color32)) return 4;
            if (t == typeof(Rect)) return 4;
            if (t == typeof(Layer)) return 1;
            return 0;
        }

        private static void SetValue(XmlAttribute a, Type t, object value)
        {
            if (t == typeof(Vector2)) a.SetVector2((Vector2)value);
            else if (t == typeof(Vector3)) a.SetVector3((Vector3)value);
            else if (t == typeof(Vector4)) a.SetVector4((Vector4)value);
            else if (t == typeof(Quaternion)) a.SetQuaternion((Quaternion)value);
            else if (t == typeof(Color)) a.SetColor((Color)value);
            else if (t == typeof(Color32)) a.SetColor32((Color32)value);
            else if (t == typeof(Rect)) a.SetRect((Rect)value);
            else if (t == typeof(Layer)) a.SetLayer((Layer)value);
        }

        private static object GetValue(XmlAttribute a, Type t)
        {
            if (t == typeof(Vector2)) return a.GetVector2();
            if (t == typeof(Vector3)) return a.GetVector3();
            if (t == typeof(Vector4)) return a.GetVector4();
            if (t == typeof(Quaternion)) return a.GetQuaternion();
            if (t == typeof(Color)) return a.GetColor();
            if (t == typeof(Color32)) return a.GetColor32();
            if (t == typeof(Rect)) return a.GetRect();
            if (t == typeof(Layer)) return a.GetLayer();
            return null;
        }

        protected override bool IsCustomType(Type t)
        {
            return ValueCount(t) > 0;
        }

        protected override bool IsCustomValueType(Type t)
        {
            return ValueCount(t) > 0;
        }

        /// <summary>
        /// A value serialized on its own (a list element) goes into the node's "Value" attribute,
        /// as basic values do.
        /// </summary>
        protected override void SerializeCustomType(Type t, object obj, XmlNode node)
        {
            SetValue(node.CreateAttribute("Value"), t, obj);
        }

        protected override object DeserializeCustomType(XmlNode node, Type t)
        {
            XmlAttribute a = TryGetAttribute(node, "Value", false);
            return (a == null || a.IsEmpty) ? null : GetValue(a, t);
        }

        protected override void SerializeFieldCustom<T>(T f, Type t, object obj, XmlNode node)
        {
            SetValue(node.CreateAttribute(SerializationTools.GetSerializedName(f)), t, obj);
        }

        /// <summary>
        /// A missing or empty attribute leaves the member as it is.
        /// </summary>
        protected override void DeserializeFieldCustom<T>(T f, Type t, object obj, XmlNode node, bool optional, string elementName)
        {
            XmlAttribute a = TryGetAttribute(node, elementName, optional);
            if (a == null || a.IsEmpty)
                return;
            ReflectionTools.SetValue(f, obj, GetValue(a, t));
        }

        protected override void SerializeCustomTypeArray<T>(XmlNode node, object obj, T f, Type elementType)
        {
            XmlAttribute a = node.CreateAttribute(SerializationTools.GetSerializedName((MemberInfo)(object)f));
            XmlAttribute element = new XmlAttribute();
            foreach (object e in (Array)obj)
            {
                SetValue(element, elementType, e);
                a.Values.AddRange(element.Values);
            }
        }

        protected override void DeserializeArrayCustom<T>(T f, object obj, XmlNode node, bool optional, string elementName, Type elemType)
        {
            XmlAttribute a = TryGetAttribute(node, elementName, optional);
            if (a == null || a.IsEmpty)
                return;

            int count = ValueCount(elemType);
            Array arr = Array.CreateInstance(elemType, a.Values.Count / count);
            XmlAttribute element = new XmlAttribute();
            for (int i = 0; i < arr.Length; i++)
            {
                element.Values.Clear();
                element.Values.AddRange(a.Values.GetRange(i * count, count));
                arr.SetValue(GetValue(element, elemType), i);
            }
            ReflectionTools.SetValue(f, obj, arr);
        }
    }
}

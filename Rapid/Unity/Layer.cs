/*
 * Wraps a Unity layer index and writes it to XML as both its name and its index, reading it back
 * by name first.
 */
using System;
using Rapid.Xml;
using UnityEngine;

namespace Rapid.Unity
{
    /// <summary>
    /// Layer struct. Holds an index to an unity layer.
    /// </summary>
    public struct Layer : IXmlSerializable
    {
        public int Index;

        public Layer(int index)
        {
            Index = index;
        }

        public Layer(string layerName)
        {
            Index = LayerMask.NameToLayer(layerName);
        }

        public string Name
        {
            get
            {
                return LayerMask.LayerToName(Index);
            }
        }

        public void Deserialized() {}

        public XmlNode ToXml()
        {
            return new XmlNode("Layer", 
                new XmlAttribute("Name", LayerMask.LayerToName(Index)),
                new XmlAttribute("Index", Index)
            );
        }

        /// <summary>
        /// A Name attribute wins over Index, so the layer is looked up by its name; an unknown name
        /// gives -1 from LayerMask.NameToLayer, and with neither attribute the index is 0.
        /// </summary>
        public void FromXml(XmlNode node)
        {
            var name = node.TryGetAttribute("Name");
            if(name != null)
                Index = LayerMask.NameToLayer(name.Value);
            else
                Index = node.TryGetAttributeValue<int>("Index", 0);
        }
    }
}

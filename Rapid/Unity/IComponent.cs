using UnityEngine;
using Rapid.Xml;

namespace Rapid.Unity
{
    /// <summary>
    /// A component of a game object that can load its settings from xml.
    /// </summary>
    public interface IComponent
    {
        GameObject gameObject { get; }

        void FromXml(XmlNode node);
    }
}

/*
 * Holds joint settings (axis, anchor, break force and torque) that can be read from an XML node,
 * where each attribute that is absent keeps its current value.
 */
using System;
using Rapid.Xml;
using UnityEngine;

namespace Rapid.Unity
{
    [Serializable]
    public class JointSetting
    {
        public Vector3 Axis = -Vector3.forward;
        public Vector3 Anchor = Vector3.zero;

        public float BreakForce = 0f;
        public float BreakTorque = 0f;

        public JointSetting()
        {
        }

        /// <summary>
        /// Reads the node through FromXml, so missing attributes leave the field defaults, such as
        /// the axis of (0, 0, -1).
        /// </summary>
        public JointSetting(XmlNode node)
        {
            FromXml(node);
        }

        public virtual void FromXml(XmlNode node)
        {
            if(node.HasAttribute("Axis"))
                Axis = UnityXml.GetVector3(node.GetAttribute("Axis"));

            if(node.HasAttribute("Anchor"))
                Anchor = UnityXml.GetVector3(node.GetAttribute("Anchor"));

            if(node.HasAttribute("BreakForce"))
                BreakForce = node.GetAttribute("BreakForce").ValueFloat;

            if(node.HasAttribute("BreakTorque"))
                BreakTorque = node.GetAttribute("BreakTorque").ValueFloat;
        }
    }
}

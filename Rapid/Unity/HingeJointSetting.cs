/*
 * Holds the motor, limits, spring and flags for a hinge joint on top of the base joint settings,
 * and can fill them from an XML node. FromXml reads the base values first, then the Flags
 * attribute, then the child elements matched by name.
 */
using System;
using Rapid.Xml;
using UnityEngine;

namespace Rapid.Unity
{
    [Serializable]
    public class HingeJointSetting : JointSetting
    {
        public JointMotor Motor;
        public JointLimits Limits;
        public JointSpring Spring;
        public HingeJointFlags Flags = HingeJointFlags.Default;

        public HingeJointSetting()
        {
        }

        public HingeJointSetting(XmlNode node) : base(node)
        {
            
        }

        public override void FromXml(XmlNode node)
        {
            base.FromXml(node);

            // A missing Flags attribute falls back to the default flags.
            Flags = node.TryGetAttributeValue("Flags", HingeJointFlags.Default);

            // Node with the chain according to the serializer...
            foreach (XmlNode child in node)
            {
                // Children with other names are ignored. A repeated element overwrites the earlier
                // value, and a missing one leaves its field unchanged.
                if (child.Name == "Motor")
                    Motor = UnityXml.LoadJointMotor(child);

                if (child.Name == "Limits")
                    Limits = UnityXml.LoadJointLimit(child);

                if (child.Name == "Spring")
                    Spring = UnityXml.LoadJointSpring(child);
            }
        }
    }
}

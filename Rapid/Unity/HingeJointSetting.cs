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
            foreach (XmlNode n in node)
            {
                if (n.Name == "Motor")
                    Motor = UnityXml.LoadJointMotor(n);

                if (n.Name == "Limits")
                    Limits = UnityXml.LoadJointLimit(n);

                if (n.Name == "Spring")
                    Spring = UnityXml.LoadJointSpring(n);
            }
        }
    }
}

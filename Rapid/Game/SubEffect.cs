using System;
using Rapid.Collections;
using Rapid.Input;
using UE = UnityEngine;
using Rapid.Xml;
using Rapid.Unity;

namespace Rapid.Game
{
    /// <summary>
    /// An effect that's part of a multi effect.
    /// </summary>
    [Serializable]
    public class SubEffect : IXmlSerializable, IObjectReference
    {
        /// <summary>
        /// The sub effect's id name.
        /// </summary>
        [Serialize]
        public string Id;
        /// <summary>
        /// The offset of the sub effect.
        /// </summary>
        [Serialize(SerializeFlags.NotSlated)]
        public UE.Vector3 Offset = UE.Vector3.zero;
        /// <summary>
        /// The rotation offset of the sub effect.
        /// </summary>
        [Serialize(SerializeFlags.NotSlated)]
        public UE.Quaternion RotationOffset = UE.Quaternion.identity;
        /// <summary>
        /// The reference to the sub effect.
        /// </summary>
        private IEffectSpawner _handle;

        /// <summary>
        /// The reference to the sub effect.
        /// </summary>
        public IEffectSpawner Effect
        {
            // Setting Effect also overwrites Id with the assigned spawner's id, keeping the two
            // consistent; null leaves Id unchanged.
            get { return _handle; }
            set 
            {
                _handle = value;
                if (_handle != null)
                {
                    Id = _handle.Id;
                }
            }
        }

        /// <summary>
        /// Is this sub effect ready to use?
        /// </summary>
        public bool IsInitialized { get { return (Effect != null); } }

        #region IEffect members
        /// <summary>
        /// Spawn an effect at a position.
        /// </summary>
        /// <param name="position">The position where the effect spawns.</param>
        public void Spawn(UE.Vector3 position)
        {
            // With no resolved handle every spawn call is silently dropped.
            if (_handle != null)
            {
                // Offset is added in world space; it is not rotated by any rotation.
                _handle.Spawn(position + Offset);
            }
        }

        /// <summary>
        /// Spawn an effect at a position.
        /// </summary>
        /// <param name="position">The position where the effect spawns.</param>
        /// <param name="rotation">The effect rotation.</param>
        public void Spawn(UE.Vector3 position, UE.Quaternion rotation)
        {
            if (_handle != null)
            {
                // RotationOffset is applied after the given rotation, so it acts in the effect's
                // local frame.
                _handle.Spawn(position + Offset, rotation * RotationOffset);
            }
        }

        /// <summary>
        /// Spawn an effect at a position with a specific intensity.
        /// </summary>
        /// <param name="position">The position where the effect spawns.</param>
        /// <param name="intensity">The spawned intensity.</param>
        public void SpawnIntensity(UE.Vector3 position, float intensity)
        {
            if (_handle != null)
            {
                _handle.SpawnIntensity(position + Offset, intensity);
            }
        }

        /// <summary>
        /// Spawn an effect at a position with a specific intensity.
        /// </summary>
        /// <param name="position">The position where the effect spawns.</param>
        /// <param name="rotation">The effect rotation.</param>
        /// <param name="intensity">The spawned intensity.</param>
        public void SpawnIntensity(UE.Vector3 position, UE.Quaternion rotation, float intensity)
        {
            if (_handle != null)
            {
                _handle.SpawnIntensity(position + Offset, rotation * RotationOffset, intensity);
            }
        }

        /// <summary>
        /// Spawn after a delay.
        /// </summary>
        /// <param name="position">The position where the effect spawns.</param>
        /// <param name="rotation">The rotation the effect will be spawned with.</param>
        /// <param name="delay">The number of seconds to delay.</param>
        public void SpawnDelayed(UE.Vector3 position, UE.Quaternion rotation, float delay)
        {
            if (_handle != null)
            {
                _handle.SpawnDelayed(position + Offset, rotation * RotationOffset, delay);
            }
        }

        /// <summary>
        /// Spawn after a delay.
        /// </summary>
        /// <param name="position">The position where the effect spawns.</param>
        /// <param name="rotation">The rotation the effect will be spawned with.</param>
        /// <param name="delay">The number of seconds to delay.</param>
        /// <param name="intensity">The intensity at which to start the effect.</param>
        public void SpawnDelayed(UE.Vector3 position, UE.Quaternion rotation, float delay, float intensity)
        {
            if (_handle != null)
            {
                _handle.SpawnDelayed(position + Offset, rotation * RotationOffset, delay, intensity);
            }
        }

        /// <summary>
        /// Spawn for a number of seconds.
        /// </summary>
        /// <param name="position">The position where the effect spawns.</param>
        /// <param name="duration">The duration time.</param>
        public void SpawnDuration(UE.Vector3 position, float duration)
        {
            if (_handle != null)
            {
                _handle.SpawnDuration(position + Offset, duration);
            }
        }
        #endregion

        #region IObjectReference members
        /// <summary>
        /// Initialize the sub effect.
        /// </summary>
        /// <returns>True on success.</returns>
        public bool Initialize(object sender)
        {
            // An empty Id is treated as "nothing to resolve" and returns false without throwing.
            if (string.IsNullOrEmpty(Id))
            {
                return false;
            }

            // Assigns through the Effect setter, which also copies the found spawner's Id back
            // into Id.
            Effect = ResourceCollector.Current.ResourceDatabase.IEffects.TryFind(Id);
            if (Effect == null)
            {
                // A non-empty but unknown Id is fatal here; TryInitialize only logs a warning for
                // the same case.
                throw new Exception("Couldn't find sub effect \"" + Id + "\"!");
            }

            return true;
        }

        /// <summary>
        /// Try to initialize the sub effect.
        /// </summary>
        /// <returns>True on success.</returns>
        public bool TryInitialize()
        {
            if (string.IsNullOrEmpty(Id))
            {
                return false;
            }

            // Assigns the field directly, so unlike Initialize the Id is not rewritten from the
            // found spawner.
            _handle = ResourceCollector.Current.ResourceDatabase.IEffects.TryFind(Id);
            if (_handle == null)
            {
                UE.Debug.LogWarning("Couldn't find sub effect \"" + Id + "\"!");
            }
            return (Effect != null);
        }
        #endregion

        #region IXmlSerializable members
        /// <summary>
        /// Serialize to xml.
        /// </summary>
        /// <returns>An xml node.</returns>
        public XmlNode ToXml()
        {
            XmlNode node = new XmlNode("Effect");
            node.CreateAttribute("Id", Id);
            // Written as the numbers FromXml reads, one value a component.
            node.CreateAttribute("Offset").SetVector3(Offset);
            node.CreateAttribute("RotationOffset").SetQuaternion(RotationOffset);
            return node;
        }

        /// <summary>
        /// Loads from xml.
        /// </summary>
        /// <param name="node">The xml node to load from.</param>
        public void FromXml(XmlNode node)
        {
            // Id is required: GetAttribute is used here while both offsets are optional and fall
            // back to zero and identity.
            Id = node.GetAttribute("Id").Value;
            XmlAttribute offset = node.TryGetAttribute("Offset");
            Offset = (offset == null) ? UE.Vector3.zero : UnityXml.GetVector3(offset);

            XmlAttribute rotation = node.TryGetAttribute("RotationOffset");
            RotationOffset = (rotation == null) ? UE.Quaternion.identity : UnityXml.GetQuaternion(rotation);
            // Resolves immediately, so a sub effect whose Id is not yet in the resource database
            // throws during load.
            Initialize(this);
        }

        /// <summary>
        /// Callback after deserialization.
        /// </summary>
        public void Deserialized()
        {
            // Same lookup as after XML load; throws if the id cannot be found.
            Initialize(this);
        }
        #endregion
    }
}

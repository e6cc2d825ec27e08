using System;
using System.Text;
using Rapid.Collections;
using Rapid.Input;
using System.Collections.Generic;
using UE = UnityEngine;
using Rapid.Xml;
using Rapid.Unity;

namespace Rapid.Game
{
    /// <summary>
    /// An effect consisting of several effects.
    /// </summary>
    [Serializable]
    public class MultiEffect : IResource, IXmlSerializable, IEffectSpawner, IObjectReference, ISpawner
    {
        /// <summary>
        /// The effect's id name.
        /// </summary>
        [Serialize(SerializeFlags.NotSlated)]
        public string Id;
        /// <summary>
        /// The sub effects of this effect.
        /// </summary>
        [Serialize(SerializeFlags.NotSlated)]
        public List<SubEffect> SubEffects;
        /// <summary>
        /// How to spawn the sub effects.
        /// </summary>
        [Serialize(SerializeFlags.NotSlated, MultiEffectSpawnMode.All)]
        public MultiEffectSpawnMode SpawnMode = MultiEffectSpawnMode.All;
        /// <summary>
        /// Last cached index, used for picking sub effects
        /// for spawning cyclically.
        /// </summary>
        private int _lastIndex = 0;

        /// <summary>
        /// The full name of the resource.
        /// </summary>
        string IResource.Id { get { return Id; } }
        /// <summary>
        /// Is this effect instance ready to use?
        /// </summary>
        public bool IsInitialized { get { return (SubEffects != null && SubEffects.Count > 0); } }
        /// <summary>
        /// The lifetime of this effect refers to the first
        /// sub effect's lifetime.
        /// </summary>
        public float LifeTime { get { return SubEffects[0].Effect.LifeTime; } }
        /// <summary>
        /// A multi effect is always one shot only.
        /// </summary>
        public bool OneShot { get { return true; } }
        /// <summary>
        /// Returns null.
        /// </summary>
        public UE.GameObject Prefab { get { return null; } }
        /// <summary>
        /// Returns -1.
        /// </summary>
        public int Instances { get { return -1; } }

        /// <summary>
        /// Returns null.
        /// </summary>
        public UE.GameObject GetInstance(int index)
        {
            return null;
        }

        /// <summary>
        /// Create a string representation of the effect's state.
        /// </summary>
        /// <returns>The resource string.</returns>
        public override string ToString()
        {
            // Sub effect ids are appended with no separator, so ids "a" and "b" print as "Id { ab
            // } ".
            StringBuilder buffer = new StringBuilder(Id);
            buffer.Append(" { ");
            foreach (var subEffect in SubEffects)
            {
                buffer.Append(subEffect.Id);
            }
            buffer.Append(" } ");
            return buffer.ToString();
        }

        /// <summary>
        /// Initialize the effect.
        /// </summary>
        /// <returns>True on success.</returns>
        public bool Initialize(object sender)
        {
            // Unlike TryInitialize, an empty list is an error here, which keeps IsInitialized and
            // the spawn methods from meeting an empty list after a successful call.
            if (SubEffects == null || SubEffects.Count == 0)
            {
                throw new Exception("Couldn't initialize MultiEffect \"" + Id + "\", no sub effects assigned.");
            }

            int count = SubEffects.Count;
            for (int i = 0; i < count; i++)
            {
                // Each sub effect resolves its own Id, and throws if the id is set but not found.
                SubEffects[i].Initialize(this);
            }
            return true;
        }

        /// <summary>
        /// Try to initialize the effect.
        /// </summary>
        /// <returns>True on success.</returns>
        public bool TryInitialize(object sender)
        {
            // An empty list still returns true, so a true result here does not mean IsInitialized.
            if (SubEffects == null)
            {
                return false;
            }

            int count = SubEffects.Count;
            for (int i = 0; i < count; i++)
            {
                // Failures are only logged by the sub effect; the result is ignored and this still
                // returns true.
                SubEffects[i].TryInitialize();
            }
            return true;
        }

#region IEffectSpawner members

        /// <summary>
        /// Get a sub effect.
        /// </summary>
        /// <returns>An effect.</returns>
        public IEffect IGetEffect()
        {
            // Always delegates to the first sub effect, whatever SpawnMode is; throws on an empty
            // list.
            return SubEffects[0].Effect.IGetEffect();
        }

        /// <summary>
        /// Spawn an effect at a position.
        /// </summary>
        /// <param name="position">The position where the effect spawns.</param>
        public void Spawn(UE.Vector3 position)
        {
            // Every spawn method follows this same switch: All spawns each sub effect, OneRandom
            // picks one, One steps through them in turn. Keep the overloads in step when changing
            // one.
            switch (SpawnMode)
            {
                case MultiEffectSpawnMode.All:
                    for (int i = 0; i < SubEffects.Count; i++)
                    {
                        SubEffects[i].Spawn(position);
                    }
                    break;

                case MultiEffectSpawnMode.OneRandom:
                    // The int overload of UnityEngine.Random.Range excludes the upper bound, so
                    // Count is passed directly to get a valid index. An empty list yields index 0
                    // and throws.
                    SubEffects[UE.Random.Range(0, SubEffects.Count)].Spawn(position);
                    break;
 
                case MultiEffectSpawnMode.One:
                    // The index is advanced before use, so starting from 0 the first spawn uses
                    // index 1 and index 0 comes last; with 3 sub effects the order is 1, 2, 0, 1,
                    // ... The wrap check also covers a list that shrank since the last call.
                    if (++_lastIndex >= SubEffects.Count)
                        _lastIndex = 0;
                    SubEffects[_lastIndex].Spawn(position);
                    break;
            }
        }

        /// <summary>
        /// Spawn an effect at a position.
        /// </summary>
        /// <param name="position">The position where the effect spawns.</param>
        /// <param name="rotation">The effect rotation.</param>
        public void Spawn(UE.Vector3 position, UE.Quaternion rotation)
        {
            switch (SpawnMode)
            {
                case MultiEffectSpawnMode.All:
                    for (int i = 0; i < SubEffects.Count; i++)
                    {
                        SubEffects[i].Spawn(position, rotation);
                    }
                    break;

                case MultiEffectSpawnMode.OneRandom:
                    SubEffects[UE.Random.Range(0, SubEffects.Count)].Spawn(position, rotation);
                    break;

                case MultiEffectSpawnMode.One:
                    if (++_lastIndex >= SubEffects.Count)
                        _lastIndex = 0;
                    SubEffects[_lastIndex].Spawn(position, rotation);
                    break;
            }
        }

        /// <summary>
        /// Spawn an effect at a position with a specific intensity.
        /// </summary>
        /// <param name="position">The position where the effect spawns.</param>
        /// <param name="intensity">The spawned intensity.</param>
        public void SpawnIntensity(UE.Vector3 position, float intensity)
        {
            switch (SpawnMode)
            {
                case MultiEffectSpawnMode.All:
                    for (int i = 0; i < SubEffects.Count; i++)
                    {
                        SubEffects[i].SpawnIntensity(position, intensity);
                    }
                    break;

                case MultiEffectSpawnMode.OneRandom:
                    SubEffects[UE.Random.Range(0, SubEffects.Count)].SpawnIntensity(position, intensity);
                    break;

                case MultiEffectSpawnMode.One:
                    if (++_lastIndex >= SubEffects.Count)
                        _lastIndex = 0;
                    SubEffects[_lastIndex].SpawnIntensity(position, intensity);
                    break;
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
            switch (SpawnMode)
            {
                case MultiEffectSpawnMode.All:
                    for (int i = 0; i < SubEffects.Count; i++)
                    {
                        SubEffects[i].SpawnIntensity(position, rotation, intensity);
                    }
                    break;

                case MultiEffectSpawnMode.OneRandom:
                    SubEffects[UE.Random.Range(0, SubEffects.Count)].SpawnIntensity(position, rotation, intensity);
                    break;

                case MultiEffectSpawnMode.One:
                    if (++_lastIndex >= SubEffects.Count)
                        _lastIndex = 0;
                    SubEffects[_lastIndex].SpawnIntensity(position, rotation, intensity);
                    break;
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
            switch (SpawnMode)
            {
                case MultiEffectSpawnMode.All:
                    for (int i = 0; i < SubEffects.Count; i++)
                    {
                        SubEffects[i].SpawnDelayed(position, rotation, delay);
                    }
                    break;

                case MultiEffectSpawnMode.OneRandom:
                    SubEffects[UE.Random.Range(0, SubEffects.Count)].SpawnDelayed(position, rotation, delay);
                    break;

                case MultiEffectSpawnMode.One:
                    if (++_lastIndex >= SubEffects.Count)
                        _lastIndex = 0;
                    SubEffects[_lastIndex].SpawnDelayed(position, rotation, delay);
                    break;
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
            switch (SpawnMode)
            {
                case MultiEffectSpawnMode.All:
                    for (int i = 0; i < SubEffects.Count; i++)
                    {
                        SubEffects[i].SpawnDelayed(position, rotation, delay, intensity);
                    }
                    break;

                case MultiEffectSpawnMode.OneRandom:
                    SubEffects[UE.Random.Range(0, SubEffects.Count)].SpawnDelayed(position, rotation, delay, intensity);
                    break;

                case MultiEffectSpawnMode.One:
                    if (++_lastIndex >= SubEffects.Count)
                        _lastIndex = 0;
                    SubEffects[_lastIndex].SpawnDelayed(position, rotation, delay, intensity);
                    break;
            }
        }

        /// <summary>
        /// Spawn for a number of seconds.
        /// </summary>
        /// <param name="position">The position where the effect spawns.</param>
        /// <param name="duration">The duration time.</param>
        public void SpawnDuration(UE.Vector3 position, float duration)
        {
            switch (SpawnMode)
            {
                case MultiEffectSpawnMode.All:
                    for (int i = 0; i < SubEffects.Count; i++)
                    {
                        SubEffects[i].SpawnDuration(position, duration);
                    }
                    break;

                case MultiEffectSpawnMode.OneRandom:
                    SubEffects[UE.Random.Range(0, SubEffects.Count)].SpawnDuration(position, duration);
                    break;

                case MultiEffectSpawnMode.One:
                    if (++_lastIndex >= SubEffects.Count)
                        _lastIndex = 0;
                    SubEffects[_lastIndex].SpawnDuration(position, duration);
                    break;
            }
        }

        #endregion

        #region IXmlSerializable members
        /// <summary>
        /// Serialize to xml.
        /// </summary>
        /// <returns>An xml node.</returns>
        public XmlNode ToXml()
        {
            // Sub effect nodes go under a "SubEffects" child, where FromXml reads them. Id and
            // SpawnMode are not written.
            XmlNode node = new XmlNode("MultiEffect");
            XmlNode subEffects = new XmlNode("SubEffects");
            node.Add(subEffects);
            foreach (var subEffect in SubEffects)
            {
                subEffects.Add(subEffect.ToXml());
            }
            return node;
        }

        /// <summary>
        /// Loads from xml.
        /// </summary>
        /// <param name="node">The xml node to load from.</param>
        public void FromXml(XmlNode node)
        {
            // Loaded sub effects are appended to any existing ones, so loading twice into the same
            // instance duplicates them.
            SubEffects = SubEffects ?? new List<SubEffect>();

            // FindChild throws for a missing "SubEffects" child.
            XmlNode subEffectsNode = node.FindChild("SubEffects");
            foreach (XmlNode effNode in subEffectsNode)
            {
                var subEffect = new SubEffect();
                subEffect.FromXml(effNode);
                SubEffects.Add(subEffect);
            }

            // Resolves every sub effect right after loading, so an empty list or an unknown id
            // throws from here.
            Initialize(null);
        }

        /// <summary>
        /// Callback after deserialization.
        /// </summary>
        public void Deserialized()
        {
        }
        #endregion
    }
}

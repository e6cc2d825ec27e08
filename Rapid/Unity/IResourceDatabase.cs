/*
 * Declares what a resource database exposes: one id-keyed collection per asset kind, and a generic
 * lookup by type and id.
 */
using UnityEngine;
using Rapid.Collections;

namespace Rapid.Unity
{
    /// <summary>
    /// Typed resource collections looked up by id.
    /// </summary>
    public interface IResourceDatabase
    {
        IResourceCollection<Material> IMaterials { get; }
        IResourceCollection<AnimationClip> IAnimationClips { get; }
        IResourceCollection<AudioClip> IAudioClips { get; }
        IResourceCollection<PhysicMaterialExtended> IPhysicMaterialsExtended { get; set; }
        /// <summary>
        /// One of only two settable collections here; typed by the spawner interface, so an
        /// AudioCollection can sit among the other effect spawners.
        /// </summary>
        IResourceCollection<IEffectSpawner> IEffects { get; set; }
        IResourceCollection<Pool> IPools { get; }

        T TryFindResource<T>(string id) where T : class;
    }
}

/*
 * Holds one typed resource collection per kind of Unity asset, plus effects and extended physic
 * materials, and resolves a string id to an object by choosing the collection from the requested
 * type. InitializeDeadCollections fills each collection that is still null with a named, sized
 * collection. It must run before TryFindResource, which dereferences the matching collection
 * without a null check. Pools and sprite data are not held here; they are read from
 * PoolCollector.Current and SpriteDatabase.Current at lookup time.
 */
using Rapid.Collections;
using Rapid.Reflection;
using Rapid.Unity;
using UnityEngine;
using System.Collections.Generic;

namespace Rapid.Unity
{
    public class ResourceDatabase : IResourceDatabase
    {
        /// <summary>
        /// Cached Type objects that TryFindResource compares with the requested type.
        /// </summary>
        public static System.Type Texture2DType = typeof(Texture2D);
        public static System.Type Texture3DType = typeof(Texture3D);
        public static System.Type CubemapType = typeof(Cubemap);
        public static System.Type LensFlareType = typeof(LensFlare);
        public static System.Type MaterialType = typeof(Material);
        public static System.Type ShaderType = typeof(Shader);
        public static System.Type MeshType = typeof(Mesh);
        public static System.Type AnimationClipType = typeof(AnimationClip);
        public static System.Type AudioClipType = typeof(AudioClip);
        public static System.Type FontType = typeof(Font);
        public static System.Type TextAssetType = typeof(TextAsset);
        public static System.Type PhysicMaterialType = typeof(PhysicMaterial);
        public static System.Type PhysicMaterialExtendedType = typeof(PhysicMaterialExtended);
        public static System.Type EffectType = typeof(IEffectSpawner);
        public static System.Type PoolType = typeof(Pool);
        public static System.Type SpriteDataType = typeof(Rapid.Sprites.SpriteType);

        public List<IResourceCollection> CustomCollections;
        private static Dictionary<string, int> _customCollectionsLookup;

        public IResourceCollection<Material> IMaterials { get { return Materials; } }
        public IResourceCollection<AnimationClip> IAnimationClips { get { return AnimationClips; } }
        public IResourceCollection<AudioClip> IAudioClips { get { return AudioClips; } }

        public ResourceCollection<Texture2D> Textures2D { get; set; }
        public ResourceCollection<Texture3D> Textures3D { get; set; }
        public ResourceCollection<Cubemap> Cubemaps { get; set; }
        public ResourceCollection<LensFlare> LensFlares { get; set; }
        public ResourceCollection<Material> Materials { get; set; }
        public ResourceCollection<Mesh> Meshes { get; set; }
        public ResourceCollection<AnimationClip> AnimationClips { get; set; }
        public ResourceCollection<AudioClip> AudioClips { get; set; }
        public ResourceCollection<Font> Fonts { get; set; }
        public ResourceCollection<TextAsset> TextAssets { get; set; }
        /// <summary>
        /// The setter casts, so assigning any other IResourceCollection implementation throws
        /// InvalidCastException.
        /// </summary>
        public IResourceCollection<PhysicMaterialExtended> IPhysicMaterialsExtended { get { return PhysicMaterialsExtended; } set { PhysicMaterialsExtended = (ResourceCollection<PhysicMaterialExtended>)value; } }
        public ResourceCollection<PhysicMaterialExtended> PhysicMaterialsExtended { get; set; }
        public IResourceCollection<IEffectSpawner> IEffects { get { return Effects; } set { Effects = (ResourceCollection<IEffectSpawner>)value; } }
        public ResourceCollection<IEffectSpawner> Effects { get; set; }

        /// <summary>
        /// Reads PoolCollector.Current on each access rather than storing a collection.
        /// </summary>
        public IResourceCollection<Pool> IPools { get { return PoolCollector.Current; } }

        /// <summary>
        /// A collection is created only when it is still null and its count is above zero, so
        /// repeated calls keep existing collections and a count of 0 leaves that property null.
        /// Unity asset kinds get a UnityResourceIdLookup, while effects and extended physic
        /// materials get a RapidResourceIdLookup. Each count goes to the ResourceCollection
        /// constructor along with a display name.
        /// </summary>
        public void InitializeDeadCollections(int materials = 32,
                                                int meshes = 32,
                                                int animationClips = 32,
                                                int audioClips = 8,
                                                int effects = 64,
                                                int physicssMaterials = 16,
                                                int fonts = 4,
                                                int textAssets = 8,
                                                int textures2d = 64,
                                                int textures3d = 4,
                                                int cubemaps = 4,
                                                int lensflares = 4)
        {
            if (Textures2D == null)
            {
                if (textures2d > 0)
                    Textures2D = new ResourceCollection<Texture2D>("Textures", textures2d, new UnityResourceIdLookup<Texture2D>());
            }
            if (Textures3D == null)
            {
                if (textures3d > 0)
                    Textures3D = new ResourceCollection<Texture3D>("3D Textures", textures3d, new UnityResourceIdLookup<Texture3D>());
            }
            if (Cubemaps == null)
            {
                if (cubemaps > 0)
                    Cubemaps = new ResourceCollection<Cubemap>("Cubemaps", cubemaps, new UnityResourceIdLookup<Cubemap>());
            }
            if (LensFlares == null)
            {
                if (lensflares > 0)
                    LensFlares = new ResourceCollection<LensFlare>("Lens flares", lensflares, new UnityResourceIdLookup<LensFlare>());
            }
            if (Materials == null)
            {
                if (materials > 0)
                    Materials = new ResourceCollection<Material>("Materials", materials, new UnityResourceIdLookup<Material>());
            }
            if (Meshes == null)
            {
                if (meshes > 0)
                    Meshes = new ResourceCollection<Mesh>("Meshes", meshes, new UnityResourceIdLookup<Mesh>());
            }
            if (AnimationClips == null)
            {
                if (animationClips > 0)
                    AnimationClips = new ResourceCollection<AnimationClip>("Animation clips", animationClips, new UnityResourceIdLookup<AnimationClip>());
            }
            if (AudioClips == null)
            {
                if (audioClips > 0)
                    AudioClips = new ResourceCollection<AudioClip>("Audio clips", audioClips, new UnityResourceIdLookup<AudioClip>());
            }
            if (Fonts == null)
            {
                if (fonts > 0)
                    Fonts = new ResourceCollection<Font>("Fonts", fonts, new UnityResourceIdLookup<Font>());
            }
            if (TextAssets == null)
            {
                if (textAssets > 0)
                    TextAssets = new ResourceCollection<TextAsset>("Text assets", textAssets, new UnityResourceIdLookup<TextAsset>());
            }
            if (Effects == null)
            {
                if (effects > 0)
                    Effects = new ResourceCollection<IEffectSpawner>("Effects", effects, new RapidResourceIdLookup<IEffectSpawner>());
            }
            if (PhysicMaterialsExtended == null)
            {
                if (physicssMaterials > 0)
                    PhysicMaterialsExtended = new ResourceCollection<PhysicMaterialExtended>("Physic materials", physicssMaterials, new RapidResourceIdLookup<PhysicMaterialExtended>());
            }
        }
        /// <summary>
        /// Uses T itself as the lookup type; the second overload lets the lookup type differ from
        /// T, e.g. T as UnityEngine.Object with type Material.
        /// </summary>
        public T TryFindResource<T>(string id) where T : class
        {
            return TryFindResource<T>(id, typeof(T));
        }
        public T TryFindResource<T>(string id, System.Type type) where T : class
        {
            // Checks run in order and the first match returns; a found object that is not a T
            // comes back as null from the as cast.
            if (type == MaterialType) return Materials.TryFind(id) as T;
            // A PhysicMaterial request goes through the extended collection and returns the
            // wrapped Material; the wrapper is tested as a bool first, so a missing one gives
            // null.
            if (type == PhysicMaterialType) { PhysicMaterialExtended material = PhysicMaterialsExtended.TryFind(id); return material ? material.Material as T : null; }
            if (type == PhysicMaterialExtendedType) return PhysicMaterialsExtended.TryFind(id) as T;
            // Effects use IsRelated instead of ==, so requested types other than IEffectSpawner
            // itself can reach the Effects collection.
            if (type.IsRelated(EffectType)) return Effects.TryFind(id) as T;
            // Pools and sprites are looked up in the current PoolCollector and SpriteDatabase,
            // which must be set by this point.
            if (type == PoolType) return PoolCollector.Current.TryFindPool(id) as T;
            if (type == SpriteDataType) return Rapid.Sprites.SpriteDatabase.Current.FindSprite(id) as T;
            if (type == MeshType) return Meshes.TryFind(id) as T;
            else if (type == AudioClipType) return AudioClips.TryFind(id) as T;
            else if (type == AnimationClipType) return AnimationClips.TryFind(id) as T;
            else if (type == Texture2DType) return Textures2D.TryFind(id) as T;
            else if (type == Texture3DType) return Textures3D.TryFind(id) as T;
            else if (type == TextAssetType) return TextAssets.TryFind(id) as T;
            else if (type == FontType) return Fonts.TryFind(id) as T;
            else if (type == CubemapType) return Cubemaps.TryFind(id) as T;
            else if (type == LensFlareType) return LensFlares.TryFind(id) as T;
            // Any type not listed above, including Shader, has no collection here and yields null.
            return null;
        }
    }
}

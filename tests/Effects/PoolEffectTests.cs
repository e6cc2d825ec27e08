using System;
using System.Collections.Generic;
using Rapid;
using Rapid.Game;
using Rapid.Unity;
using Rapid.Unity.Behaviours;
using Rapid.Xml;
using UnityEngine;
using Example;
using Xunit;
using ZalteVio;

namespace Game.Tests
{
    /// <summary>
    /// Pools, resources, effects, tweens, ease animations and audio, run through the stand-in
    /// engine's frames. Prefabs are Host.CreatePrefab objects; the ResourceCollector and the
    /// AudioEffectCollector are scene objects whose serialized lists are filled as a scene holds them.
    /// RTime has no clock here: each frame's smoothed delta is a fixed 0.25 s.
    /// </summary>
    public class PoolEffectTests : IDisposable
    {
        public PoolEffectTests()
        {
            Host.Echo = false;
            Host.Reset();
            // With RTime.Clock cleared, the fixed 0.25 s deltas set below are the frame time, so
            // four frames make one second; the fade, emitter and tween tests count frames on that
            // basis.
            Application.isEditor = false;
            ResourceCollector.Dispose();
            RTime.Clock = null;
            RTime.SmoothDelta = 0.25f;
            RTime.Delta = 0.25f;
        }

        public void Dispose()
        {
            // Clears the static registry and zeroes the deltas so no pools, collectors or frame
            // time are left for the next test.
            Host.Reset();
            ResourceCollector.Dispose();
            RTime.Clock = null;
            RTime.SmoothDelta = 0f;
            RTime.Delta = 0f;
        }

        // ---------------- helpers: a scene's serialized values ----------------

        static Pool MakePool(GameObject prefab, int allocate, int max = 0)
        {
            var pool = new Pool();
            // The default max of 0 lets the pool grow past its allocation: the bullet test below
            // reaches 3 instances with an allocation of 2.
            Kit.Set(pool, "_prefab", prefab);
            Kit.Set(pool, "_allocateNum", allocate);
            Kit.Set(pool, "_maxNum", max);
            return pool;
        }

        static GameObject PooledPrefab(string name)
        {
            var prefab = Host.CreatePrefab(name);
            prefab.AddComponent<PooledObject>();
            return prefab;
        }

        /// <summary>A one-shot Shuriken effect prefab (3 particles per emit).</summary>
        static GameObject SparkPrefab(string name)
        {
            var prefab = Host.CreatePrefab(name);
            prefab.AddComponent<ParticleSystem>();
            // Each spawn emits 3 particles, so the Emitted counts in the tests below rise in steps
            // of 3.
            Kit.Set(prefab.AddComponent<ShurikenExtended>(), "_defaultEmit", 3);
            return prefab;
        }

        /// <summary>A pooled fade effect on a coloured text mesh: white to clear in 1 s.</summary>
        static GameObject FadePrefab(string name)
        {
            var prefab = Host.CreatePrefab(name);
            // The text colour component needs a renderer with a material to tint.
            prefab.AddComponent<MeshRenderer>().sharedMaterial = new Material((Shader)null);
            prefab.AddComponent<TextMeshColor>();
            var fade = prefab.AddComponent<FadeOutRemove>();
            // Alpha goes from 255 to 0 over one second, so each 0.25 s frame removes a quarter of
            // it.
            fade.StartColor = new Color32(255, 255, 255, 255);
            fade.EndColor = new Color32(255, 255, 255, 0);
            fade.Duration = 1f;
            return prefab;
        }

        static AudioCollection Sound(string id, float seconds, Action<AudioVariation> setup = null)
        {
            var v = new AudioVariation();
            // 44100 samples per second of mono audio at 44.1 kHz makes the clip exactly `seconds`
            // long.
            Kit.Set(v, "_clip", AudioClip.Create(id, (int)(44100 * seconds), 1, 44100, false, false));
            if (setup != null)
                setup(v);
            return new AudioCollection { Id = id, Variations = new List<AudioVariation> { v } };
        }

        static MultiEffect Multi(string id, params string[] subIds)
        {
            // Only the ids are set here. They are resolved against the resource database on
            // Initialize, and an id that is not registered throws, as the "Bad" case shows.
            var m = new MultiEffect { Id = id, SubEffects = new List<SubEffect>() };
            foreach (string s in subIds)
                m.SubEffects.Add(new SubEffect { Id = s });
            return m;
        }

        /// <summary>The scene's resource collector (and audio collector, when sounds are given).</summary>
        static ResourceCollector Scene(Action<ResourceCollector> fill, params AudioCollection[] sounds)
        {
            ResourceCollector rc = null;
            Host.BuildScene(() =>
            {
                // The audio collector is created before the resource collector, and only when
                // sounds are given; the 0.5 volume is what the audio test later reads back from a
                // source.
                if (sounds.Length > 0)
                {
                    var audio = new GameObject("Audio").AddComponent<AudioEffectCollector>();
                    audio.SoundCollections.AddRange(sounds);
                    audio.SoundEffectsVolume.Volume = 0.5f;
                }
                rc = new GameObject("Resources").AddComponent<ResourceCollector>();
                // Every list starts empty rather than null, so the fill callback can simply add to
                // them.
                rc.Pools = new List<Pool>();
                rc.Effects = new List<GameObject>();
                rc.PhysicMaterials = new List<PhysicMaterialExtended>();
                rc.Materials = new List<Material>();
                rc.Animations = new List<AnimationClip>();
                rc.AudioClips = new List<AudioClip>();
                rc.ProjectileLookup = new ProjectileLookup { Ids = new List<string>(), Codes = new List<int>(), RicochetEffects = new List<MultiEffect>() };
                rc.DebugMessages = false;
                fill(rc);
            });
            // One frame lets the collectors start and register before the test reads them.
            Host.Frame();
            return rc;
        }

        static void Frames(int n)
        {
            for (int i = 0; i < n; i++)
                Host.Frame();
        }

        static void AssertNoExceptions()
        {
            // Shows the first recorded exception as the failure message when there is one.
            Assert.True(Host.Exceptions.Count == 0, Host.Exceptions.Count == 0 ? "" : Host.Exceptions[0].ToString());
        }

        static int Emitted(IEffectSpawner effect)
        {
            // The cast only works for spawners built from SparkPrefab.
            return ((ShurikenExtended)effect).ParticleSystem.emitCount;
        }

        // ---------------- 1. resource registry ----------------

        [Fact]
        public void ResourceCollectorRegistersEffectsSoundsMaterialsAndPools()
        {
            var spark = SparkPrefab("Spark");
            var fadePool = MakePool(FadePrefab("Fade"), 1);
            var glass = new Material((Shader)null) { name = "Glass" };
            var steel = ScriptableObject.CreateInstance<PhysicMaterialExtended>();
            steel.Material = new PhysicMaterial { name = "Steel" };

            ResourceCollector rc = Scene(r =>
            {
                r.Effects.Add(spark);
                r.Pools.Add(fadePool);
                r.Materials.Add(glass);
                r.PhysicMaterials.Add(steel);
            }, Sound("Boom", 1f));
            IResourceDatabase db = rc.ResourceDatabase;

            AssertNoExceptions();
            var sparkEffect = db.TryFindResource<IEffectSpawner>("Spark");
            Assert.IsType<ShurikenExtended>(sparkEffect);
            // The registered effect is an instantiated copy, not the prefab itself.
            Assert.NotSame(spark, ((ShurikenExtended)sparkEffect).gameObject);
            Assert.IsType<PoolEffectReference<IEffect>>(db.TryFindResource<IEffectSpawner>("Fade"));
            Assert.IsType<AudioCollection>(db.TryFindResource<IEffectSpawner>("Boom"));
            Assert.Null(db.TryFindResource<IEffectSpawner>("Nothing"));
            Assert.Same(fadePool, db.TryFindResource<Pool>("Fade"));
            Assert.Same(glass, db.TryFindResource<Material>("Glass"));
            Assert.Same(steel, db.TryFindResource<PhysicMaterialExtended>("Steel"));
            // The steel asset is also found under its PhysicMaterial's name, and that name then
            // returns the wrapped PhysicMaterial.
            Assert.Same(steel.Material, db.TryFindResource<PhysicMaterial>("Steel"));
            // A pool with an allocation of 1 has already created its object by the time the scene
            // has started.
            Assert.Equal(1, fadePool.Instances);

            // A spare collector going away leaves the current one and its registry.
            new GameObject("Spare").AddComponent<ResourceCollector>().enabled = false;
            Assert.Same(rc, ResourceCollector.Current);
            Assert.Same(glass, rc.ResourceDatabase.TryFindResource<Material>("Glass"));
        }

        // ---------------- 2. object pools ----------------

        [Fact]
        public void PoolReferenceSpawnsRecyclesAndFindsPoolsById()
        {
            var pool = MakePool(PooledPrefab("Bullet"), 2);
            Scene(r => r.Pools.Add(pool));
            var bullets = new PoolReference { Id = "Bullet" };
            var heard = new Heard();
            pool.AddListener(heard);
            // The same listener is added to both the pool and the reference, so each spawn is
            // reported twice, once under each spawner's type name.
            bullets.AddListener(heard);

            IPooled a = bullets.SpawnGet(new Vector3(1f, 2f, 0f));
            IPooled b = bullets.SpawnGet(new Vector3(3f, 0f, 0f));
            // The two allocated bullets are used up, so this third spawn makes the pool create a
            // new object, bringing it to 3.
            IPooled c = bullets.SpawnGet(Vector3.zero);
            Assert.Equal(3, pool.Instances);
            Assert.True(a.gameObject.activeSelf && b.gameObject.activeSelf && c.gameObject.activeSelf);
            Assert.Equal(new Vector3(1f, 2f, 0f), a.transform.position);
            Assert.Equal("Bullet(Clone)", a.gameObject.name);

            b.DeSpawn();
            // The despawned object is reused, so the count stays at 3.
            Assert.Same(b, bullets.SpawnGet(Vector3.one));
            Assert.Equal(3, pool.Instances);

            // The pool tells of the object it had to create and of every spawn, the reference of its spawns.
            Assert.Equal(new[] { "create Bullet(Clone)" }, heard.Events.FindAll(e => e.StartsWith("create")));
            // Four spawns in total: a, b, c, then b again.
            Assert.Equal(4, heard.Events.FindAll(e => e == "spawn " + pool.GetType().Name).Count);
            Assert.Equal(4, heard.Events.FindAll(e => e == "spawn " + bullets.GetType().Name).Count);

            pool.DisableAll();
            Assert.False(a.gameObject.activeSelf || b.gameObject.activeSelf || c.gameObject.activeSelf);
            Assert.Same(pool, PoolCollector.Current.Find("Bullet"));
            Assert.Null(PoolCollector.Current.TryFind("Shell"));
            Assert.False(new PoolReference { Id = "Shell" }.TryInitialize(null));
            // TryInitialize reports an unknown pool id by returning false, while Initialize
            // throws.
            Assert.Throws<Exception>(() => new PoolReference { Id = "Shell" }.Initialize(null));
            AssertNoExceptions();
        }

        /// <summary>A spawn listener as a game would add one.</summary>
        class Heard : ISpawnerListener<IPooled>
        {
            /// <summary>
            /// Records each callback as a string that the assertions can match.
            /// </summary>
            public List<string> Events = new List<string>();
            public void OnCreateObject(ISpawner<IPooled> spawner, IPooled obj) { Events.Add("create " + obj.gameObject.name); }
            public void OnSpawnObject(ISpawner<IPooled> spawner, IPooled obj) { Events.Add("spawn " + spawner.GetType().Name); }
            public void OnDestroyObject(ISpawner<IPooled> spawner, IPooled obj) { Events.Add("destroy"); }
        }

        [Fact]
        public void PoolRecyclesItsOnlyObjectAndHonoursTheCap()
        {
            var single = MakePool(PooledPrefab("One"), 1);
            // Allocates nothing up front and is capped at 2 objects.
            var capped = MakePool(PooledPrefab("Two"), 0, 2);
            Scene(r => { r.Pools.Add(single); r.Pools.Add(capped); });

            IPooled first = single.SpawnGet(Vector3.zero);
            first.DeSpawn();
            Assert.Same(first, single.SpawnGet(Vector3.zero));
            Assert.Equal(1, single.Instances);

            IPooled x = capped.SpawnGet(Vector3.zero);
            IPooled y = capped.SpawnGet(Vector3.zero);
            // With both capped objects out, GetObject returns null instead of creating a third.
            Assert.Null(capped.GetObject(Vector3.zero));
            x.DeSpawn();
            Assert.Same(x, capped.SpawnGet(Vector3.zero));
            Assert.Equal(2, capped.Instances);
            Assert.NotSame(x, y);
            AssertNoExceptions();
        }

        [Fact]
        public void PoolWithoutPrefabIsSkippedWhenExceptionsAreOff()
        {
            var good = MakePool(PooledPrefab("Good"), 1);
            // With ThrowExceptions off, the pool that has no prefab is skipped, and the good pool
            // still loads and allocates without any exception being recorded.
            Scene(r => { r.ThrowExceptions = false; r.Pools.Add(new Pool()); r.Pools.Add(good); });

            Assert.Same(good, PoolCollector.Current.TryFind("Good"));
            Assert.Equal(1, good.Instances);
            AssertNoExceptions();
        }

        [Fact]
        public void PoolsSaveAndLoadAsXml()
        {
            var bullets = MakePool(PooledPrefab("Bullet"), 2, 4);
            Scene(r => r.Pools.Add(bullets));

            XmlNode saved = PoolCollector.Current.ToXml();
            var loaded = new PoolCollector();
            // Calls go in this order: New, FromXml, then Deserialized, after which the loaded pool
            // has allocated its 2 objects again and its cap of 4 has come back from the XML.
            loaded.New();
            loaded.FromXml(saved);
            loaded.Deserialized();

            Pool pool = loaded.TryFind("Bullet");
            Assert.NotNull(pool);
            Assert.Equal(4, pool.MaxNum);
            Assert.Equal(2, pool.Instances);
            Assert.True(pool.SpawnGet(Vector3.one).gameObject.activeSelf);
        }

        // ---------------- 3. composite effects ----------------

        [Fact]
        public void MultiEffectSpawnsAllOneAtRandomOrInTurn()
        {
            var all = Multi("Both", "A", "B");
            ResourceCollector rc = Scene(r => { r.Effects.Add(SparkPrefab("A")); r.Effects.Add(SparkPrefab("B")); });
            var db = rc.ResourceDatabase;
            IEffectSpawner a = db.TryFindResource<IEffectSpawner>("A"), b = db.TryFindResource<IEffectSpawner>("B");
            all.Initialize(null);
            // Sub effect B is offset by (0, 1, 0), so spawning at (2, 0, 0) places B at (2, 1, 0).
            all.SubEffects[1].Offset = new Vector3(0f, 1f, 0f);

            // The default mode spawns every sub effect, so A and B each emit 3.
            all.Spawn(new Vector3(2f, 0f, 0f));
            Assert.Equal(3, Emitted(a));
            Assert.Equal(3, Emitted(b));
            Assert.Equal(new Vector3(2f, 1f, 0f), ((ShurikenExtended)b).transform.position);

            all.SpawnMode = MultiEffectSpawnMode.One;
            // In One mode, spawns go in turn: this one lands on B (3 to 6), and the next on A (3
            // to 6).
            all.Spawn(Vector3.zero);
            Assert.Equal(6, Emitted(b));
            all.Spawn(Vector3.zero);
            Assert.Equal(6, Emitted(a));

            all.SpawnMode = MultiEffectSpawnMode.OneRandom;
            // In OneRandom mode at intensity 0.5, a single sub effect fires, and the total goes
            // from 12 to 14.
            all.SpawnIntensity(Vector3.zero, 0.5f);
            Assert.Equal(14, Emitted(a) + Emitted(b));
            Assert.Throws<Exception>(() => Multi("Bad", "C").Initialize(null));

            // Every spawn variant (a delayed one after its frame) places the sub effect at its offset,
            // turned by its rotation offset.
            SubEffect sub = all.SubEffects[1];
            sub.RotationOffset = Quaternion.Euler(0f, 0f, 90f);
            Transform bt = ((ShurikenExtended)b).transform;
            var spawns = new Action<Vector3>[] { p => sub.SpawnIntensity(p, 1f), p => sub.SpawnDuration(p, 1f), p => sub.SpawnIntensity(p, Quaternion.identity, 1f),
                p => sub.SpawnDelayed(p, Quaternion.identity, 0f), p => sub.SpawnDelayed(p, Quaternion.identity, 0f, 1f) };
            for (int i = 0; i < spawns.Length; i++)
            {
                // Resetting the rotation on each pass checks every variant from identity.
                bt.localRotation = Quaternion.identity;
                spawns[i](new Vector3(i, 0f, 0f));
                // The frame carries out the delayed variants; for the others it changes nothing.
                Host.Frame();
                Assert.Equal(new Vector3(i, 1f, 0f), bt.position);
                // The first two variants take no rotation and leave B's rotation unchanged; the
                // three that take a rotation turn it by the 90° offset, so right becomes up.
                Assert.True(bt.localRotation * Vector3.right == (i < 2 ? Vector3.right : Vector3.up));
            }
            AssertNoExceptions();
        }

        [Fact]
        public void MultiEffectSavesAndLoadsAsXml()
        {
            Scene(r => { r.Effects.Add(SparkPrefab("A")); r.Effects.Add(SparkPrefab("B")); });
            var saved = Multi("Both", "A", "B");
            saved.Initialize(null);
            saved.SubEffects[1].Offset = new Vector3(0f, 1f, 0f);

            var loaded = new MultiEffect();
            // A ToXml/FromXml round trip keeps each sub effect's id and offset. The loaded sub
            // effects report being initialized without a call to Initialize, since A and B are
            // registered in the scene.
            loaded.FromXml(saved.ToXml());

            Assert.Equal(2, loaded.SubEffects.Count);
            Assert.Equal("B", loaded.SubEffects[1].Id);
            Assert.Equal(new Vector3(0f, 1f, 0f), loaded.SubEffects[1].Offset);
            Assert.True(loaded.SubEffects[1].IsInitialized);
        }

        // ---------------- 4. emitters ----------------

        [Fact]
        public void EffectEmitterMovesParticlesThatSpawnChildEffects()
        {
            var particle = Host.CreatePrefab("Particle");
            particle.AddComponent<SubEmitterParticle2>();
            EffectEmitter2 emitter = null;
            ResourceCollector rc = Scene(r =>
            {
                r.Effects.Add(SparkPrefab("Spark"));
                // Allocating 0 means particles are created only as Emit asks for them.
                r.Pools.Add(MakePool(particle, 0));
                emitter = new GameObject("Emitter").AddComponent<EffectEmitter2>();
                // Spark every 0.2 s, a fixed 1 s lifetime and speed of 4, no direction spread and
                // no gravity.
                Kit.Set(emitter, "_effectIds", new[] { "Spark" });
                Kit.Set(emitter, "_effectIntervals", new List<float> { 0.2f });
                Kit.Set(emitter, "_subEffectParticlePoolId", "Particle");
                Kit.Set(emitter, "_minRandomLifetime", 1f);
                Kit.Set(emitter, "_maxRandomLifetime", 1f);
                Kit.Set(emitter, "_minRandomSpeed", 4f);
                Kit.Set(emitter, "_maxRandomSpeed", 4f);
                Kit.Set(emitter, "_maxRandomDirection", 0f);
                Kit.Set(emitter, "_gravityMultiplier", 0f);
            });
            IEffectSpawner spark = rc.ResourceDatabase.TryFindResource<IEffectSpawner>("Spark");

            // Two particles, so the pool grows to 2, each reserved and parented under the emitter.
            emitter.Emit(new Vector3(5f, 0f, 0f), 2);
            Pool pool = PoolCollector.Current.Find("Particle");
            Assert.Equal(2, pool.Instances);
            var p = (SubEmitterParticle2)Pool.GetBestImplementor(pool.GetInstance(0), true);
            Assert.True(p.gameObject.activeSelf && p.Reserved);
            Assert.Same(emitter.transform, p.transform.parent);

            Host.Frame();
            // One 0.25 s frame at speed 4 moves a particle 1 unit up. Each of the 2 particles
            // spawns Spark once, which is 2 × 3 = 6 particles emitted.
            Assert.Equal(new Vector3(5f, 1f, 0f), p.transform.position);
            Assert.Equal(6, Emitted(spark));
            Frames(3);
            // Four frames make the 1 s lifetime, after which the particle is despawned.
            Assert.False(p.gameObject.activeSelf);
            emitter.SpawnDelayed(new Vector3(5f, 0f, 0f), Quaternion.identity, 0.01f);
            Assert.False(p.gameObject.activeSelf);
            Host.Frame();
            // A delay of 0.01 s shows nothing until the next frame, and then the idle pooled
            // particle is reused.
            Assert.True(p.gameObject.activeSelf);
            Frames(4);
            Assert.False(p.gameObject.activeSelf);

            // Substeps: moving 2 a frame, it spawns at each 0.5 along its path; moving less than
            // a step, or with no max step, at its interval.
            Kit.Set(emitter, "_maxStep", 0.5f);
            Kit.Set(emitter, "_minRandomSpeed", 8f);
            Kit.Set(emitter, "_maxRandomSpeed", 8f);
            emitter.Emit(new Vector3(5f, 0f, 0f), 1);
            int before = Emitted(spark);
            Host.Frame();
            // At speed 8 a particle moves 2 units a frame. With a max step of 0.5 it spawns Spark
            // at 4 points along the path, the last at (5, 2, 0).
            Assert.Equal(new Vector3(5f, 2f, 0f), ((ShurikenExtended)spark).transform.position);
            Kit.Set(emitter, "_maxStep", 4f);
            Host.Frame();
            Kit.Set(emitter, "_maxStep", 0f);
            Host.Frame();
            // 12 emitted in the substepped frame, then 3 each in the frame with a step larger than
            // the move (4) and the frame with no step (0): 18 in all.
            Assert.Equal(before + 18, Emitted(spark));
            AssertNoExceptions();
        }

        [Fact]
        public void FadeOutRemoveFadesFromStartToEndThenDespawns()
        {
            Scene(r => r.Pools.Add(MakePool(FadePrefab("Fade"), 1)));
            IEffectSpawner fade = ResourceCollector.Current.ResourceDatabase.TryFindResource<IEffectSpawner>("Fade");

            fade.Spawn(new Vector3(1f, 1f, 0f));
            GameObject go = PoolCollector.Current.Find("Fade").GetInstance(0);
            var text = go.GetComponent<TextMeshColor>();
            Assert.True(go.activeSelf);
            Assert.Equal(255, text.Tint.a);

            Host.Frame();
            // A quarter of the 1 s fade: 255 × 0.75 = 191.25, read as 191.
            Assert.Equal(191, text.Tint.a);
            Frames(3);
            // After four frames the alpha is 0 and the object has been despawned.
            Assert.Equal(0, text.Tint.a);
            Assert.False(go.activeSelf);

            // A delayed spawn waits, then shows the fade from its start.
            var fx = go.GetComponent<FadeOutRemove>();
            fx.SpawnDelayed(Vector3.zero, Quaternion.identity, 0.5f);
            // Two frames cover the 0.5 s delay, after which the object is active again at the
            // start colour.
            Frames(2);
            Assert.True(go.activeSelf && text.Tint.a == 255);
            fx.SpawnDelayed(Vector3.zero, Quaternion.identity, 0.5f, 1f);
            Frames(2);
            Assert.True(go.activeSelf && text.Tint.a == 255);
            AssertNoExceptions();
        }

        [Fact]
        public void ParticleWrappersScaleLifeTimeForOneEmission()
        {
            ShurikenExtended shuriken = null;
            ParticleEmitterExtended legacy = null;
            Host.BuildScene(() =>
            {
                var s = new GameObject("Smoke");
                // Start speed 4, so covering a distance of 8 takes a lifetime of 2.
                s.AddComponent<ParticleSystem>().startSpeed = 4f;
                shuriken = s.AddComponent<ShurikenExtended>();
                var l = new GameObject("Dust");
                var e = l.AddComponent<ParticleEmitter>();
                e.minEnergy = 1f;
                e.maxEnergy = 2f;
                // Speed 2, so covering a distance of 6 takes 3 s. That is 1.5 times the max energy
                // of 2, so both energies are scaled by 1.5, giving 1.5 and 3.
                e.localVelocity = new Vector3(0f, 2f, 0f);
                legacy = l.AddComponent<ParticleEmitterExtended>();
            });

            shuriken.ScaleLifeTimeByDistance(8f, true);
            Assert.Equal(2f, shuriken.ParticleSystem.startLifetime);
            shuriken.Emit(Vector3.zero);
            // After the emission the lifetime is back at 5, so the scaling applied to that one
            // emission only.
            Assert.Equal(5f, shuriken.ParticleSystem.startLifetime);
            Assert.Equal(1, shuriken.ParticleSystem.emitCount);
            shuriken.SpawnDelayed(Vector3.zero, Quaternion.identity, 0.01f);
            Assert.Equal(1, shuriken.ParticleSystem.emitCount);
            // A delayed emission waits for the next frame.
            Host.Frame();
            Assert.Equal(2, shuriken.ParticleSystem.emitCount);

            legacy.ScaleLifeTimeByDistance(6f, true);
            Assert.Equal(1.5f, legacy.Emitter.minEnergy);
            Assert.Equal(3f, legacy.Emitter.maxEnergy);
            legacy.Emit(new Vector3(1f, 0f, 0f));
            // The emission restores the original energies of 1 and 2.
            Assert.Equal(1f, legacy.Emitter.minEnergy);
            Assert.Equal(2f, legacy.Emitter.maxEnergy);
            Assert.Equal(1, legacy.Emitter.emitCount);
            legacy.SpawnDelayed(Vector3.zero, Quaternion.identity, 0.01f);
            Assert.Equal(1, legacy.Emitter.emitCount);
            Host.Frame();
            Assert.Equal(2, legacy.Emitter.emitCount);
            AssertNoExceptions();
        }

        // ---------------- 5. physic materials and projectiles ----------------

        [Theory]
        [InlineData(true)]
        [InlineData(false)]
        public void ProjectileHitsAndRicochetsSpawnTheMaterialsEffects(bool materialLookup)
        {
            var steel = ScriptableObject.CreateInstance<PhysicMaterialExtended>();
            steel.Material = new PhysicMaterial { name = "Steel" };
            // Steel has a projectile hit effect "Bullet" that plays Fade, plus the collision
            // effects Tap (Spark) and Bang (Fade) with impact thresholds of 2 and 5.
            steel.ProjectileHitEffects = new[] { Multi("Bullet", "Fade") };
            steel.CollisionEffects = new[] { Multi("Tap", "Spark"), Multi("Bang", "Fade") };
            steel.CollisionImpactThresholds = new[] { 2f, 5f };
            ResourceCollector rc = Scene(r =>
            {
                r.Effects.Add(SparkPrefab("Spark"));
                r.Pools.Add(MakePool(FadePrefab("Fade"), 1));
                r.PhysicMaterials.Add(steel);
                // The theory runs with the material lookup both on and off and expects the same
                // effects either way.
                Kit.Set(r, "_usePhysicsMaterialLookup", materialLookup);
                // Projectile code 0 maps to "Bullet", and its ricochet plays "Whizz", which is a
                // Spark.
                r.ProjectileLookup.Ids.Add("Bullet");
                r.ProjectileLookup.Codes.Add(0);
                r.ProjectileLookup.RicochetEffects.Add(Multi("Whizz", "Spark"));
                var wall = new GameObject("Wall");
                // The ray from the origin along +z hits the front face of the wall's box at z =
                // 4.5.
                wall.transform.position = new Vector3(0f, 0f, 5f);
                wall.AddComponent<BoxCollider>().sharedMaterial = steel.Material;
            });
            IEffectSpawner spark = rc.ResourceDatabase.TryFindResource<IEffectSpawner>("Spark");
            GameObject fade = PoolCollector.Current.Find("Fade").GetInstance(0);

            RaycastHit hit;
            Assert.True(Physics.Raycast(new Ray(Vector3.zero, Vector3.forward), out hit));
            // Code 0 resolves to "Bullet", so steel's hit effect spawns Fade at the hit point.
            ResourceCollector.OnProjectileHit(ref hit, 0);
            Assert.True(fade.activeSelf);
            Assert.Equal(new Vector3(0f, 0f, 4.5f), fade.transform.position);

            // The ricochet for code 0 plays Whizz, which emits 3 Spark particles.
            ResourceCollector.OnRicochet(0, ref hit);
            Assert.Equal(3, Emitted(spark));
            // Between them, unregistered code 7 and an impact of 1.5 emit one more Spark burst,
            // for 6.
            ResourceCollector.OnRicochet(7, ref hit);
            steel.OnImpact(Vector3.zero, Vector3.up, 1.5f);
            Assert.Equal(6, Emitted(spark));
            // An impact of 9 emits no Spark, and an impact of 4 selects effect 1 (Bang).
            steel.OnImpact(Vector3.zero, Vector3.up, 9f);
            Assert.Equal(6, Emitted(spark));
            Assert.Same(steel.CollisionEffects[1], steel.GetImpactEffect(4f));

            // A slide on a material without slide effects plays nothing.
            object contact = new ContactPoint();
            // The contact and collision properties are set by reflection; the contact is boxed so
            // that setting its normal changes the value copied into the array.
            typeof(ContactPoint).GetProperty("normal").SetValue(contact, Vector3.up);
            var slide = new Collision();
            typeof(Collision).GetProperty("contacts").SetValue(slide, new[] { (ContactPoint)contact });
            typeof(Collision).GetProperty("relativeVelocity").SetValue(slide, new Vector3(3f, 0f, 0f));
            // Relative velocity along x against an upward normal is a slide, and steel has no
            // slide effects.
            steel.Collide(slide);
            Assert.Equal(6, Emitted(spark));

            // Without thresholds effect 0 is used; without projectile or ricochet effects nothing plays.
            var wood = ScriptableObject.CreateInstance<PhysicMaterialExtended>();
            wood.CollisionEffects = wood.CollisionDragEffects = steel.CollisionEffects;
            Assert.Same(steel.CollisionEffects[0], wood.GetImpactEffect(4f));
            Assert.Same(steel.CollisionEffects[0], wood.GetSlideEffect(4f));
            // Neither call emits anything or records an exception: wood has no projectile effects,
            // and the bare lookup has no ricochet effects.
            wood.OnProjectileHit(0, Vector3.zero, Quaternion.identity);
            var bare = new ProjectileLookup { Ids = new List<string> { "Bullet" }, Codes = new List<int> { 0 }, RicochetEffects = new List<MultiEffect>() };
            bare.Initialize();
            bare.OnRicochet(0, ref hit);
            AssertNoExceptions();
        }

        // ---------------- 6. audio ----------------

        [Fact]
        public void AudioReferencePlaysVariationsRoundRobinAtTheSetVolume()
        {
            Scene(r => { }, Sound("click", 1f, v =>
            {
                // Two sources are allocated, first-played sources are not overwritten, and pitch
                // is random between 0.8 and 1.2.
                Kit.Set(v, "_allocate", 2);
                Kit.Set(v, "_overwriteFirstPlayed", false);
                Kit.Set(v, "_randomPitchMin", 0.8f);
                Kit.Set(v, "_randomPitchMax", 1.2f);
            }));
            var click = new AudioReference { Id = "click" };

            Assert.True(click.Initialize(null));
            click.Play();
            click.Play();
            click.Play();
            // Three plays use three separate sources, so a third source is made beyond the two
            // allocated.
            Assert.Equal(new[] { "audio play click on Sound_click_1", "audio play click on Sound_click_2", "audio play click on Sound_click_3" },
                Host.Messages.FindAll(m => m.StartsWith("audio play")).ToArray());
            var source = GameObject.Find("Sound_click_1").GetComponent<AudioSource>();
            // The volume comes from the audio collector's sound effects volume of 0.5.
            Assert.Equal(0.5f, source.volume);
            Assert.InRange(source.pitch, 0.8f, 1.2f);

            // An empty id fails to initialize, and a missing id fails TryInitialize and throws
            // from Initialize.
            Assert.False(new AudioReference { Id = "" }.Initialize(null));
            Assert.False(new AudioReference { Id = "missing" }.TryInitialize());
            Assert.Throws<Exception>(() => new AudioReference { Id = "missing" }.Initialize(null));
            AssertNoExceptions();
        }

        [Fact]
        public void AudioVariationSkipsPlaysWithinTheMinimumGap()
        {
            AudioCollection beep = Sound("beep", 1f, v => Kit.Set(v, "_minTimeBetween", 0.5f));
            Scene(r => { }, beep);
            new Clock(true, true);

            beep.Play();
            // The two plays come at the same moment, inside the 0.5 s minimum gap, so only the
            // first is heard.
            beep.Play();
            Assert.Single(Host.Messages.FindAll(m => m.StartsWith("audio play beep")));
            AssertNoExceptions();
        }

        // ---------------- 7. tweens ----------------

        static ColorTweener Tweener()
        {
            ColorTweener tw = null;
            Host.BuildScene(() =>
            {
                var go = new GameObject("Panel");
                go.AddComponent<MeshRenderer>().sharedMaterial = new Material((Shader)null);
                go.AddComponent<TextMeshColor>();
                tw = go.AddComponent<ColorTweener>();
                // Linear ease from transparent black to (200, 100, 0, 255), not auto-played, and
                // left disabled until a play call.
                tw.Tweener = new SimpleTween { EaseType = EaseType.Linear };
                tw.AutoPlayOnEnable = false;
                tw.StartColor = new Color32(0, 0, 0, 0);
                tw.EndColor = new Color32(200, 100, 0, 255);
                tw.enabled = false;
            });
            Host.Frame();
            return tw;
        }

        [Fact]
        public void ColorTweenerFadesInAndOutAndStops()
        {
            ColorTweener tw = Tweener();
            var text = tw.GetComponent<TextMeshColor>();

            tw.In();
            Frames(2);
            // Two 0.25 s frames reach the halfway point: (100, 50, 0, 127), where 255 × 0.5 =
            // 127.5 is read as 127.
            Assert.Equal(new Color32(100, 50, 0, 127), (Color32)text.Tint);
            Frames(2);
            // After four frames the end colour is reached and the tween has stopped.
            Assert.Equal(tw.EndColor, (Color32)text.Tint);
            Assert.False(tw.IsPlaying);

            tw.Out();
            // Out runs back to the start colour in the same four frames.
            Frames(4);
            Assert.Equal(tw.StartColor, (Color32)text.Tint);

            tw.Play();
            Host.Frame();
            tw.Stop();
            // Stop resets the percent to 0 and stops playing.
            Assert.Equal(0f, tw.AnimationPercent);
            Assert.False(tw.IsPlaying);
            tw.Play(4f);
            tw.AnimationTime = 2f;
            // With the play length of 4 s, a time of 2 s gives 0.5.
            Assert.Equal(0.5f, tw.AnimationPercent);

            // Without a colourable the tweener stays off.
            var bare = new GameObject("Bare");
            bare.AddComponent<ColorTweener>();
            Host.Frame();
            Assert.False(bare.GetComponent<ColorTweener>().IsPlaying);
            AssertNoExceptions();
        }

        // ---------------- 8. ease animations ----------------

        static EaseAnimation2 Animation(string name, Vector2 from, Vector2 to, float rotation, float scale)
        {
            var a = new EaseAnimation2();
            Kit.Set(a, "name", name);
            Kit.Set(a, "startKey", new EaseAnimationKeyframe2 { Position = from });
            // Only the end key carries rotation and scale; the start key is left at their
            // defaults.
            Kit.Set(a, "endKey", new EaseAnimationKeyframe2 { Position = to, Rotation = rotation, Scale = new Vector2(scale, scale) });
            Kit.Set(a, "time", 1f);
            return a;
        }

        [Fact]
        public void EaseAnimatorPlaysDelaysReversesStopsAndChains()
        {
            var animations = ScriptableObject.CreateInstance<EaseAnimationCollection2>();
            // "in" goes from (0, 0) to (8, 0) while turning to 90° and scaling to 2; "up" goes
            // from (8, 0) to (8, 4).
            animations.Animations = new List<EaseAnimation2>
            {
                Animation("in", Vector2.zero, new Vector2(8f, 0f), 90f, 2f),
                Animation("up", new Vector2(8f, 0f), new Vector2(8f, 4f), 0f, 1f),
            };
            EaseAnimator2 anim = null;
            RTime.Clock = new Clock(true, false);
            Host.BuildScene(() =>
            {
                anim = new GameObject("Popup").AddComponent<EaseAnimator2>();
                Kit.Set(anim, "_animations", animations);
                Kit.Set(anim, "_autoPlay", false);
            });

            anim.Play(0, false, 0.5f);
            Frames(3);
            // After the 0.5 s delay and three frames, "in" sits at its halfway pose: (4, 0, 0),
            // 45° and scale 1.5.
            Assert.Equal(new Vector3(4f, 0f, 0f), anim.transform.position);
            Assert.Equal(45f, anim.transform.eulerAngles.z, 3);
            Assert.Equal(1.5f, anim.transform.localScale.x);

            anim.Play(0, true, 0f);
            Host.Frame();
            // Playing reversed from the end, one frame moves back to (6, 0, 0).
            Assert.Equal(new Vector3(6f, 0f, 0f), anim.transform.position);
            // Writing the percent back re-applies the same pose, so nothing moves.
            anim.AnimationPercent = anim.AnimationPercent;
            Assert.Equal(new Vector3(6f, 0f, 0f), anim.transform.position);
            anim.Stop();
            // Stop returns to the start pose at the origin.
            Assert.Equal(Vector3.zero, anim.transform.position);
            Assert.False(anim.IsPlaying);

            // Chains "in" to "up", so after six frames the animator is in "up", halfway to (8, 4).
            animations.Animations[0].Initialize(animations.Animations[1]);
            anim.Play(0, false, 0f);
            Frames(6);
            Assert.Equal(new Vector3(8f, 2f, 0f), anim.transform.position);
            Assert.Same(animations.Animations[1], anim.CurrentAnimation);

            // Relative mode moves by the pose's change only, so a reversed start moves nothing.
            Kit.Set(anim, "_relativeTransformation", true);
            anim.Play(0, true, 0f);
            Assert.Equal(new Vector3(8f, 2f, 0f), anim.transform.position);

            // In real time, a play after idling counts from the play.
            anim.Stop();
            // The static switch is turned back off before the asserts so later tests run on frame
            // time; the idle second before the play is not counted, so "in" is still the current
            // animation.
            EaseAnimator2.UseRealTime = true;
            Host.Frame(1f);
            anim.Play(0, false, 0f);
            Host.Frame();
            EaseAnimator2.UseRealTime = false;
            Assert.Same(animations.Animations[0], anim.CurrentAnimation);
            AssertNoExceptions();
        }
    }
}

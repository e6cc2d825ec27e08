using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Rapid;
using Rapid.Sprites;
using Rapid.Unity;
using Rapid.Xml;
using UnityEngine;
using Example;
using Xunit;
using Sprite = Rapid.Sprites.Sprite;

namespace Game.Tests
{
    /// <summary>
    /// Sprites through the stand-in engine's frames, on sprite data the tests make (SpriteKit).
    /// The animation tests run on a fixed RTime.SmoothDelta with a non-global clock, so frame
    /// steps are exact.
    /// </summary>
    [Collection("Engine")]
    public class SpriteTests : IDisposable
    {
        readonly string _resources;

        public SpriteTests()
        {
            Host.Echo = false;
            Host.Reset();
            RapidRuntime.Dispose();
            Application.isEditor = false;
            _resources = SpriteKit.NewResources();
        }

        public void Dispose()
        {
            Host.Reset();
            RapidRuntime.Dispose();
            RTime.SmoothDelta = 0f;
            Resources.Folder = null;
            Directory.Delete(_resources, true);
        }

        static XmlNode Parse(string text)
        {
            var xml = new XmlCollection();
            xml.LoadData(text);
            return xml.Root;
        }

        /// <summary>A fixed frame time for SpriteAnimated.Update, without a runtime that would overwrite it.</summary>
        static void FixedClock(float smoothDelta)
        {
            RTime.Clock = new Clock(true, false);
            RTime.SmoothDelta = smoothDelta;
        }

        static void Frames(int count)
        {
            for (int i = 0; i < count; i++)
                Host.Frame();
        }

        static SpriteCollector HeroScene()
        {
            return SpriteKit.Scene(SpriteKit.Atlas("heroes", SpriteKit.SheetXml));
        }

        static T Add<T>(string name, Action<T> setup = null, int layer = 0) where T : Component
        {
            T c = null;
            Host.BuildScene(() =>
            {
                var go = new GameObject(name);
                go.layer = layer;
                c = go.AddComponent<T>();
                if (setup != null)
                    setup(c);
            });
            return c;
        }

        // ---------------- 1. the sprite database ----------------

        [Fact]
        public void Collector_LoadsXmlAndBinaryAtlasesIntoTheDatabase()
        {
            var xml = SpriteKit.Atlas("heroes", SpriteKit.SheetXml);
            var bin = SpriteKit.Atlas("heroesBin", bytes: SpriteKit.SheetBytes("heroesBin"));
            SpriteKit.Scene(xml, bin);
            Host.Frame();

            SpriteDatabase db = SpriteDatabase.Current;
            Assert.NotNull(db);
            Assert.NotNull(RTime.Clock);
            Assert.Contains("Log: Rapid runtime created.", Host.Messages);
            Assert.Contains(Host.Messages, m => m.Contains("Loaded sprite sheets [2]") && m.Contains("Sprite Sheet \"heroes\"") && m.Contains("Sprite Sheet \"heroesBin\""));
            Assert.Equal(4, db.Count);

            // The binary sheet holds the same types as the XML one.
            SpriteType fromBytes = db.Single(t => t.Sheet.Id == "heroesBin" && t.Name == "hero");
            SpriteType fromXml = db.FindSprite("hero");
            Assert.Equal("heroes", fromXml.Sheet.Id);
            Assert.Equal(fromXml.StaticFrame.Id, fromBytes.StaticFrame.Id);
            Assert.Equal(new[] { "walk", "jump" }, fromBytes.Animations.Select(a => a.Name));
            Assert.Equal(fromXml.GetAnim("jump").Next, fromXml.GetAnim("walk"));
            Assert.Equal(fromBytes.GetAnim("jump").Next, fromBytes.GetAnim("walk"));
            Assert.Equal(new PointRect2(192, 64, 64, 64), db.FindSprite("coin").StaticFrame.PixelRect);
            Assert.Equal(new PointRect2(192, 64, 64, 64), db.Single(t => t.Sheet.Id == "heroesBin" && t.Name == "coin").StaticFrame.PixelRect);

            // 32 pixels per unit on the camera's layers: a hero frame is 2x2 units.
            Assert.Equal(1f / 32f, db.GetCameraSetting(3).Scale);
            Assert.Equal(new Vector2(2, 2), fromXml.StaticFrame.GetSizeWorld(0));

            // Unloading drops the atlas, loading it again reads its definition again.
            db.UnloadAtlas(xml);
            Assert.Equal(1, db.LoadAtlas(xml));
            Assert.Equal(6, db.Count);
            Assert.Empty(Host.Exceptions);
        }

        [Fact]
        public void Collector_ReportsSkippedAndFailedAtlases_AndEveryLayerHasACameraSetting()
        {
            // A GUI camera that has no sprite camera setting renders layer 8.
            Host.BuildScene(() => new GameObject("GUI Camera").AddComponent<Camera>().cullingMask = 1 << 8);
            var manual = SpriteKit.Atlas("heroes", SpriteKit.SheetXml);
            manual.AutoLoad = false;
            var broken = SpriteKit.Atlas("broken", SpriteKit.SheetXml);
            broken.Textures.Clear();
            SpriteKit.Scene(null, manual, broken);

            Assert.Contains(Host.Messages, m => m.Contains("Failed to load sheets [2]") && m.Contains("Null atlas ignored") && m.Contains("Unable to load atlas \"broken\"!"));
            Assert.Contains(Host.Messages, m => m.Contains("\"heroes\" is set to not auto load, and was ignored."));
            Assert.Empty(SpriteDatabase.Current);
            Assert.Null(SpriteDatabase.Current.FindSprite("hero"));
            Assert.Throws<Exception>(() => SpriteDatabase.Current.Find("hero"));

            // A layer rendered only by the camera without a setting still gets a usable setting.
            Assert.NotNull(SpriteDatabase.Current.GetCameraSetting(8));
            Assert.Contains("Warning: No sprite camera settings for camera \"GUI Camera\"", Host.Messages);
        }
        // ---------------- 2. sprite types by id ----------------

        [Fact]
        public void Database_FindsSpriteTypesById_FirstLoadedSheetWins()
        {
            SpriteKit.Scene(SpriteKit.Atlas("heroes", SpriteKit.SheetXml), SpriteKit.Atlas("heroesBin", bytes: SpriteKit.SheetBytes("heroesBin")));
            SpriteDatabase db = SpriteDatabase.Current;

            SpriteType hero = db.Find("hero");
            Assert.Equal("heroes", hero.Sheet.Id);
            Assert.Same(hero, db.TryFind("hero"));
            Assert.Same(hero, db.TryFindResource("hero"));
            Assert.Equal("coin", db.GetId((object)db.FindSprite("coin")));
            Assert.Null(db.TryFind("dragon"));
            Assert.Throws<Exception>(() => db.Find("dragon"));
            Assert.Throws<Exception>(() => db.Find(""));

            // Enumeration walks the sheets in load order; a type hidden by an earlier sheet's
            // type of the same name is not the one the database contains.
            SpriteType[] all = new SpriteType[db.Count];
            db.CopyTo(all, 0);
            Assert.Equal(new[] { "hero", "coin", "hero", "coin" }, all.Select(t => t.Id));
            bool contains = db.Contains(hero), containsHidden = db.Contains(all[2]);
            Assert.True(contains);
            Assert.False(containsHidden);
            Assert.True(db.Remove(hero));
            Assert.Same(all[2], db.FindSprite("hero"));
        }

        // ---------------- 3. SpriteQuad / SpriteQuadEdit ----------------

        static Vector3[] Corners(float l, float b, float r, float t)
        {
            return new[] { new Vector3(l, t, 0), new Vector3(l, b, 0), new Vector3(r, b, 0), new Vector3(r, t, 0) };
        }

        [Fact]
        public void SpriteQuadEdit_BuildsAnchoredFlippedTintedQuad_AndReloadsItFromSavedXml()
        {
            var quad = Add<SpriteQuadEdit>("panel", q =>
            {
                Kit.Set(q, "Size", new Vector2(4, 2));
                Kit.Set(q, "color", new Color32(255, 0, 0, 255));
            });
            Host.Frame();
            Assert.Equal(Corners(-2, -1, 2, 1), quad.Mesh.vertices);
            Assert.Equal(SpriteBase.FullUVs, quad.Mesh.uv);
            Assert.All(quad.Mesh.colors32, c => Assert.Equal(new Color32(255, 0, 0, 255), c));

            quad.Anchors = SpriteFlags.AnchorLeft | SpriteFlags.AnchorBottom;
            quad.Offset = new Vector3(1, 0.5f, 0);
            Assert.Equal(Corners(1, 0.5f, 5, 2.5f), quad.Mesh.vertices);

            // Flip mirrors along X: winding, anchor and offset.
            quad.Flip();
            Assert.Equal(SpriteFlags.AnchorRight | SpriteFlags.AnchorBottom, quad.Anchors);
            Assert.Equal(Corners(-5, 0.5f, -1, 2.5f), quad.Mesh.vertices);
            Assert.Equal(SpriteBase.CounterClockwiseQuadTris, quad.Mesh.triangles);

            quad.Opacity = 64;
            Assert.All(quad.Mesh.colors32, c => Assert.Equal(new Color32(255, 0, 0, 64), c));
            quad.RenderEnabled = false;
            Assert.False(quad.renderer.enabled);

            // Saved as text and loaded into another quad.
            string saved = quad.SaveStateXml().ToString();
            var copy = Add<SpriteQuadEdit>("copy");
            copy.LoadStateXml(Parse(saved));
            Assert.Equal(quad.Flags, copy.Flags);
            Assert.Equal(new Vector2(4, 2), copy.Size2);
            Assert.Equal(new Color32(255, 0, 0, 64), copy.Tint);
            Assert.Equal(quad.Mesh.vertices, copy.Mesh.vertices);
            Assert.Equal(quad.Mesh.triangles, copy.Mesh.triangles);
            Assert.Empty(Host.Exceptions);
        }

        // ---------------- 4. Sprite / SpriteEdit ----------------

        [Fact]
        public void SpriteEdit_ShowsTheDatabaseTypeItNames()
        {
            HeroScene();
            var sprite = Add<SpriteEdit>("hero", s => s.spriteTypeID = "hero");
            Host.Frame();

            SpriteType hero = SpriteDatabase.Current.FindSprite("hero");
            Assert.Same(hero, sprite.SpriteType);
            Assert.Equal("hero0", sprite.Frame.Id);
            Assert.Same(hero.Sheet.SheetMainMaterial, sprite.renderer.sharedMaterial);
            Assert.Equal(new Vector2(2, 2), sprite.Size2);
            Assert.Equal(Corners(-1, -1, 1, 1), sprite.Mesh.vertices);
            Assert.Equal(hero.StaticFrame.QuadUvs, sprite.Mesh.uv);
            Assert.Equal(new Point2(64, 64), sprite.SizePixels);

            // Scale follows the frame; a set size stays.
            sprite.Scale = new Vector2(2, 1);
            Assert.Equal(new Vector2(4, 2), sprite.Size2);
            sprite.Frame = SpriteDatabase.Current.FindSprite("coin").StaticFrame;
            Assert.Equal(Corners(-2, 0, 2, 2), sprite.Mesh.vertices);
            sprite.SetSize(3);
            Assert.Equal(new Vector2(3, 1.5f), sprite.Size2);
            Assert.True(sprite.FixedSize);
            sprite.RevertToStatic();
            Assert.Equal("hero0", sprite.Frame.Id);
            Assert.Equal(new Vector2(3, 1.5f), sprite.Size2);

            // Scissors keep the left half of the quad and of its uvs.
            sprite.SetFlags(SpriteFlags.UseScissors, true);
            sprite.Scissors = new Rect(0, 0, 0.5f, 1);
            Assert.Equal(Corners(-1.5f, -0.75f, 0, 0.75f), sprite.Mesh.vertices);
            Assert.Equal(0.125f, sprite.Mesh.uv[2].x, 5);

            // A sprite without a type keeps its scale for the type it gets.
            var blank = Add<SpriteEdit>("blank");
            blank.Scale = new Vector2(2, 1);
            blank.SetType("hero");
            Assert.Equal(new Vector2(4, 2), blank.Size2);
            Assert.Empty(Host.Exceptions);
        }
        // ---------------- 5. frame animation ----------------

        sealed class Recorder : ISpriteAnimationListener
        {
            public readonly List<string> Events = new List<string>();
            public void OnAnimationPlay(SpriteAnimated sprite) { Events.Add("play " + sprite.CurrentAnimation.Name); }
            public void OnPlaybackStopped(SpriteAnimated sprite) { Events.Add("stopped"); }
            public void OnAnimationFrame(SpriteAnimated sprite, int frame) { Events.Add(sprite.Frame.Id); }
            public void OnAnimationLooped(SpriteAnimated sprite) { Events.Add("looped"); }
            public void OnAnimationEnd(SpriteAnimated sprite) { Events.Add("end"); }
        }

        /// <summary>A hero that plays "walk" on awake; frames are 0.0625 s, so a walk frame lasts two.</summary>
        SpriteAnimatedEdit Walker(Recorder listener)
        {
            FixedClock(0.0625f);
            HeroScene();
            return Add<SpriteAnimatedEdit>("hero", s =>
            {
                s.SpriteTypeId = "hero";
                s.PlayOnAwake = 0;
                s.Listener = listener;
            });
        }

        [Fact]
        public void SpriteAnimatedEdit_PlaysOnAwake_LoopsAndChainsAnimations()
        {
            var events = new Recorder();
            var hero = Walker(events);
            Frames(6);
            Assert.True(hero.IsAnimating);
            Assert.Equal(new[] { "play walk", "hero0", "hero1", "hero2", "hero0", "looped" }, events.Events);
            Assert.Equal(hero.Frame.QuadUvs, hero.Mesh.uv);

            // "jump" plays once, then its Next animation.
            events.Events.Clear();
            Assert.True(hero.PlayAnim("jump"));
            Frames(6);
            Assert.Equal(new[] { "play jump", "hero2", "hero0", "play walk", "hero0" }, events.Events.Take(5));
            Assert.Equal("walk", hero.CurrentAnimation.Name);

            // A queued animation waits for the end of the endless cycle.
            hero.SetNextAnim("jump");
            Assert.True(hero.HasQueuedAnimation);
            Frames(6 - (hero.CurrentFrameIndex * 2));
            Assert.Equal("jump", hero.CurrentAnimation.Name);
            Assert.False(hero.HasQueuedAnimation);
            Assert.Empty(Host.Exceptions);
        }
        [Fact]
        public void SpriteAnimated_PingPongReverseStopAndSwitch()
        {
            var events = new Recorder();
            var hero = Walker(events);
            Host.Frame();

            // Twice the speed: one animation frame per engine frame. One ping-pong loop, then the end.
            events.Events.Clear();
            hero.PlayAnim(0, 2f, 1, LoopMode.PingPong);
            Frames(6);
            Assert.Equal(new[] { "play walk", "hero0", "hero1", "hero2", "looped", "hero1", "hero0", "end" }, events.Events);
            Assert.False(hero.IsAnimating);

            // Backwards, wrapping to the last frame.
            events.Events.Clear();
            hero.PlayAnim(0, 2f, -1, LoopMode.CycleReverse, false);
            Frames(3);
            Assert.Equal(new[] { "play walk", "hero0", "hero2", "hero1", "hero0", "hero2", "looped" }, events.Events);

            hero.SetFrame(7);
            Assert.Equal("hero2", hero.Frame.Id);
            hero.Stop();
            Assert.Equal("hero0", hero.Frame.Id);
            Assert.False(hero.IsAnimating);

            // Backwards, the first frame shown lasts its own time: jump's hero0 (0.25 s) four frames.
            hero.PlayAnim(1, 1f, -1, LoopMode.CycleReverse, false);
            Frames(3);
            Assert.Equal("hero0", hero.Frame.Id);
            Host.Frame();
            Assert.Equal("hero2", hero.Frame.Id);

            // After a backwards play this overload plays forward; a queued backwards "jump" then
            // starts from its last frame (hero0, 0.125 s at this speed) and shows every frame.
            events.Events.Clear();
            hero.PlayAnim(0, 2f, 0, LoopMode.None);
            hero.SetNextAnim(1, 2f, 0, LoopMode.None, false);
            Frames(6);
            Assert.Equal(new[] { "play walk", "hero0", "hero1", "hero2", "play jump", "hero2", "hero0", "hero2", "play walk" }, events.Events.Take(9));

            // Switching to an animation the type lacks stops playback.
            hero.PlayAnim(1);
            events.Events.Clear();
            Assert.False(hero.SwitchAnim(5));
            Assert.Equal(new[] { "stopped" }, events.Events);
            Assert.False(hero.IsAnimating);
            Assert.Empty(Host.Exceptions);
        }
        [Fact]
        public void SpriteAnimatedEdit_KeepsItsAutoPlayInXml_AndAnimatorDrivesChildSprites()
        {
            FixedClock(0.0625f);
            HeroScene();
            var source = Add<SpriteAnimatedEdit>("source", s => { s.SpriteTypeId = "hero"; s.PlayOnAwake = 1; });
            var copy = Add<SpriteAnimatedEdit>("copy");
            copy.FromXml(Parse(source.ToXml().ToString()));
            Assert.Equal(1, copy.PlayOnAwake);
            Assert.Same(source.SpriteType, copy.SpriteType);

            // An Animation on the parent drives the child sprite's frame through the field its
            // clip animates.
            SpriteAnimator animator = null;
            SpriteAnimatedEdit body = null;
            Host.BuildScene(() =>
            {
                var rig = new GameObject("rig");
                rig.AddComponent<Animation>().AddClip(new AnimationClip { name = "run" }, "run");
                animator = rig.AddComponent<SpriteAnimator>();
                var child = new GameObject("body");
                child.transform.parent = rig.transform;
                body = child.AddComponent<SpriteAnimatedEdit>();
                body.SpriteTypeId = "hero";
            });
            Host.Frame();
            Kit.Set(body, "_animatorFrame", 2.5f);
            Host.Frame();
            Assert.Equal("hero0", body.Frame.Id);
            animator.animation.Play("run");
            Host.Frame();
            Assert.Same(body, animator.Sprites.Single());
            Assert.Equal("hero2", body.Frame.Id);
            Assert.Equal(body.Frame.QuadUvs, body.Mesh.uv);
            Assert.Empty(Host.Exceptions);
        }

        // ---------------- 6. nine-slice panel ----------------

        [Fact]
        public void Scale9Quad_KeepsBordersInWorldUnitsWhileTheCentreStretches()
        {
            HeroScene();
            var grid = ScriptableObject.CreateInstance<Scale9Grid>();
            grid.Texture = new Texture2D(64, 64);
            grid.Material = new Material(Shader.Find("Scale9"));
            grid.Borders = Rect.MinMaxRect(8, 4, 16, 12);
            var panel = Add<Scale9Quad>("panel", p =>
            {
                Kit.Set(p, "_grid", grid);
                Kit.Set(p, "_size", new Vector2(4, 2));
                Kit.Set(p, "_anchor", RectangleAnchor2.Left);
            });
            Host.Frame();
            Mesh mesh = panel.GetComponent<MeshFilter>().mesh;
            Assert.Same(grid.Material, panel.GetComponent<MeshRenderer>().sharedMaterial);

            // 32 pixels per unit: borders 0.25 left, 0.5 right, 0.125 bottom, 0.375 top.
            Vector3[] v = mesh.vertices;
            Assert.Equal(new Vector3(0, -1, 0), v[0]);
            Assert.Equal(new Vector3(0.25f, -0.875f, 0), v[3]);
            Assert.Equal(new Vector3(3.5f, 0.625f, 0), v[19]);
            Assert.Equal(new Vector3(4, 1, 0), v[35]);
            Assert.Equal(new Vector2(0.125f, 0.0625f), mesh.uv[3]);
            Assert.Equal(new Vector2(0.75f, 0.8125f), mesh.uv[19]);
            Assert.Equal(54, mesh.triangles.Length);

            panel.EdgeScale = new Vector2(2, 2);
            Assert.Equal(new Vector3(0.5f, -0.75f, 0), mesh.vertices[3]);

            panel.Tint = new Color32(0, 255, 0, 255);
            panel.OpacityPercent = 0.5f;
            Assert.All(mesh.colors32, c => Assert.Equal(new Color32(0, 255, 0, 127), c));

            // Flipped, the panel grows to the left of its origin.
            panel.Flip();
            panel.Size2 = new Vector2(4, 2);
            Assert.Equal(new Vector3(-4, -1, 0), mesh.vertices[0]);
            Assert.Equal(new Vector3(0, 1, 0), mesh.vertices[35]);

            // A grid given at run time brings its material and uvs.
            var late = Add<Scale9Quad>("late");
            Host.Frame();
            late.Grid = grid;
            Assert.Same(grid.Material, late.GetComponent<MeshRenderer>().sharedMaterial);
            Assert.Equal(new Vector2(0.125f, 0.0625f), late.GetComponent<MeshFilter>().mesh.uv[3]);
            Assert.Empty(Host.Exceptions);
        }

        // ---------------- 7. tiling and scrolling ----------------

        /// <summary>A quad of the given kind on a 64x32 texture (2x1 units at 32 pixels per unit).</summary>
        static T Tiled<T>(Vector2 size) where T : SpriteQuadEdit
        {
            var material = new Material(Shader.Find("Unlit/Transparent")) { mainTexture = new Texture2D(64, 32) };
            T quad = null;
            Host.BuildScene(() =>
            {
                var go = new GameObject(typeof(T).Name);
                go.AddComponent<MeshRenderer>().sharedMaterial = material;
                quad = go.AddComponent<T>();
                Kit.Set(quad, "Size", size);
            });
            return quad;
        }

        [Fact]
        public void RepeatingUVQuads_TileTheTextureAndScroll()
        {
            FixedClock(0.0625f);
            HeroScene();
            var tiled = Tiled<RepeatingUVQuad>(new Vector2(4, 2));
            var belt = Tiled<RepeatingUVQuadX>(new Vector2(3, 1));
            var lift = Tiled<RepeatingUVQuadY>(new Vector2(1, 3));
            Host.Frame();

            // 4x2 units over a 2x1 tile: twice across, twice up.
            Assert.Equal(new[] { new Vector2(0, 2), Vector2.zero, new Vector2(2, 0), new Vector2(2, 2) }, tiled.Mesh.uv);
            tiled.UVOffset = new Vector2(0.5f, 0);
            Assert.Equal(new Vector2(2.5f, 2), tiled.Mesh.uv[3]);

            // The belt is one pixel row high and scrolls 4 texture widths a second, wrapping at 1.
            Assert.Equal(1f / 32f, belt.Height);
            Frames(4);
            Assert.Equal(new Vector2(0.25f, 0), belt.Mesh.uv[1]);
            Assert.Equal(new Vector2(1.75f, 0), belt.Mesh.uv[2]);
            Assert.Equal(-1f / 32f, belt.Mesh.uv[0].y);

            // The lift scrolls upwards the same way.
            Assert.Equal(1f / 32f, lift.Width);
            Assert.Equal(new Vector2(0, 0.25f), lift.Mesh.uv[1]);
            Assert.Equal(new Vector2(0, 3.25f), lift.Mesh.uv[0]);

            belt.PulseSpeed = 0;
            Frames(2);
            Assert.False(belt.enabled);
            Assert.Equal(new Vector2(0.25f, 0), belt.Mesh.uv[1]);
            Assert.Empty(Host.Exceptions);
        }

        // ---------------- 8. many copies in one mesh ----------------

        [Fact]
        public void SpriteMultiRenderer_DrawsTheShownInstancesInOneSkinnedMesh()
        {
            HeroScene();
            var many = Add<SpriteMultiRenderer>("coins", m =>
            {
                Kit.Set(m, "spriteTypeID", "coin");
                m.defaultInstances = 3;
            });
            Host.Frame();
            var skin = many.gameObject.GetComponent<SkinnedMeshRenderer>();
            Assert.Equal(3, many.Count);
            Assert.Equal(0, many.VisibleCount);
            Assert.False(skin.enabled);

            // Show the second and third coins, tint the second, move the third.
            SpriteMultiInstance[] coins = many.Instances;
            coins[1].RenderEnabled = true;
            coins[2].RenderEnabled = true;
            coins[1].Tint = new Color32(255, 0, 0, 255);
            coins[2].transform.localPosition = new Vector3(5, 0, 0);
            Host.Frame();

            Mesh mesh = skin.sharedMesh;
            Assert.Equal(2, many.VisibleCount);
            Assert.True(skin.enabled);
            Assert.Equal(8, mesh.vertexCount);
            Assert.Equal(new[] { coins[1].transform, coins[2].transform }, skin.bones);
            Assert.Equal(new[] { 0, 0, 0, 0, 1, 1, 1, 1 }, mesh.boneWeights.Select(w => w.boneIndex0));
            // A coin frame is 2x2 units, anchored at its bottom.
            Assert.Equal(Corners(-1, 0, 1, 2).Concat(Corners(-1, 0, 1, 2)), mesh.vertices);
            Assert.Equal(coins[2].Frame.QuadUvs, mesh.uv.Skip(4));
            Assert.Equal(new Color32(255, 0, 0, 255), mesh.colors32[0]);
            Assert.Equal(new Color32(255, 255, 255, 255), mesh.colors32[4]);

            many.Opacity = 128;
            Host.Frame();
            Assert.All(mesh.colors32, c => Assert.Equal(128, c.a));

            // One shown and one hidden in the same frame: the bones follow the shown coins.
            coins[1].RenderEnabled = false;
            coins[0].RenderEnabled = true;
            Host.Frame();
            Assert.Equal(new[] { "coins_0", "coins_2" }, skin.bones.Select(b => b.name));

            coins[0].RenderEnabled = false;
            coins[2].RenderEnabled = false;
            Host.Frame();
            Assert.Equal(0, many.VisibleCount);
            Assert.False(skin.enabled);
            Assert.Empty(Host.Exceptions);
        }
        // ---------------- 9. sprite particles ----------------

        static void Emitter(SpriteParticleEmitter e, string sprite, float lifetime, int perEmit)
        {
            Kit.Set(e, "_spriteIds", new[] { sprite });
            Kit.Set(e, "_particlePoolId", "spark");
            Kit.Set(e, "_subEmitterIntervals", new List<float>());
            Kit.Set(e, "_minRandomLifetime", lifetime);
            Kit.Set(e, "_maxRandomLifetime", lifetime);
            Kit.Set(e, "_minRandomSpeed", 2f);
            Kit.Set(e, "_maxRandomSpeed", 2f);
            Kit.Set(e, "_maxRandomDirection", 0f);
            Kit.Set(e, "_gravityMultiplier", 0f);
            Kit.Set(e, "_defaultEmit", perEmit);
        }

        static SpriteParticle[] Live(Transform parent)
        {
            return UnityEngine.Object.FindObjectsOfType(typeof(SpriteParticle)).Cast<SpriteParticle>()
                .Where(p => p.Active && p.transform.parent == parent).ToArray();
        }

        [Fact]
        public void SpriteParticleEmitter_EmitsPooledParticlesThatMoveDieAndFeedSubEmitters()
        {
            FixedClock(0.0625f);
            // The binary sheet, whose static "coin" holds an empty animation list.
            SpriteKit.Scene(SpriteKit.Atlas("heroesBin", bytes: SpriteKit.SheetBytes("heroesBin")));
            // The scene's resource collector holds the particle pool and the sub emitter "smoke".
            GameObject spark = Host.CreatePrefab("spark");
            spark.AddComponent<SpriteParticle>();
            var pool = new Pool();
            Kit.Set(pool, "_prefab", spark);
            GameObject smokePrefab = Host.CreatePrefab("smoke");
            var smokeSettings = smokePrefab.AddComponent<SpriteParticleEmitter>();
            Emitter(smokeSettings, "coin", 0.2f, 1);
            Kit.Set(smokeSettings, "_simulationSpace", Space.World);
            Kit.Set(smokeSettings, "_maxRandomSpeed", 0f);
            SpriteParticleEmitter fire = null;
            Host.BuildScene(() =>
            {
                var resources = new GameObject("Resources").AddComponent<ResourceCollector>();
                resources.Pools = new List<Pool> { pool };
                resources.Effects = new List<GameObject> { smokePrefab };
                resources.Animations = new List<AnimationClip>();
                resources.AudioClips = new List<AudioClip>();
                resources.Materials = new List<Material>();
                resources.PhysicMaterials = new List<PhysicMaterialExtended>();
                resources.ProjectileLookup = new ProjectileLookup { Ids = new List<string>(), Codes = new List<int>() };
                fire = new GameObject("fire").AddComponent<SpriteParticleEmitter>();
                Emitter(fire, "coin", 0.5f, 2);
                Kit.Set(fire, "_subEmittersIds", new[] { "smoke" });
            });
            Host.Frame();

            fire.Spawn(new Vector3(1, 0, 0));
            SpriteParticle[] sparks = Live(fire.transform);
            Assert.Equal(2, sparks.Length);
            Assert.All(sparks, p => Assert.Equal("coin", p.Frame.Id));
            Assert.Equal(2, pool.Instances);

            // 2 units a second upwards; each spark puffs smoke where it is once more than the
            // smoke's lifetime (0.2 s) has passed.
            Frames(4);
            Assert.All(sparks, p => Assert.Equal(new Vector3(1, 0.5f, 0), p.transform.position));
            SpriteParticle[] smoke = Live(null);
            Assert.Equal(2, smoke.Length);
            Assert.All(smoke, p => Assert.Equal(new Vector3(1, 0.5f, 0), p.transform.position));

            // Lifetimes run out (0.2 s for smoke, 0.5 s for sparks); then the sparks are reused.
            Frames(4);
            Assert.Empty(Live(fire.transform));
            Assert.Empty(Live(null));
            fire.Emit();
            Assert.Equal(2, Live(fire.transform).Length);
            Assert.Equal(4, pool.Instances);

            // Without a lifetime range a sprite without animations lives one second.
            var puff = Add<SpriteParticleEmitter>("puff", e => Emitter(e, "coin", 0f, 1));
            Host.Frame();
            puff.Emit();
            Frames(8);
            Assert.Single(Live(puff.transform));
            Assert.Empty(Host.Exceptions);
        }

        // ---------------- 10. tile sheets ----------------

        [Fact]
        public void TileSheets_LoadFromXmlAndBinary_WithTheirTileFramesAndSprites()
        {
            SpriteKit.Scene(SpriteKit.Atlas("tiles", SpriteKit.TileXml, tileSheet: true),
                SpriteKit.Atlas("tilesBin", bytes: SpriteKit.TileBytes("tilesBin"), tileSheet: true));
            Assert.Contains(Host.Messages, m => m.Contains("Tile Sheet \"tiles\"") && m.Contains("Tile Sheet \"tilesBin\""));
            var sheets = Saved.Get<List<SpriteTileSheet>>(SpriteDatabase.Current, "_tileMaps");
            SpriteTileSheet xml = sheets[0], bin = sheets[1];

            // Tile (2, 1) of 32 pixels inset by 1 pixel of padding, on a 256x128 texture.
            var wall = new PointRect2(65, 33, 30, 30);
            Assert.Equal(new[] { "SolidGroundA", "SolidGroundB", "SolidWall", "flag" }, xml.Frames.Ids);
            Assert.Equal(wall, xml.Frames.PixelRects[2]);
            Assert.Equal(new Rect(65f / 256f, 33f / 128f, 30f / 256f, 30f / 128f), xml.Frames.Uvs[2]);
            Assert.Equal(xml.Frames.Uvs[2], xml.Frames.BleedCorrectedUvs[2]);
            Assert.Equal(new[] { SpriteFrameFlags.IsSolid, (SpriteFrameFlags)0, SpriteFrameFlags.IsSolid }, xml.Frames.Flags.Take(3));
            Assert.Equal("SolidWall", xml.FindSpriteType("wall").StaticFrame.Id);
            Assert.Equal("flag", xml.FindSpriteType("flag").StaticFrame.Id);

            // The binary form keeps its sprite frames first and names tiles by number.
            Assert.Equal(new[] { "flag", "SolidGround0", "SolidGround1", "SolidWall" }, bin.Frames.Ids);
            Assert.Equal(wall, bin.Frames.PixelRects[3]);
            Assert.Equal(new Rect(0.5f, 0.5f, 0.25f, 0.5f), bin.Frames.Uvs[0]);
            Assert.Empty(bin.SpriteTypes);

            // Written back as XML and read again.
            var again = new SpriteTileSheet(Saved.Get<List<SpriteAtlas>>(SpriteDatabase.Current, "_spriteAtlases")[0]);
            again.FromXml(Parse(xml.ToXml().ToString()), "again");
            Assert.Equal(xml.Frames.Ids, again.Frames.Ids);
            Assert.Equal(xml.Frames.PixelRects, again.Frames.PixelRects);
            Assert.Equal("SolidWall", again.FindSpriteType("wall").StaticFrame.Id);
        }
    }
}

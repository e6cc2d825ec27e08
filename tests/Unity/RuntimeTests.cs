/*
 * Exercises the runtime, the MonoExtended base component, per-layer camera lookup and small Unity
 * helpers by building scenes through Host and advancing them frame by frame. Each test runs
 * between a reset Host and a disposed RapidRuntime, so shared statics such as RTime.Clock and
 * CameraManager.Current start empty. Build and AddCamera create the objects a test needs, Frames
 * drives time forward, and most tests end by asserting that Host.Exceptions stayed empty, so an
 * exception raised inside a frame fails the test even when no other assertion would catch it.
 */
using System;
using Rapid;
using Rapid.Collections;
using Rapid.Unity;
using Rapid.Xml;
using UnityEngine;
using Xunit;

namespace Game.Tests
{
    /// <summary>
    /// A scene script on the framework's base component, with members marked for saving, as a
    /// game's own component would be.
    /// </summary>
    public class SavedKeeper : MonoExtended
    {
        [Serialize] public int Score;
        [Serialize] public Vector3 Home;
        /// <summary>
        /// Private, but the round-trip test expects Tint to survive ToXml and FromXml, so marked
        /// private fields are saved as well as public ones.
        /// </summary>
        [Serialize] private Color32 _tint;
        /// <summary>
        /// Unmarked, so it is not saved; it counts OnSpawn calls for the spawn test.
        /// </summary>
        public int Spawns;

        public Color32 Tint { get { return _tint; } set { _tint = value; } }

        /// <summary>
        /// The spawn test expects this to run once on an immediate Spawn and once more only after a
        /// delayed Spawn's time has passed.
        /// </summary>
        public override void OnSpawn()
        {
            Spawns++;
        }
    }

    /// <summary>
    /// The runtime, base component, camera lookup and small helpers through the stand-in's frames.
    /// </summary>
    [Collection("Engine")]
    public class RuntimeTests : IDisposable
    {
        /// <summary>
        /// Resetting before disposing the runtime clears what an earlier test left behind, so its
        /// clock, cameras and objects cannot change this test's results.
        /// </summary>
        public RuntimeTests()
        {
            Host.Echo = false;
            Host.Reset();
            RapidRuntime.Dispose();
        }

        public void Dispose()
        {
            Host.Reset();
            RapidRuntime.Dispose();
        }

        /// <summary>
        /// Turns saved XML text back into a node, so the round trip goes through a real string
        /// rather than the original node.
        /// </summary>
        static XmlNode Parse(string text)
        {
            var xml = new XmlCollection();
            xml.LoadData(text);
            return xml.Root;
        }

        /// <summary>
        /// At the default step, Frames(20) covers about 0.333 s and Frames(35) about 0.583 s.
        /// </summary>
        static void Frames(int count, float dt = 1f / 60f)
        {
            for (int i = 0; i < count; i++)
                Host.Frame(dt);
        }

        /// <summary>
        /// The mask is a layer bitmask: -1 draws every layer, 0 none, and 1 &lt;&lt; 8 only layer
        /// 8.
        /// </summary>
        static Camera AddCamera(string name, int mask)
        {
            Camera cam = new GameObject(name).AddComponent<Camera>();
            cam.orthographic = true;
            cam.cullingMask = mask;
            return cam;
        }

        /// <summary>
        /// The component is assigned inside the BuildScene callback and read back afterwards; the
        /// 2×2×2 collider centred on the object gives bounds of ±1 around its position.
        /// </summary>
        static T Build<T>(string name, int layer, Vector3 position) where T : Component
        {
            T c = null;
            Host.BuildScene(() =>
            {
                GameObject go = new GameObject(name);
                go.layer = layer;
                go.transform.position = position;
                go.AddComponent<BoxCollider>().size = new Vector3(2f, 2f, 2f);
                c = go.AddComponent<T>();
            });
            return c;
        }

        // ---------- job 1: the runtime boots and drives the clock ----------

        [Fact]
        public void RuntimeCreatesTicksTheClockAndClearsSharedStateWhenRemoved()
        {
            AddCamera("Camera", -1);
            RapidRuntime.Create();
            GameObject runtime = GameObject.Find("[Runtime]");
            Assert.NotNull(runtime.GetComponent<RapidRuntime>());
            Assert.NotNull(CameraManager.Current);
            Assert.NotNull(PixelTransformations.Current);

            // Six frames of 0.05 s total 0.3 s; the range allows FixedTime to land just under that
            // through fixed-step rounding.
            Frames(6, 0.05f);
            Assert.Equal(6, RTime.FrameCount);
            Assert.InRange(RTime.FixedTime, 0.28, 0.3001);
            Assert.InRange(RTime.Delta, 0f, RTime.Clock.MaxDelta);

            UnityEngine.Object.Destroy(runtime);
            // One more frame lets the destruction take effect before the statics are checked for
            // null.
            Host.Frame();
            Assert.Null(RTime.Clock);
            Assert.Null(CameraManager.Current);
            Assert.Null(PixelTransformations.Current);
            Assert.Empty(Host.Exceptions);
        }

        [Fact]
        public void CreatingAgainReinitialisesTheOneRuntimeAndTimeScaleStopsTheClock()
        {
            AddCamera("Camera", -1);
            RapidRuntime.Create();
            Frames(3);
            // Kept to show that a second Create installs a new clock rather than reusing this one.
            Clock first = RTime.Clock;

            RapidRuntime.Create();
            Assert.Single(UnityEngine.Object.FindObjectsOfType(typeof(RapidRuntime)));
            Assert.NotSame(first, RTime.Clock);

            Time.timeScale = 0f;
            Frames(2);
            Assert.True(RTime.Clock.Stopped);
            // Three frames ran before the second Create, but the count is 2, so creating again
            // restarts the frame count.
            Assert.Equal(2, RTime.FrameCount);
            Assert.Equal(0f, RTime.Delta);
            Assert.Empty(Host.Exceptions);
        }

        // ---------- job 2: the base component ----------

        [Fact]
        public void MonoExtendedCachesItsComponentsAndPlacesItsObject()
        {
            MonoExtended m = Build<MonoExtended>("Ball", 0, new Vector3(1f, 1f, 5f));
            Host.Frame();
            GameObject go = m.gameObject;

            Assert.Same(go.transform, m.CachedTransform);
            Assert.Same(go.GetComponent<ComponentCache>(), m.ComponentCache);
            Assert.Same(go.GetComponent<BoxCollider>(), m.collider);
            // Null because the built object has a collider but no renderer.
            Assert.Null(m.renderer);
            SphereCollider added = m.GetOrAddComponent<SphereCollider>();
            Assert.Same(added, go.GetComponent<SphereCollider>());
            Assert.Same(added, m.GetComponent<SphereCollider>());
            Assert.Same(m, m.ComponentCache.GetInterface<IBehaviour>());
            Assert.Equal("Ball" + m.GetInstanceID(), m.UniqueName);

            // Setting the 2D position changes x and y and keeps z at 5.
            m.Position2 = new Vector2(3f, 4f);
            m.RotationZ = -90f;
            Assert.Equal(new Vector3(3f, 4f, 5f), m.Position3);
            // -90 reads back as 270, so the angle is normalised to [0, 360).
            Assert.Equal(270f, m.RotationZ, 3);
            // The collider follows the move to (3, 4); with size 2 that gives min (2, 3) and max
            // (4, 5).
            Aabb2 box = m.Bounds2;
            Assert.Equal(new Vector2(2f, 3f), box.Min);
            Assert.Equal(new Vector2(4f, 5f), box.Max);

            m.Active = false;
            Assert.False(go.activeSelf);
            Assert.Empty(Host.Exceptions);
        }

        [Fact]
        public void BoundsFallBackFromColliderToRendererToPosition()
        {
            // Drawn has a mesh and no collider, so its bounds come from the renderer; Bare has
            // neither, so its bounds shrink to its position.
            MonoExtended drawn = null, bare = null;
            Host.BuildScene(() =>
            {
                GameObject go = new GameObject("Drawn");
                go.transform.position = new Vector3(2f, 0f, 0f);
                Mesh mesh = new Mesh();
                mesh.vertices = new[] { new Vector3(-1f, -1f, 0f), new Vector3(1f, 1f, 0f) };
                go.AddComponent<MeshFilter>().sharedMesh = mesh;
                go.AddComponent<MeshRenderer>();
                drawn = go.AddComponent<MonoExtended>();
                bare = new GameObject("Bare").AddComponent<MonoExtended>();
                bare.transform.position = new Vector3(-3f, 1f, 4f);
            });

            // The mesh spans (-1,-1) to (1,1) around x = 2, giving centre (2,0,0) and size
            // (2,2,0).
            Assert.Equal(new Bounds(new Vector3(2f, 0f, 0f), new Vector3(2f, 2f, 0f)), drawn.Bounds3);
            Assert.Equal(new Vector2(2f, 0f), drawn.Center2);
            Assert.Equal(new Bounds(new Vector3(-3f, 1f, 4f), Vector3.zero), bare.Bounds3);
            Assert.Equal(new Vector2(-3f, 1f), bare.Bounds2.Max);
            Assert.Empty(Host.Exceptions);
        }

        [Fact]
        public void SpawnActivatesAndCallsOnSpawnAtOnceOrAfterTheDelay()
        {
            SavedKeeper k = Build<SavedKeeper>("Keeper", 0, Vector3.zero);
            Host.Frame();

            // DeSpawn deactivates the object; the plain Spawn that follows reactivates it and
            // calls OnSpawn at once.
            k.DeSpawn();
            Assert.False(k.Active);
            k.Spawn();
            Assert.True(k.Active);
            Assert.Equal(1, k.Spawns);

            k.Spawn(0.5f);
            // 20 frames are about 0.333 s, short of the 0.5 s delay; 15 more reach about 0.583 s,
            // so the second call happens only then.
            Frames(20);
            Assert.Equal(1, k.Spawns);
            Frames(15);
            Assert.Equal(2, k.Spawns);
            Assert.Empty(Host.Exceptions);
        }

        [Fact]
        public void ComponentStateRoundTripsThroughXml()
        {
            SavedKeeper a = Build<SavedKeeper>("A", 0, new Vector3(1f, 2f, 3f));
            SavedKeeper b = Build<SavedKeeper>("B", 0, Vector3.zero);
            a.Score = 42;
            a.Home = new Vector3(-1.5f, 2f, 0.25f);
            a.Tint = new Color32(10, 20, 30, 40);
            a.RotationZ = 45f;

            // ToXml and FromXml carry the marked fields; only those are checked here.
            b.FromXml(Parse(a.ToXml().ToString()));
            Assert.Equal(42, b.Score);
            Assert.Equal(a.Home, b.Home);
            Assert.Equal(a.Tint, b.Tint);

            SavedKeeper c = Build<SavedKeeper>("C", 0, Vector3.zero);
            // The state form also carries the transform, so position (1,2,3) and the 45° rotation
            // arrive on C.
            c.LoadStateXml(a.SaveStateXml());
            Assert.Equal(42, c.Score);
            Assert.Equal(new Vector3(1f, 2f, 3f), c.Position3);
            Assert.Equal(45f, c.RotationZ, 3);
            Assert.Empty(Host.Exceptions);
        }

        // ---------- job 3: one camera per layer ----------

        [Fact]
        public void CameraManagerFindsTheCameraThatDrawsEachLayer()
        {
            // Main draws every layer except 8; the GUI camera draws only layer 8.
            Camera main = AddCamera("MainCamera", ~(1 << 8));
            Camera gui = AddCamera("GuiCamera", 1 << 8);
            MonoExtended button = Build<MonoExtended>("Button", 8, Vector3.zero);
            RapidRuntime.Create();
            Host.Frame();

            Assert.Equal(2, CameraManager.Current.AllCameras.Length);
            Assert.Same(main, CameraManager.Current.FindBest(0));
            Assert.Same(gui, CameraManager.Current.FindBest(8));
            Assert.Same(gui, CameraManager.FindBestCamera(button.gameObject));
            Assert.Same(gui, button.AppropriateCamera);

            // A new setup drops a layer that no camera draws any more.
            gui.cullingMask = 0;
            // Re-initialising rebuilds the lookup from the current masks, so layer 8 now has no
            // camera.
            CameraManager.Initialize();
            Assert.Null(CameraManager.Current.FindBest(8));
            Assert.Empty(Host.Exceptions);
        }

        [Fact]
        public void CameraManagerLaterCameraWinsSharedLayersAndLayersOutOfRangeThrow()
        {
            AddCamera("GuiCamera", 1 << 8);
            // Both this camera and the GUI camera draw layer 8; the later one is expected to win.
            Camera all = AddCamera("MainCamera", -1);
            AddCamera("Nothing", 0);
            MonoExtended button = Build<MonoExtended>("Button", 8, Vector3.zero);

            Assert.Same(all, CameraManager.FindBestCamera(button.gameObject));
            // Valid layers are 0 to 31; 32 and -1 must throw.
            Assert.Throws<Exception>(() => CameraManager.Current.FindBest(32));
            Assert.Throws<Exception>(() => CameraManager.Current.FindBest(-1));
            Assert.Empty(Host.Exceptions);
        }

        // ---------- job 4: the small Unity helpers ----------

        [Fact]
        public void ColourAngleCircleAndRandomHelpersCompute()
        {
            Color32 a = new Color32(100, 100, 100, 255);
            // Per-channel differences of 10, 10 and 5 stay within the tolerance of 10, and alpha
            // is ignored.
            Assert.True(a.EqualsRgb(new Color32(110, 90, 105, 0), 10));
            // Red differs by 11, one past the tolerance.
            Assert.False(a.EqualsRgb(new Color32(111, 100, 100, 255), 10));
            // Halfway gives 100/2 = 50, 200/2 = 100 and 250/2 = 125.
            Assert.Equal(new Color32(50, 100, 125, 0), 0.5f.Lerp(new Color32(0, 0, 0, 0), new Color32(100, 200, 250, 0)));
            // A factor of 1.5 is clamped to 1, giving the end colour.
            Assert.Equal(a, 1.5f.Lerp(Color.black, a));
            // Bytes are read four per colour; the fifth byte does not start a checked colour.
            Assert.Equal(new Color32(1, 2, 3, 4), ColorExtensions.FromByteArray(new byte[] { 1, 2, 3, 4, 9 })[0]);

            // A quarter turn gives (1, 0), not the (0, 1) that (cos, sin) would give.
            Vector2 right = Radians2.ToVector(Mathf.PI / 2f);
            Assert.Equal(1f, right.x, 5);
            Assert.Equal(0f, right.y, 5);

            Circle2 big = new Circle2(), small = new Circle2();
            big.Set(new Vector2(1f, 1f), 3f);
            small.Set(new Vector2(1f, 1f), 2f);
            // The larger radius compares as -1, so bigger circles sort first.
            Assert.Equal(-1, big.CompareTo(small));
            Assert.False(big.Equals(small));
            small.Radius = 3f;
            Assert.True(big.Equals((object)small));

            // A fixed seed makes the 200 draws repeat between runs.
            UnityEngine.Random.seed = 7;
            var rng = new UnityRandomizer();
            bool sawMax = false;
            for (int i = 0; i < 200; i++)
            {
                // Unlike UnityEngine.Random.Range for ints, this range includes its upper bound,
                // so 3 must appear.
                int r = rng.Range(0, 3);
                Assert.InRange(r, 0, 3);
                sawMax |= r == 3;
                Assert.InRange(rng.Range(-1f, 1f), -1f, 1f);
            }
            Assert.True(sawMax);
        }
    }
}

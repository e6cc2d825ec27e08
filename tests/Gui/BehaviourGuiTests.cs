/*
 * Tests that drive behaviours and GUI controls through simulated frames. Each test builds objects
 * inside Host.BuildScene, advances with Host.Frame or Frames, and feeds input through the
 * UnityEngine.Input setters, InputPointer and TouchScreenKeyboard. It then checks positions,
 * colours, recorded events and pointer states. The constructor and Dispose reset the static state
 * that tests share (Host, Input, Screen, Application, RTime and the Control statics), so one
 * test's leftovers cannot change another's result. Pointer tests must call MakeCamera first,
 * because ScreenOf and Assign read _camera. Most tests end with AssertNoExceptions, which fails on
 * the first exception the host recorded during the frames.
 */
using System;
using System.Collections.Generic;
using Rapid;
using Rapid.Input;
using Rapid.Unity;
using Rapid.Unity.Behaviours;
using Rapid.Unity.Gui;
using UnityEngine;
using Example;
using Xunit;
using Input = UnityEngine.Input;

namespace Game.Tests
{
    /// <summary>
    /// Behaviours and GUI controls run through the stand-in engine's frames. The GUI camera
    /// is orthographic (size 5) at z = -10 on a 1024x768 screen, so one world unit is 76.8 pixels
    /// and the screen centre is the world origin. A pointer is handed to the controls as the
    /// game's pointer handlers do (Control.AssignPointer with one WorldPointer per camera), and
    /// lifting it is InputPointer.Reset, as InputManager does on release.
    /// </summary>
    public class BehaviourGuiTests : IDisposable
    {
        /// <summary>
        /// Set only by MakeCamera and read by ScreenOf and Assign, so it stays null in tests that
        /// never call MakeCamera. xUnit builds a new class instance for every test, so each test
        /// gets its own field.
        /// </summary>
        Camera _camera;

        /// <summary>
        /// xUnit runs this before every test, so each test starts from the same screen, platform,
        /// time and input.
        /// </summary>
        public BehaviourGuiTests()
        {
            Host.Echo = false;
            Host.Reset();
            ClearInput();
            // WorldToScreenPoint in ScreenOf depends on this screen size. With the camera's size
            // 5, world (1, 2) maps to pixel (588.8, 537.6).
            Screen.width = 1024;
            Screen.height = 768;
            Application.isEditor = false;
            // A non-editor iPhone player is the setting under which the touch text tests expect
            // TextInputTouch.IsTouch to be true.
            Application.platform = RuntimePlatform.IPhonePlayer;
            RTime.Clock = null;
            // A fixed step of one sixtieth of a second per frame. Tests that check time-based
            // motion set their own value after the constructor.
            RTime.SmoothDelta = 1f / 60f;
            // These Control fields are static, so a control hit or selected in an earlier test
            // would still be seen without this reset.
            Control.LastSelectedControl = null;
            Control.LastHitControl = null;
            // A layer mask of -1 has every bit set, so every layer can be hit.
            Control.HitMask = -1;
        }

        /// <summary>
        /// xUnit calls this after each test because the class is IDisposable. It undoes the input
        /// and the static control state the test left behind.
        /// </summary>
        public void Dispose()
        {
            ClearInput();
            Host.Reset();
            RTime.SmoothDelta = 0f;
            Control.LastSelectedControl = null;
            Control.LastHitControl = null;
        }

        /// <summary>
        /// Releases every KeyCode and mouse buttons 0 to 2, empties the touches and the typed
        /// string, and puts the mouse at the origin. Held keys from one test therefore cannot reach
        /// the next.
        /// </summary>
        static void ClearInput()
        {
            foreach (KeyCode k in Enum.GetValues(typeof(KeyCode)))
                Input.SetKey(k, false);
            for (int i = 0; i < 3; i++)
                Input.SetMouseButton(i, false);
            Input.SetTouches();
            Input.SetInputString(string.Empty);
            Input.SetMousePosition(Vector3.zero);
        }

        // ---------------- helpers: a scene's serialized values, the camera, the pointer ----------------

        Camera MakeCamera()
        {
            // The GUI camera sits 10 units in front of the z = 0 plane that the controls lie on.
            var go = new GameObject("GuiCamera");
            go.transform.position = new Vector3(0f, 0f, -10f);
            // Kept in _camera, because every later world-to-screen conversion and AssignPointer
            // call goes through this camera.
            _camera = go.AddComponent<Camera>();
            _camera.orthographic = true;
            _camera.orthographicSize = 5f;
            return _camera;
        }

        /// <summary>
        /// Converts a point on the z = 0 plane to pixels. The returned Vector3 is narrowed to a
        /// Vector2, which drops the depth. For example, world (0, 0) gives (512, 384).
        /// </summary>
        Vector2 ScreenOf(float x, float y)
        {
            return _camera.WorldToScreenPoint(new Vector3(x, y, 0f));
        }

        /// <summary>A pointer pressed at a world point.</summary>
        InputPointer Press(float x, float y)
        {
            // The pointer is assigned at the screen point under the world point, as a fresh press
            // would be.
            var p = new InputPointer();
            p.Assign(ScreenOf(x, y));
            return p;
        }

        bool Assign(InputPointer p)
        {
            // Wraps the pointer for the one GUI camera. The result is true when a control under
            // the point took the pointer and false when none did, as the tests below expect.
            return Control.AssignPointer(new List<WorldPointer> { new WorldPointer(p, _camera) }, false);
        }

        /// <summary>
        /// The BoxCollider's size is the control's hit area around its position. The collider is
        /// added before T, so the box already exists when the control is added.
        /// </summary>
        static T AddControl<T>(string name, Vector3 position, Vector3 size) where T : Component
        {
            var go = new GameObject(name);
            go.transform.position = position;
            go.AddComponent<BoxCollider>().size = size;
            return go.AddComponent<T>();
        }

        /// <summary>
        /// Made outside BuildScene; it only collects events and needs no frame.
        /// </summary>
        static Receiver AddReceiver()
        {
            return new GameObject("Receiver").AddComponent<Receiver>();
        }

        static void Frames(int n)
        {
            for (int i = 0; i < n; i++)
                Host.Frame();
        }

        static void AssertNoExceptions()
        {
            // The failure message shows the first recorded exception, so the cause appears in the
            // test output.
            Assert.True(Host.Exceptions.Count == 0, Host.Exceptions.Count == 0 ? "" : Host.Exceptions[0].ToString());
        }

        // ---------------- test scripts ----------------

        public class Receiver : MonoBehaviour, IGuiEventReciever
        {
            /// <summary>
            /// One string per GUI event, in call order, so a test can compare the exact sequence
            /// with an array.
            /// </summary>
            public readonly List<string> Events = new List<string>();
            /// <summary>
            /// Maps to the Unity object name, so a click recorded from a button reads as "click "
            /// plus its GameObject's name, such as "click Play".
            /// </summary>
            public string Name { get { return name; } set { name = value; } }
            public void OnClick(IGuiClickable sender, WorldPointer pointer) { Events.Add("click " + sender.Name); }
            public void OnSubmit(TextInput sender) { Events.Add("submit " + sender.Text); }
            public void OnSnap(ScrollList sender) { Events.Add("snap"); }
        }

        /// <summary>
        /// Has no members, so the test using it checks only what the RapidBehaviour base class
        /// gives.
        /// </summary>
        public class PlainBehaviour : RapidBehaviour
        {
        }

        /// <summary>
        /// Counts the frames in which each LiveEditor key flag read true during Update.
        /// </summary>
        public class KeyEditor : LiveEditor
        {
            public int Copies, Pastes, Deletes, Cancels;

            void Update()
            {
                if (CopyPressed) Copies++;
                if (PastePressed) Pastes++;
                if (DeletePressed) Deletes++;
                if (CancelPressed) Cancels++;
            }
        }

        /// <summary>
        /// Inputs counts OnInput calls, which the test below expects on the control that took the
        /// pointer. Reserved counts OnReservedInput calls, which it expects on a control behind
        /// that one.
        /// </summary>
        public class CountingControl : Control
        {
            public int Inputs, Reserved;
            public override void OnInput() { Inputs++; }
            public override void OnReservedInput(WorldPointer pointer) { Reserved++; }
        }

        /// <summary>Records the sprite types the button asks for (no sprite database needed).</summary>
        public class RecordingSprite : Rapid.Sprites.Sprite
        {
            /// <summary>
            /// Each SetType call is appended, so the last entry is the type most recently asked
            /// for. Returning true reports every type as set.
            /// </summary>
            public readonly List<string> Shown = new List<string>();
            public override bool SetType(string type) { Shown.Add(type); return true; }
        }

        // ---------------- behaviours ----------------

        [Fact]
        public void RapidBehaviourCachesComponentsAndMovesIn2D()
        {
            PlainBehaviour b = null;
            Host.BuildScene(() =>
            {
                var go = new GameObject("Thing");
                go.transform.position = new Vector3(1f, 2f, 5f);
                go.AddComponent<BoxCollider>().size = new Vector3(2f, 4f, 1f);
                b = go.AddComponent<PlainBehaviour>();
            });
            // One frame runs the scene's start-up, after which the ComponentCache is expected on
            // the object.
            Host.Frame();

            Assert.NotNull(b.gameObject.GetComponent<ComponentCache>());
            Assert.Same(b.gameObject.transform, b.transform);
            Assert.Same(b.gameObject.GetComponent<BoxCollider>(), b.GetComponent<BoxCollider>());
            // UniqueName joins the object's name and its instance ID with nothing between them.
            Assert.Equal("Thing" + b.GetInstanceID(), b.UniqueName);

            // Setting the 2D position keeps the z of 5 that the object already had.
            b.Position2 = new Vector2(3f, 4f);
            Assert.Equal(new Vector3(3f, 4f, 5f), b.Position3);
            // A turn of -90 degrees reads back as 270, so RotationZ is expected in the range 0 to
            // 360.
            b.RotationZ = -90f;
            Assert.Equal(270f, b.RotationZ, 3);

            // The collider's 2 x 4 box turned a quarter: the bounds are 4 wide and 2 high.
            Aabb2 box = b.Bounds2;
            // The box collider has no offset, so the centre of the 2D bounds is the object's
            // position (3, 4).
            Assert.Equal(new Vector2(3f, 4f), b.Center2);
            Assert.Equal(4f, box.Max.x - box.Min.x, 4);
            Assert.Equal(2f, box.Max.y - box.Min.y, 4);

            IBehaviour asBehaviour = b;
            Assert.Same(b.gameObject, ((IComponent)asBehaviour).gameObject);
            Assert.IsAssignableFrom<Rapid.Unity.ICloneable>(b);
            // Active is expected to switch the GameObject itself off, not just this behaviour.
            b.Active = false;
            Assert.False(b.gameObject.activeSelf);
            AssertNoExceptions();
        }

        [Fact]
        public void CameraShakeFlashShakesUpAndDownFadingThenSwitchesOff()
        {
            CameraShakeFlash shaker = null;
            Transform view = null;
            Host.BuildScene(() =>
            {
                var go = new GameObject("Shaker");
                view = new GameObject("View").transform;
                view.parent = go.transform;
                shaker = go.AddComponent<CameraShakeFlash>();
                shaker.ShakeTransform = view;
                shaker.Mode = CameraShakeFlash.ShakeMode.UpDown;
                shaker.DefaultDuration = 0.2f;
                shaker.DefaultShakeAmount = 0.5f;
                shaker.MinShake = 0.2f;
            });
            // At 0.05 seconds a frame, the 0.2-second default duration lasts four frames.
            RTime.SmoothDelta = 0.05f;

            shaker.ShakeFlash();
            Assert.True(shaker.IsShaking);
            // The offset's sign alternates each frame and its size falls by 0.5 × 0.05 / 0.2 =
            // 0.125 per frame: 0.5, then -0.375, then 0.25.
            Host.Frame();
            Assert.Equal(0.5f, view.localPosition.y, 4);
            Host.Frame();
            Assert.Equal(-0.375f, view.localPosition.y, 4);
            Host.Frame();
            Assert.Equal(0.25f, view.localPosition.y, 4);
            // Two more frames finish the shake. The shaker then turns itself off and puts the view
            // back at zero.
            Frames(2);

            Assert.False(shaker.IsShaking);
            Assert.False(shaker.enabled);
            Assert.Equal(Vector3.zero, view.localPosition);

            // RotateZ alternates the turn's sign too, and ends level.
            shaker.Mode = CameraShakeFlash.ShakeMode.RotateZ;
            // A step of 0.125 with Shake(0.5, 0.8) gives the four frames sampled below.
            RTime.SmoothDelta = 0.125f;
            shaker.Shake(0.5f, 0.8f);
            var turns = new List<float>();
            for (int i = 0; i < 4; i++)
            {
                Host.Frame();
                float z = view.localEulerAngles.z;
                // Euler angles read in the range 0 to 360, so angles above 180 are shifted down by
                // 360 before rounding. A turn of -0.6 reads as 359.4 and is stored as -0.6.
                turns.Add((float)Math.Round(z > 180 ? z - 360 : z, 3));
            }
            Assert.Equal(new[] { 0.8f, -0.6f, 0.4f, 0f }, turns);
            // After the fourth frame the rotation is exactly identity, not just close to zero.
            Assert.Equal(Quaternion.identity, view.localRotation);

            // A target that is gone by Awake reads as none: the shaker shakes its own transform.
            CameraShakeFlash self = null;
            Host.BuildScene(() =>
            {
                self = new GameObject("Self").AddComponent<CameraShakeFlash>();
                self.ShakeTransform = view;
                UnityEngine.Object.DestroyImmediate(view.gameObject);
            });
            Assert.Same(self.transform, self.ShakeTransform);
            AssertNoExceptions();
        }

        [Fact]
        public void GridSnap2PlacesAtTheGridPointOrRoundsAFreePosition()
        {
            GridSnap2 grid = null, free = null;
            Host.BuildScene(() =>
            {
                var a = new GameObject("OnGrid");
                a.transform.position = new Vector3(2.7f, -1.2f, 1f);
                grid = a.AddComponent<GridSnap2>();
                // Kit.Set writes the named field before start-up, as a scene's saved values would.
                // Grid point (3, -2) is placed at (3.5, -1.5), because the point is offset by half
                // a unit in x and y.
                Kit.Set(grid, "X", 3);
                Kit.Set(grid, "Y", -2);

                var b = new GameObject("Free");
                b.transform.position = new Vector3(2.7f, -1.2f, 1f);
                free = b.AddComponent<GridSnap2>();
                // With ForceToGrid off, the object keeps its own position, rounded to whole units,
                // and takes the grid point from that position.
                Kit.Set(free, "ForceToGrid", false);
            });
            Host.Frame();

            Assert.Equal(new Vector3(3.5f, -1.5f, 1f), grid.transform.position);
            grid.Point = new Point2(0, 0);
            // GetPosition follows the Point just set, without a frame: point (0, 0) gives (0.5,
            // 0.5).
            Assert.Equal(new Vector2(0.5f, 0.5f), grid.GetPosition());

            // (2.7, -1.2) rounds to (3, -1), and z stays 1.
            Assert.Equal(new Vector3(3f, -1f, 1f), free.transform.position);
            Assert.Equal(new Point2(3, -1), free.Point);
            // The rounding is applied again on the next frame: (-0.4, 5.6) becomes (0, 6).
            free.transform.position = new Vector3(-0.4f, 5.6f, 1f);
            Host.Frame();
            Assert.Equal(new Vector3(0f, 6f, 1f), free.transform.position);
            AssertNoExceptions();
        }

        [Fact]
        public void LiveEditorReadsHeldModifiersAndKeysPressedThisFrame()
        {
            // Made outside BuildScene; the frames below still run its Update.
            KeyEditor editor = new GameObject("Editor").AddComponent<KeyEditor>();

            Input.SetKey(KeyCode.LeftShift, true);
            Input.SetKey(KeyCode.C, true);
            // C is held for two frames but counts as one copy, because the copy check reads a key
            // pressed this frame.
            Host.Frame();
            Host.Frame();
            Assert.Equal(1, editor.Copies);
            Assert.True(editor.IsShiftPressed);
            Assert.True(editor.AdditiveSelection);

            Input.SetKey(KeyCode.C, false);
            Input.SetKey(KeyCode.LeftShift, false);
            // Backspace without a Command or Control key held is expected not to delete.
            Input.SetKey(KeyCode.Backspace, true);
            Host.Frame();
            Assert.Equal(0, editor.Deletes);
            Input.SetKey(KeyCode.Backspace, false);
            // Backspace is released for one frame so that the next press is a fresh key-down.
            Host.Frame();

            Input.SetKey(KeyCode.LeftCommand, true);
            Input.SetKey(KeyCode.Backspace, true);
            Input.SetKey(KeyCode.Escape, true);
            // With LeftCommand held, Backspace counts one delete and Escape counts one cancel in
            // the same frame.
            Host.Frame();
            Assert.Equal(1, editor.Deletes);
            Assert.Equal(1, editor.Cancels);
            Assert.True(editor.IsCommandControlPressed);
            Assert.False(editor.IsAltPressed);
            // No paste is counted, because the paste key was never pressed.
            Assert.Equal(0, editor.Pastes);
            AssertNoExceptions();
        }

        [Fact]
        public void ParallaxScroll2DFollowsTheTargetScaledAndClampedOnFollowedAxes()
        {
            Transform target = null;
            ParallaxScroll2D layer = null;
            Host.BuildScene(() =>
            {
                target = new GameObject("Target").transform;
                var go = new GameObject("Layer");
                go.transform.localPosition = new Vector3(7f, 8f, 9f);
                layer = go.AddComponent<ParallaxScroll2D>();
                Kit.Set(layer, "followTarget", target);
                Kit.Set(layer, "scale", new Vector2(0.5f, 0.25f));
                Kit.Set(layer, "clampMin", new Vector2(-1f, -3f));
                Kit.Set(layer, "clampMax", new Vector2(1f, 3f));
                // Only x follows at first. y and z keep the layer's own 8 and 9.
                layer.FollowX = true;
            });

            target.localPosition = new Vector3(1f, -10f, 0f);
            Host.Frame();
            // x = target x × scale x = 1 × 0.5 = 0.5, which lies inside the clamp range of -1 to
            // 1.
            Assert.Equal(new Vector3(0.5f, 8f, 9f), layer.transform.localPosition);

            target.localPosition = new Vector3(4f, -10f, 0f);
            layer.FollowY = true;
            Host.Frame();
            // x = 4 × 0.5 = 2, clamped to 1. y = -10 × 0.25 = -2.5, inside -3 to 3. z stays 9.
            Assert.Equal(new Vector3(1f, -2.5f, 9f), layer.transform.localPosition);
            AssertNoExceptions();
        }

        static Mesh QuadMesh(params Vector3[] vertices)
        {
            // A mesh with vertices only, enough for the colour scripts, which write one colour per
            // vertex.
            return new Mesh { vertices = vertices };
        }

        [Fact]
        public void VertexColorsTintsEveryVertexOfTheSharedMesh()
        {
            VertexColors colors = null;
            Mesh mesh = QuadMesh(new Vector3(0, 0), new Vector3(1, 0), new Vector3(1, 1), new Vector3(0, 1));
            Host.BuildScene(() =>
            {
                var go = new GameObject("Word");
                go.AddComponent<MeshFilter>().sharedMesh = mesh;
                colors = go.AddComponent<VertexColors>();
                Kit.Set(colors, "tint", new Color32(255, 0, 0, 255));
            });
            // The tint is written into the shared mesh after one frame, so the test checks the
            // mesh it built.
            Host.Frame();

            Assert.Equal(4, mesh.colors32.Length);
            Assert.All(mesh.colors32, c => Assert.Equal(new Color32(255, 0, 0, 255), c));

            // Opacity scales the alpha: 255 × 0.5 = 127.5, and the colours are expected to read
            // 127.
            colors.OpacityPercent = 0.5f;
            Assert.All(mesh.colors32, c => Assert.Equal(127, c.a));
            // Setting Tint rewrites the mesh colours at once, without waiting for a frame.
            colors.Tint = new Color32(0, 255, 0, 255);
            Assert.All(mesh.colors32, c => Assert.Equal(new Color32(0, 255, 0, 255), c));
            Assert.IsAssignableFrom<IColorable>(colors);

            // Shorter text gets one colour a vertex (the mesh takes no other length); empty text
            // draws its editor gizmo.
            mesh.vertices = new[] { new Vector3(0, 0), new Vector3(1, 0) };
            colors.Tint = new Color32(0, 0, 255, 255);
            Assert.Equal(2, mesh.colors32.Length);
            mesh.vertices = new Vector3[0];
            colors.Tint = new Color32(0, 0, 255, 255);
            colors.OnDrawGizmosSelected();
            AssertNoExceptions();
        }

        [Fact]
        public void VertexColorsGradientLerpsFromStartToEndAlongTheRotatedY()
        {
            VertexColorsGradient gradient = null;
            // The vertex heights are -1, 0, 3 and 1. The lowest gets the start colour, the highest
            // the end colour, and the rest are placed by their share of the 4-unit height range.
            Mesh mesh = QuadMesh(new Vector3(0, -1), new Vector3(0, 0), new Vector3(0, 3), new Vector3(0, 1));
            Host.BuildScene(() =>
            {
                var go = new GameObject("Title");
                go.AddComponent<MeshFilter>().sharedMesh = mesh;
                gradient = go.AddComponent<VertexColorsGradient>();
                Kit.Set(gradient, "startColor", new Color32(0, 0, 0, 255));
                Kit.Set(gradient, "endColor", new Color32(200, 100, 40, 255));
            });
            Host.Frame();

            Color32[] c = mesh.colors32;
            Assert.Equal(new Color32(0, 0, 0, 255), c[0]);
            Assert.Equal(new Color32(200, 100, 40, 255), c[2]);
            // Vertex 1 at y = 0 is (0 - (-1)) / 4 = 0.25 of the way up, so red is 200 × 0.25 = 50.
            // Vertex 3 at y = 1 is halfway up, so red is 100.
            Assert.Equal(50, c[1].r);
            Assert.Equal(100, c[3].r);

            // Tint index 1 is the end colour, so the top vertex, index 2, takes it at once. The
            // two tints are start and end, which is why MaxTints is 2.
            gradient.SetTint(1, new Color32(0, 0, 0, 0));
            Assert.Equal(new Color32(0, 0, 0, 0), mesh.colors32[2]);
            Assert.Equal(2, gradient.MaxTints);
            Assert.IsAssignableFrom<IMultiColorable>(gradient);

            // A flat mesh, all at one height, takes the start colour.
            mesh.vertices = new[] { new Vector3(0, 2), new Vector3(1, 2), new Vector3(2, 2) };
            // With every vertex at y = 2 the height range is zero. Every vertex is expected to
            // take the colour just set.
            gradient.Tint = new Color32(10, 20, 30, 255);
            Assert.All(mesh.colors32, col => Assert.Equal(new Color32(10, 20, 30, 255), col));
            AssertNoExceptions();
        }

        // ---------------- GUI ----------------

        [Fact]
        public void AssignPointerGivesThePointerToTheFrontControlUnderIt()
        {
            MakeCamera();
            CountingControl back = null, front = null;
            Host.BuildScene(() =>
            {
                back = AddControl<CountingControl>("Back", new Vector3(0f, 0f, 0f), new Vector3(2f, 2f, 1f));
                // The front box is one unit nearer the camera (z = -1) and covers x from 0 to 1.
                // The back box covers x from -1 to 1 at z = 0.
                front = AddControl<CountingControl>("Front", new Vector3(0.5f, 0f, -1f), new Vector3(1f, 1f, 1f));
            });
            Host.Frame();

            // x = 0.25 is inside both boxes. The nearer control takes the input, and the one
            // behind gets one reserved-input call.
            Assert.True(Assign(Press(0.25f, 0f)));
            Assert.Same(front, Control.LastHitControl);
            Assert.Equal(1, front.Inputs);
            Assert.Equal(1, back.Reserved);

            // x = -0.75 is inside the back box only, so the back control takes this press.
            Assert.True(Assign(Press(-0.75f, 0f)));
            Assert.Same(back, Control.LastHitControl);
            Assert.Equal(1, back.Inputs);

            // World (5, 4) is outside both boxes. Nothing takes the press and the last hit is
            // cleared.
            Assert.False(Assign(Press(5f, 4f)));
            Assert.Null(Control.LastHitControl);

            // An inactive control is expected not to take a press, even one at a point inside its
            // box.
            back.gameObject.SetActive(false);
            Assert.False(Assign(Press(-0.75f, 0f)));
            AssertNoExceptions();
        }

        [Fact]
        public void WorldPointerFollowsItsScreenPointerThroughTheCamera()
        {
            MakeCamera();
            var p = new InputPointer();
            // The top-right pixel corner maps to world (512 / 76.8, 384 / 76.8) = (6.667, 5). A
            // new world pointer starts with zero delta.
            p.Assign(new Vector2(1024f, 768f));
            var wp = new WorldPointer(p, _camera);
            Assert.Equal(6.6667f, wp.WorldPosition.x, 3);
            Assert.Equal(5f, wp.WorldPosition.y, 4);
            Assert.Equal(Vector2.zero, wp.Delta);

            p.ScreenPosition = ScreenOf(1f, 2f);
            // Update follows the moved screen pointer. The delta is new y minus old y: 2 - 5 = -3.
            wp.Update();
            Assert.Equal(1f, wp.WorldPosition.x, 3);
            Assert.Equal(2f, wp.WorldPosition.y, 3);
            Assert.Equal(-3f, wp.Delta.y, 3);

            wp.SetState(PointerState.Holding);
            Assert.True(wp.IsDragging);
            // Release unassigns the world pointer and releases its screen pointer. The later
            // Update then leaves the world position at y = 2.
            wp.Release();
            Assert.False(wp.IsAssigned);
            Assert.True(p.IsReleased);
            wp.Update();
            Assert.Equal(2f, wp.WorldPosition.y, 3);
        }

        [Fact]
        public void ButtonClicksOnPressOrOnReleaseOverIt()
        {
            MakeCamera();
            Receiver receiver = AddReceiver();
            Button onPress = null, onRelease = null;
            Host.BuildScene(() =>
            {
                onPress = AddControl<Button>("Play", new Vector3(-2f, 0f, 0f), new Vector3(1f, 1f, 1f));
                onPress.ClickSound = new AudioReference();
                onPress.ReciverObject = receiver.gameObject;
                onRelease = AddControl<Button>("Stop", new Vector3(2f, 0f, 0f), new Vector3(1f, 1f, 1f));
                onRelease.ClickSound = new AudioReference();
                onRelease.ReciverObject = receiver.gameObject;
                onRelease.ClickOnRelease = true;
            });
            Host.Frame();

            // The Play button clicks on press, so the event arrives during Assign and the pointer
            // is already released.
            InputPointer p = Press(-2f, 0f);
            Assert.True(Assign(p));
            Assert.Equal(new[] { "click Play" }, receiver.Events);
            Assert.True(p.IsReleased);

            // Stop clicks on release, so pressing it records nothing and leaves the pointer Pushed
            // until it is lifted.
            p = Press(2f, 0f);
            Assert.True(Assign(p));
            Assert.Single(receiver.Events);
            Assert.Equal(PointerState.Pushed, p.State);
            p.Reset();
            // Lifting the pointer over Stop adds its click.
            Assert.Equal(new[] { "click Play", "click Stop" }, receiver.Events);

            p = Press(2f, 0f);
            Assign(p);
            // The pointer moves outside Stop's 1 × 1 box before it is lifted, so no click is
            // expected and the count stays 2.
            p.ScreenPosition = ScreenOf(4f, 3f);
            p.Reset();
            Assert.Equal(2, receiver.Events.Count);
            AssertNoExceptions();
        }

        [Fact]
        public void SpriteButtonShowsNormalAgainAfterATap()
        {
            MakeCamera();
            Receiver receiver = AddReceiver();
            SpriteButton onPress = null, onRelease = null;
            RecordingSprite pressSprite = null, releaseSprite = null;
            Host.BuildScene(() =>
            {
                foreach (bool clickOnRelease in new[] { false, true })
                {
                    var go = new GameObject(clickOnRelease ? "Stop" : "Play");
                    go.transform.position = new Vector3(clickOnRelease ? 2f : -2f, 0f, 0f);
                    // The sprite is added before the button, and no BoxCollider is added. The
                    // presses at each button's own position are expected to hit through
                    // BoundsExtend.
                    RecordingSprite sprite = go.AddComponent<RecordingSprite>();
                    SpriteButton button = go.AddComponent<SpriteButton>();
                    button.NormalSprite = "button_up";
                    button.PressedSprite = "button_down";
                    button.BoundsExtend = new Vector2(1f, 1f);
                    button.ClickSound = new AudioReference();
                    button.ReciverObject = receiver.gameObject;
                    button.ClickOnRelease = clickOnRelease;
                    if (clickOnRelease) { onRelease = button; releaseSprite = sprite; }
                    else { onPress = button; pressSprite = sprite; }
                }
            });
            Host.Frame();
            // After start-up the button has asked for its normal sprite.
            Assert.Equal("button_up", pressSprite.Shown[pressSprite.Shown.Count - 1]);

            // Clicks on press: the tap clicks, and once the pointer is lifted the button shows normal.
            InputPointer p = Press(-2f, 0f);
            Assert.True(Assign(p));
            p.Reset();
            // The tap is lifted before the frame runs, and the frame is expected to leave the
            // normal sprite showing.
            Host.Frame();
            Assert.Equal(new[] { "click Play" }, receiver.Events);
            Assert.Equal("button_up", pressSprite.Shown[pressSprite.Shown.Count - 1]);

            // Clicks on release: pressed while held, normal and clicked on lift.
            p = Press(2f, 0f);
            Assert.True(Assign(p));
            // While the pointer is held over a frame, the click-on-release button shows its
            // pressed sprite.
            Host.Frame();
            Assert.Equal("button_down", releaseSprite.Shown[releaseSprite.Shown.Count - 1]);
            p.Reset();
            // On lift the normal sprite is asked for and the click arrives in the same call,
            // without a frame.
            Assert.Equal("button_up", releaseSprite.Shown[releaseSprite.Shown.Count - 1]);
            Assert.Equal(new[] { "click Play", "click Stop" }, receiver.Events);
            AssertNoExceptions();
        }

        [Fact]
        public void HoverControlFiresHoverAndLeaveOncePerTransition()
        {
            // HoverControl tests Input.mousePosition against its bounds as they are (no camera
            // conversion), so this control is laid out in pixel units.
            HoverControl hover = null;
            Host.BuildScene(() =>
            {
                // The box is 50 wide, centred on (100, 100), so it covers 75 to 125 on both axes.
                hover = AddControl<HoverControl>("Hover", new Vector3(100f, 100f, 0f), new Vector3(50f, 50f, 1f));
                hover.HoverSound = new AudioReference();
                hover.LeaveSound = new AudioReference();
            });
            Input.SetMousePosition(new Vector3(300f, 300f, 0f));
            Host.Frame();
            Assert.False(hover.IsOver);

            // (110, 90) lies inside 75 to 125 on both axes, so the pointer enters and LastHovered
            // is set.
            Input.SetMousePosition(new Vector3(110f, 90f, 0f));
            Host.Frame();
            Assert.True(hover.IsOver);
            Assert.Same(hover, HoverControl.LastHovered);
            HoverControl.LastHovered = null;
            // LastHovered is cleared while the mouse stays inside. It is expected to stay null,
            // because the hover fires only on entering.
            Host.Frame();
            Assert.Null(HoverControl.LastHovered);

            Input.SetMousePosition(new Vector3(300f, 300f, 0f));
            Host.Frame();
            Assert.False(hover.IsOver);
            AssertNoExceptions();
        }

        ScrollList MakeScrollList(int count)
        {
            ScrollList list = null;
            Host.BuildScene(() =>
            {
                list = new GameObject("List").AddComponent<ScrollList>();
                // The view runs from _min to _max: 2 wide and 3 high, holding 1 × 1 elements. The
                // controls are created here and handed over as the list's contents.
                list.ScrollBack = 2f;
                Kit.Set(list, "_min", new Vector2(-1f, -1.5f));
                Kit.Set(list, "_max", new Vector2(1f, 1.5f));
                Kit.Set(list, "_elementSize", Vector2.one);
                var items = new List<Control>();
                for (int i = 0; i < count; i++)
                    items.Add(new GameObject("Item" + i).AddComponent<Control>());
                Kit.Set(list, "_containedControls", items);
            });
            Host.Frame();
            return list;
        }

        [Fact]
        public void ScrollListFollowsADragInsideItsBoundsAndSettlesBackInside()
        {
            MakeCamera();
            ScrollList list = MakeScrollList(5);
            // Five items of 1 in a view of 3: the list scrolls from 0 down to -(6 - 3).
            Assert.Equal(-3f, list.ScrollBound, 4);
            Assert.Same(list.transform, list.SnappedElement.transform.parent);
            Assert.False(list.IsOutOfBounds);
            // With no input, ten frames are expected to leave the list at a local y of 0.
            Frames(10);
            Assert.Equal(0f, list.transform.localPosition.y, 4);

            InputPointer p = Press(0.3f, 0.2f);
            Assert.True(Assign(p));
            // The pointer moves from y = 0.2 to y = -0.8, a drag of -1, still inside the view's
            // box.
            p.ScreenPosition = ScreenOf(0.3f, -0.8f);
            Host.Frame();
            Assert.True(list.IsDragging);
            Assert.False(list.IsOutOfBounds);
            // The list moved with the pointer: scroll -1 from its rest place at _min.y.
            Assert.Equal(-2.5f, list.transform.localPosition.y, 3);

            // Lifting the pointer ends the drag. Saved.Get reads the list's _scrollPos field by
            // name.
            p.Reset();
            Assert.False(list.IsDragging);
            // The throw carries it past the far end (-3), from where it is pulled back inside.
            Frames(5);
            Assert.True(list.IsOutOfBounds);
            Assert.True(Saved.Get<float>(list, "_scrollPos") < -3f);
            Frames(300);
            Assert.False(list.IsOutOfBounds);
            // After 300 frames the scroll position is expected to be back at the far end, -3,
            // within one decimal place.
            Assert.Equal(-3f, Saved.Get<float>(list, "_scrollPos"), 1);
            AssertNoExceptions();
        }

        [Fact]
        public void InvertedScrollListIsInBoundsFromZeroUpToItsLength()
        {
            MakeCamera();
            ScrollList list = MakeScrollList(5);
            // The direction is flipped after the list is built, and ten frames are expected to
            // leave it at rest at 0.
            Kit.Set(list, "_invertDirection", true);
            Frames(10);
            Assert.False(list.IsOutOfBounds);
            Assert.Equal(0f, list.transform.localPosition.y, 4);

            InputPointer p = Press(0.3f, -0.8f);
            Assert.True(Assign(p));
            // The pointer moves up by 2 (from -0.8 to 1.2). That is -1.5 + 2 = 0.5, inside 0 to 3,
            // so nothing is out of bounds on either axis.
            p.ScreenPosition = ScreenOf(0.3f, 1.2f);
            Host.Frame();
            Assert.False(list.IsOutOfBounds);
            Assert.Equal(0.5f, list.transform.localPosition.y, 3);
            Assert.Equal(new Vector2(0f, 0f), list.OutOfBounds2);
            AssertNoExceptions();
        }

        [Fact]
        public void SnappingScrollListFlicksOneSlotTheWayOfTheDrag()
        {
            MakeCamera();
            ScrollList list = MakeScrollList(5);
            // Snap and SimpleFlick are switched on after the list is built.
            list.Snap = true;
            list.SimpleFlick = true;

            InputPointer p = Press(0.3f, 0.2f);
            Assert.True(Assign(p));
            // A drag of -0.5 in y. One frame later the list is expected not to be dragging.
            p.ScreenPosition = ScreenOf(0.3f, -0.3f);
            Host.Frame();
            Assert.False(list.IsDragging);
            Frames(300);
            // After 300 frames the position has settled one element (size 1) along from 0, at -1.
            Assert.Equal(-1f, Saved.Get<float>(list, "_scrollPos"), 3);
            AssertNoExceptions();
        }

        [Fact]
        public void ScrollListAddsAndRemovesControlsInItsSlots()
        {
            MakeCamera();
            ScrollList list = MakeScrollList(3);
            List<Control> items = Saved.Get<List<Control>>(list, "_containedControls");
            Control first = items[0], added = new GameObject("Added").AddComponent<Control>();
            // The list itself is moved. The asserts below read local positions, so they do not
            // depend on where the list is.
            list.transform.localPosition = new Vector3(0f, -1f, 0f);

            // Added at run time: under the list, forwarding its input to it, in the next slot.
            list.Add(added);
            Assert.Same(list.transform, added.transform.parent);
            Assert.Same(list, added.InputForwarder);
            // Three controls already fill slots 0 to 2, so the added control goes into slot 3, at
            // local y = 3 × element size 1.
            Assert.Equal(3f, added.transform.localPosition.y, 4);

            // Removing the first control moves each one after it up a slot.
            list.Remove(first);
            // Each control in items is expected at a local y equal to its index, so the added
            // control moves from 3 to 2.
            for (int i = 0; i < items.Count; i++)
                Assert.Equal(i, items[i].transform.localPosition.y, 4);
            AssertNoExceptions();
        }

        [Fact]
        public void DragableStartsADragPastTheMinimumAndEndsWhenTheMouseIsUp()
        {
            MakeCamera();
            Dragable drag = null, limited = null;
            Host.BuildScene(() =>
            {
                drag = AddControl<Dragable>("Drag", new Vector3(-2f, 0f, 0f), new Vector3(2f, 2f, 1f));
                limited = AddControl<Dragable>("Slider", new Vector3(2f, 0f, 0f), new Vector3(2f, 2f, 1f));
                Kit.Set(limited, "_dragDirectionLimitDegrees", 30f);
            });
            Host.Frame();

            // The mouse button stays down until the test sets it up, which is what ends the drag
            // below.
            Input.SetMouseButton(0, true);
            InputPointer p = Press(-2f, 0f);
            Assert.True(Assign(p));
            Assert.Equal(PointerState.Pushed, p.State);
            // A move of 0.05 units (3.84 pixels) is too small to start a drag.
            p.ScreenPosition = ScreenOf(-2f, 0.05f);
            Host.Frame();
            Assert.False(drag.IsDragging);
            // A move of 0.5 units (38.4 pixels) starts the drag, and the pointer goes from Pushed
            // to Holding.
            p.ScreenPosition = ScreenOf(-2f, 0.5f);
            Host.Frame();
            Assert.True(drag.IsDragging);
            Assert.Equal(PointerState.Holding, p.State);
            // With the mouse button up, the next frame ends the drag and releases the pointer.
            Input.SetMouseButton(0, false);
            Host.Frame();
            Assert.False(drag.IsDragging);
            Assert.True(p.IsReleased);

            // Only drags within 30 degrees of up start.
            Input.SetMouseButton(0, true);
            p = Press(2f, 0f);
            Assert.True(Assign(p));
            // A move straight right is 90 degrees from up, so the slider does not start dragging.
            p.ScreenPosition = ScreenOf(2.5f, 0f);
            Host.Frame();
            Assert.False(limited.IsDragging);
            // The move is (0.1, 0.8), about 7 degrees from up, inside the 30-degree limit, so it
            // starts dragging.
            p.ScreenPosition = ScreenOf(2.1f, 0.8f);
            Host.Frame();
            Assert.True(limited.IsDragging);
            AssertNoExceptions();
        }

        [Fact]
        public void TextInputTypesWhileSelectedAndSubmitsOnNewline()
        {
            MakeCamera();
            Receiver receiver = AddReceiver();
            TextInput field = null;
            Host.BuildScene(() =>
            {
                field = AddControl<TextInput>("Name", new Vector3(0f, 0f, 0f), new Vector3(4f, 1f, 1f));
                field.ReciverObject = receiver.gameObject;
                field.PlaceHolderText = "Your name";
                field.AutoClearOnSubmit = true;
            });
            Host.Frame();

            // Text typed while the field is not selected is ignored.
            Input.SetInputString("ignored");
            Host.Frame();
            Assert.Equal(string.Empty, field.Text);

            Assert.True(Assign(Press(0f, 0f)));
            Assert.True(field.Selected);
            Assert.Same(field, Control.LastSelectedControl);
            // The backspace character deletes the "b" before it, so "ab\b c" leaves "a c".
            Input.SetInputString("ab\b c");
            Host.Frame();
            Assert.Equal("a c", field.Text);
            Assert.Equal("a c", field.DisplayText);
            field.Password = true;
            // "!" is appended, and the newline submits "a c!". AutoClearOnSubmit then empties the
            // field, and "lost", which comes after the newline, is not kept.
            Input.SetInputString("!\nlost");
            Host.Frame();
            Assert.Equal(new[] { "submit a c!" }, receiver.Events);
            Assert.Equal(string.Empty, field.Text);

            // A press that misses every control returns false and unselects the field. The empty
            // field then shows its placeholder.
            Assert.False(Assign(Press(4f, 4f)));
            Assert.False(field.Selected);
            Assert.Equal("Your name", field.DisplayText);
            AssertNoExceptions();
        }

        TextInputTouch MakeTouchField(Receiver receiver)
        {
            TextInputTouch field = null;
            Host.BuildScene(() =>
            {
                field = AddControl<TextInputTouch>("Search", new Vector3(0f, 0f, 0f), new Vector3(4f, 1f, 1f));
                field.ReciverObject = receiver.gameObject;
                // AutoSubmitOnDone makes the field submit when the keyboard reports it is done.
                field.AutoSubmitOnDone = true;
            });
            Host.Frame();
            return field;
        }

        [Fact]
        public void TextInputTouchTakesTheKeyboardTextAndSubmitsOnDone()
        {
            MakeCamera();
            Receiver receiver = AddReceiver();
            TextInputTouch field = MakeTouchField(receiver);
            Assert.True(TextInputTouch.IsTouch);

            // Pressing the field opens the touch keyboard, and each frame copies the keyboard's
            // text into the field.
            Assert.True(Assign(Press(0f, 0f)));
            Assert.True(TouchScreenKeyboard.visible);
            TouchScreenKeyboard.SetText("hello", false);
            Host.Frame();
            Assert.Equal("hello", field.Text);

            // The second argument marks the keyboard as done. Two frames are then run, after which
            // exactly one submit is expected.
            TouchScreenKeyboard.SetText("hello you", true);
            Host.Frame();
            Host.Frame();
            Assert.Equal(new[] { "submit hello you" }, receiver.Events);
            AssertNoExceptions();
        }

        [Fact]
        public void TextInputTouchSubmitsOnANewlineAndGoesOnWithoutItsKeyboard()
        {
            MakeCamera();
            Receiver receiver = AddReceiver();
            TextInputTouch field = MakeTouchField(receiver);

            Assert.True(Assign(Press(0f, 0f)));
            // A newline alone has nothing to submit, so typing goes on.
            TouchScreenKeyboard.SetText("\n", false);
            Host.Frame();
            TouchScreenKeyboard.SetText("\nhi", false);
            Host.Frame();
            Assert.Equal("\nhi", field.Text);
            // Text ending in a newline followed by more typing gives one submit of "hi\n", with
            // its newline.
            TouchScreenKeyboard.SetText("hi\n", false);
            Host.Frame();
            TouchScreenKeyboard.SetText("hi\nx", false);
            Host.Frame();
            Host.Frame();
            Assert.Equal(new[] { "submit hi\n" }, receiver.Events);
            AssertNoExceptions();
        }
    }
}

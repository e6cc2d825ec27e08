/*
 * Drives the input, layout, XML and drawing code through the scripted engine host and checks what
 * each scene records. Each test sets raw engine input with the Input.Set* calls or builds a scene
 * with Host.BuildScene, then advances with Host.Frame, then asserts on handler lists, private
 * fields, transforms or the vertices collected in Host.Drawn. The constructor and Dispose reset
 * the static state these parts share: Host, Screen, Input, PixelTransformations and InputManager.
 * Because that state is global, the class sits in the "Engine" collection, so its tests run one at
 * a time rather than in parallel. Within a test the order is always input first, then Frame, then
 * assertions, since nothing is read until a frame runs.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using Rapid;
using Rapid.Input;
using Rapid.Sprites;
using Rapid.Unity;
using Rapid.Xml;
using UnityEngine;
using Example;
using Xunit;
using ZalteVio;
using Input = UnityEngine.Input;

namespace Game.Tests
{
    /// <summary>
    /// Input (InputManager as the app's InputHub runs it, devices and keys), pixel layout,
    /// UnityXml for engine objects and debug drawing, through the stand-in engine's frames. The
    /// screen is 1024x768 and the camera orthographic with size 5, so one pixel is 5/384 world units.
    /// </summary>
    [Collection("Engine")]
    public class InputLayoutXmlTests : IDisposable
    {
        /// <summary>
        /// Converts expected pixel values into world units, e.g. 512 pixels * 5/384 = 6.667 units;
        /// it only holds while the screen height is 768 and the camera keeps its default
        /// orthographic size.
        /// </summary>
        const float Px = 5f / 384f;

        /// <summary>
        /// xUnit builds a new instance for every test, so this setup runs before each one; the
        /// iPhone platform makes touches the default pointer source, and 1024x768 must match Px.
        /// </summary>
        public InputLayoutXmlTests()
        {
            Host.Echo = false;
            ClearInput();
            Host.Frame(); // rolls the input edges left by an earlier test
            // The reset comes after the flushing frame, so that frame still runs on the previous
            // scene and the test begins on a fresh host.
            Host.Reset();
            Screen.width = 1024;
            Screen.height = 768;
            Application.platform = RuntimePlatform.IPhonePlayer;
            // Drops the shared pixel transformations, so the next layout is computed from this
            // test's camera and screen size.
            PixelTransformations.Dispose();
        }

        /// <summary>
        /// xUnit calls this after every test; it also removes joystick names and the InputManager
        /// so device and pointer state do not reach the next test.
        /// </summary>
        public void Dispose()
        {
            ClearInput();
            // Called with no names, this empties the joystick list that the device test fills.
            Input.SetJoystickNames();
            Host.Reset();
            PixelTransformations.Dispose();
            InputManager.Dispose();
        }

        /// <summary>
        /// Releases mouse buttons 0 to 2, removes all touches and puts the mouse at the origin, so
        /// no press or finger is left to be read in the next frame.
        /// </summary>
        static void ClearInput()
        {
            for (int i = 0; i < 3; i++)
                Input.SetMouseButton(i, false);
            Input.SetTouches();
            Input.SetMousePosition(Vector3.zero);
        }

        /// <summary>
        /// Compares by distance rather than by equality, because rotations, Euler angles and the Px
        /// scale leave small float errors; the message shows both vectors.
        /// </summary>
        static void Near(Vector3 expected, Vector3 actual)
        {
            Assert.True((expected - actual).magnitude < 1e-3f, "expected " + expected + " got " + actual);
        }

        // ---------------- 1. pointer routing ----------------

        /// <summary>A scene's pointer handler: claims pointers while Claim is set, as MenuReceiver does for its GUI.</summary>
        public class Catcher : MonoBehaviour, IPointerHandler
        {
            /// <summary>
            /// When true, each offered pointer is taken and marked Used; when false, it is refused
            /// and its state is left unchanged.
            /// </summary>
            public bool Claim = true;
            /// <summary>
            /// Every offer is recorded in order, including refused ones, so a count shows how often
            /// the hub offered a pointer.
            /// </summary>
            public List<InputPointer> Assigned = new List<InputPointer>();
            public List<InputPointer> Released = new List<InputPointer>();
            /// <summary>
            /// Holds the screen position at the moment of each offer, which later updates to the
            /// pointer cannot change.
            /// </summary>
            public List<Vector2> Positions = new List<Vector2>();

            public bool CanReceivePointers { get { return true; } }

            /// <summary>
            /// Returning Claim tells the hub whether this handler owns the pointer; a refused
            /// pointer keeps the state it arrived with, which the tests then expect to be
            /// NoInteraction.
            /// </summary>
            public bool AssignPointer(InputPointer pointer)
            {
                Assigned.Add(pointer);
                Positions.Add(pointer.ScreenPosition);
                if (Claim)
                    pointer.State = InputState.Used;
                return Claim;
            }

            /// <summary>
            /// Records each release without checking whether the pointer was claimed, so a refused
            /// pointer shows up here as well.
            /// </summary>
            public void ReleasePointer(InputPointer pointer)
            {
                Released.Add(pointer);
            }
        }

        /// <summary>
        /// The scene holds an App object carrying the Catcher and an InputHub whose AppHandle
        /// points at it; catcher is captured by the lambda and is only set once BuildScene has run
        /// it.
        /// </summary>
        static Catcher BuildHub()
        {
            Catcher catcher = null;
            Host.BuildScene(() =>
            {
                var app = new GameObject("App");
                catcher = app.AddComponent<Catcher>();
                var hub = new GameObject("InputHub").AddComponent<InputHub>();
                hub.AppHandle = app;
            });
            return catcher;
        }

        [Fact]
        public void InputHub_RoutesATouchToTheHandler_MovesItAndReleasesIt()
        {
            Catcher catcher = BuildHub();

            // Finger id 3 starts at pixel (100, 200); nothing reaches the handler until the next
            // Frame.
            Input.SetTouches(new Touch(3, new Vector2(100, 200), TouchPhase.Began));
            Host.Frame();
            InputPointer p = Assert.Single(catcher.Assigned);
            // A pointer's first frame has zero delta, and claiming it sets its state to Used.
            Assert.Equal((3, InputState.Used, new Vector2(100, 200), Vector2.zero), (p.FingerIndex, p.State, p.ScreenPosition, p.ScreenDelta));

            Input.SetTouches(new Touch(3, new Vector2(130, 240), TouchPhase.Moved));
            Host.Frame();
            Assert.Single(catcher.Assigned); // a claimed pointer is not offered again
            // The delta is the change since the last frame: (130 - 100, 240 - 200) = (30, 40).
            Assert.Equal(new Vector2(30, 40), p.ScreenDelta);

            Input.SetTouches(new Touch(3, new Vector2(130, 240), TouchPhase.Ended));
            Host.Frame();
            Assert.Same(p, Assert.Single(catcher.Released));
            Assert.True(p.IsReleased);
            // After the frame, InputManager.FrameCount has caught up with the engine's frame
            // counter.
            Assert.Equal(Time.frameCount, InputManager.FrameCount);
            Assert.Empty(Host.Exceptions);
        }

        [Fact]
        public void InputManager_DeltaTime_SpansAWholeFrame()
        {
            BuildHub();
            Host.Frame();
            // The 40 ms sleep falls between two frames; the asserts check 30 ms to leave room for
            // coarse timer resolution.
            Thread.Sleep(40);
            Host.Frame();

            Assert.True(InputManager.DeltaTime >= 0.03f, "DeltaTime " + InputManager.DeltaTime);
            Assert.True(InputManager.TimeSinceStartup >= 0.03);
        }

        [Fact]
        public void Mouse_OnAKeyboardPlatform_IsOfferedOncePerPress_AndOnlyWithoutTouches()
        {
            // On a desktop platform the mouse is read as a pointer; the default iPhone platform
            // ignores it.
            Application.platform = RuntimePlatform.WindowsPlayer;
            Catcher catcher = BuildHub();
            // Refusing means the held button stays unclaimed, which is what shows that it is
            // offered only once per press.
            catcher.Claim = false;

            Input.SetMousePosition(new Vector3(10, 20, 0));
            Input.SetMouseButton(0, true);
            Host.Frame();
            InputPointer p = Assert.Single(catcher.Assigned);
            Assert.Equal(InputPointer.NoInteraction, p.State); // refused: not offered again while held
            Input.SetMousePosition(new Vector3(15, 20, 0));
            Host.Frame();
            Assert.Single(catcher.Assigned);
            Assert.Equal(new Vector2(15, 20), p.ScreenPosition);

            Input.SetMouseButton(0, false);
            Host.Frame();
            Assert.Same(p, Assert.Single(catcher.Released)); // every handler hears of it
            Assert.True(p.IsReleased);
            // A new press after the release produces a second offer, so the count goes to 2.
            Input.SetMouseButton(0, true);
            Host.Frame();
            Assert.Equal(2, catcher.Assigned.Count);
            Input.SetMouseButton(0, false);
            Host.Frame();

            // While a finger is down the mouse is not read.
            Input.SetTouches(new Touch(0, new Vector2(50, 50), TouchPhase.Began));
            Input.SetMouseButton(0, true);
            Host.Frame();
            Assert.Equal(new Vector2(50, 50), catcher.Positions.Last());
            Assert.Equal(3, catcher.Assigned.Count);
            Assert.Empty(Host.Exceptions);
        }

        [Fact]
        public void Touches_TakeOwnPointers_AndOnATouchPlatformTheMouseIsIgnored()
        {
            // Runs on the default iPhone platform set in the constructor.
            Catcher catcher = BuildHub();

            // The mouse press produces no offer on a touch platform.
            Input.SetMouseButton(0, true);
            Host.Frame();
            Assert.Empty(catcher.Assigned);

            Input.SetTouches(new Touch(1, new Vector2(1, 1), TouchPhase.Began), new Touch(2, new Vector2(2, 2), TouchPhase.Began));
            Host.Frame();
            // Distinct shows that each finger got its own pointer object.
            Assert.Equal(2, catcher.Assigned.Distinct().Count());
            // Canceled releases finger 1 just as Ended would, while finger 2 stays Stationary and
            // is not released.
            Input.SetTouches(new Touch(1, new Vector2(1, 1), TouchPhase.Canceled), new Touch(2, new Vector2(2, 2), TouchPhase.Stationary));
            Host.Frame();
            Assert.Equal(1, Assert.Single(catcher.Released).FingerIndex);
            Assert.Equal(2, catcher.Assigned.Count);

            // A refused finger that is still down keeps its pointer: a second finger takes another,
            // and the first is not offered again.
            Input.SetTouches(new Touch(2, new Vector2(2, 2), TouchPhase.Ended));
            Host.Frame();
            catcher.Claim = false;
            Input.SetTouches(new Touch(3, new Vector2(3, 3), TouchPhase.Began));
            Host.Frame();
            catcher.Claim = true;
            Input.SetTouches(new Touch(3, new Vector2(3, 3), TouchPhase.Stationary), new Touch(4, new Vector2(4, 4), TouchPhase.Began));
            Host.Frame();
            Host.Frame();
            Assert.Equal(new[] { 3, 4 }, catcher.Assigned.Skip(2).Select(p => p.FingerIndex));
            // The refused pointer keeps NoInteraction, because Catcher only changes state when it
            // claims.
            Assert.Equal(InputPointer.NoInteraction, catcher.Assigned[2].State);
            Assert.Empty(Host.Exceptions);
        }

        // ---------------- 2. keys, axes and devices ----------------

        [Fact]
        public void Devices_HoldTheKeyAndAxisTablesOfTheirController()
        {
            // Two connected joysticks give the first two gamepad slots their names and connected
            // status.
            Input.SetJoystickNames("Pad A", "Pad B");
            var manager = new InputManager(true, 2, true);
            // Reads the named field from the manager, because the device list is not public.
            List<InputDevice> devices = Saved.Get<List<InputDevice>>(manager, "_devices");

            Assert.Equal(new[] { ControllerId.One, ControllerId.Two }, new[] { devices[0].Controller, devices[1].Controller });
            // Only two gamepad slots are filled here, so the third stays null.
            Assert.Null(devices[2]);
            // The keyboard-and-mouse device is stored at the index given by the
            // ControllerId.KeyboardMouse value.
            InputDevice keyboard = devices[(int)ControllerId.KeyboardMouse];
            Assert.Equal(22, keyboard.Keys.Count);
            Assert.Equal(3, Saved.Get<List<InputAxis>>(keyboard, "_axes").Count);
            // Keyboard keys name no joystick, which is shown by a joystick index of -1 on every
            // key.
            Assert.All(keyboard.Keys, k => Assert.Equal((ControllerId.KeyboardMouse, -1), (Saved.Get<ControllerId>(k, "_controller"), Saved.Get<int>(k, "_joyIndex"))));

            InputDevice pad = devices[1];
            Assert.Equal((true, "Pad B"), (Saved.Get<bool>(pad, "_connected"), Saved.Get<string>(pad, "_deviceName")));
            Assert.Equal(20, pad.Keys.Count);
            // Key index 19 is named Button20 but maps to Joystick2Button19: names count from 1,
            // KeyCodes from 0, and devices[1] uses joystick 2.
            Assert.Equal("Button20", Saved.Get<string>(pad.Keys[19], "_name"));
            Assert.Equal(KeyCode.Joystick2Button19, Saved.Get<KeyCode>(pad.Keys[19], "_keyCode"));
            Assert.All(pad.Keys, k => Assert.Equal(1, Saved.Get<int>(k, "_joyIndex"))); // the joystick, not the button
            List<InputAxis> axes = Saved.Get<List<InputAxis>>(pad, "_axes");
            // Axis index 9 gets the id Gamepad2Axis10 and the name Axis10, with the same
            // off-by-one numbering as the keys.
            Assert.Equal(("Gamepad2Axis10", "Axis10", 9), (Saved.Get<string>(axes[9], "_id"), Saved.Get<string>(axes[9], "_name"), Saved.Get<int>(axes[9], "_axisIndex")));

            // A device built for a controller with no joystick name reports itself as not
            // connected, with the default name.
            var absent = new InputDevice(ControllerId.Three);
            Assert.Equal((false, "Unknown device"), (Saved.Get<bool>(absent, "_connected"), Saved.Get<string>(absent, "_deviceName")));
            // Counts of zero and anything above SupportedGamepads are rejected by throwing.
            Assert.Throws<Exception>(() => manager.InitializeGamePads(0));
            Assert.Throws<Exception>(() => manager.InitializeGamePads(InputDevice.SupportedGamepads + 1));
        }

        // ---------------- 3. pixel layout ----------------

        static Camera BuildCamera()
        {
            // The camera leaves orthographicSize at its default and sits at z = -10 so that
            // objects at z >= 0 are in front of it.
            var cam = new GameObject("Camera").AddComponent<Camera>();
            cam.orthographic = true;
            cam.transform.position = new Vector3(0, 0, -10);
            return cam;
        }

        [Fact]
        public void PixelPlaceAndSize_LayOutAnObjectInPixelsOfTheScreen()
        {
            PixelPlace place = null;
            Scale9Quad panel = null;
            Host.BuildScene(() =>
            {
                BuildCamera();
                var go = new GameObject("Panel");
                go.transform.position = new Vector3(0, 0, 3);
                var position = new PixelPosition();
                // Kit.Set writes the serialized field by name, because these fields have no public
                // setters.
                Kit.Set(position, "position", new Vector2(100, -50));
                Kit.Set(position, "xMode", PixelSizeMode.AbsolutePixels);
                Kit.Set(position, "yMode", PixelSizeMode.AbsolutePixels);
                Kit.Set(position, "anchor", TextAnchor.UpperLeft);
                place = go.AddComponent<PixelPlace>();
                Kit.Set(place, "parameters", position);
                panel = go.AddComponent<Scale9Quad>();
                var size = go.AddComponent<PixelSize>();
                Kit.Set(size, "widthMode", PixelSizeMode.ScreenPercent);
                Kit.Set(size, "size", new Vector2(0.5f, 0));
            });
            // Layout is applied during the frame, not when the components are added.
            Host.Frame();

            // Trace: UpperLeft sits at pixel (-512, 384) from the centre; adding (100, -50) gives
            // (-412, 334), which is scaled by Px, while z stays at the object's 3.
            Near(new Vector3((100 - 512) * Px, (384 - 50) * Px, 3), place.transform.position);
            // ScreenPercent with 0.5 takes half the 1024-pixel width, i.e. 512 pixels in world
            // units.
            Assert.Equal(512 * Px, panel.Size2.x, 4);
            Assert.Equal(10f, panel.Size2.y); // None keeps the object's own height
            Assert.Empty(Host.Exceptions);

            // A sized object with no placement in its scene sets up the shared transformations itself.
            PixelTransformations.Dispose();
            Host.BuildScene(() =>
            {
                BuildCamera();
                var go = new GameObject("Bar");
                panel = go.AddComponent<Scale9Quad>();
                Kit.Set(go.AddComponent<PixelSize>(), "widthMode", PixelSizeMode.AbsolutePixels);
            });
            Host.Frame();
            // AbsolutePixels with a size left at its default of zero gives zero width, and no
            // exception is raised even though no PixelPlace exists.
            Assert.Equal(0f, panel.Size2.x);
            Assert.Empty(Host.Exceptions);
        }

        [Fact]
        public void CalculateScale_FollowsEachModeOnAWideScreen()
        {
            // A 2:1 screen makes the aspect terms non-zero when measured against 4:3.
            Screen.width = 1536;
            Screen.height = 768;
            BuildCamera();
            PixelTransformations.Initialize();
            PixelTransformations pt = PixelTransformations.Current;

            // ScaleRelative leaves 3 unchanged at a height of 768; the 1536-high case below halves
            // it, so it scales against a 768-pixel height.
            Assert.Equal(3f, pt.CalculateScale(3, 9, PixelSizeMode.ScaleRelative, true, 0), 4);
            // ScreenRelative with -36 means the screen width minus 36 pixels: 1500 pixels,
            // converted to world units.
            Assert.Equal((1536 - 36) * Px, pt.CalculateScale(-36, 9, PixelSizeMode.ScreenRelative, true, 0), 4);
            // With the flag false, the percentage is taken of the height: 0.25 * 768 = 192 pixels.
            Assert.Equal(768 * 0.25f * Px, pt.CalculateScale(0.25f, 9, PixelSizeMode.ScreenPercent, false, 0), 4);
            // The value is scaled by 1 plus the excess aspect over 4:3: 2 * (1 + (2 - 1.333)) =
            // 3.333.
            Assert.Equal(2f * (1 + (2f - 4f / 3f)), pt.CalculateScale(2, 9, PixelSizeMode.AspectRelative, true, 0), 4);
            Assert.Equal(2f + 2f * (2f - 4f / 3f) * 15.000006f, pt.CalculateScale(2, 9, PixelSizeMode.AspectClamped, true, 0), 3);
            // None ignores the value and returns the second argument, the object's own size.
            Assert.Equal(9f, pt.CalculateScale(2, 9, PixelSizeMode.None, true, 0));
            // LowerRight is half the width right and half the height down from the centre: (768,
            // -384).
            Assert.Equal(new Vector2(768, -384), pt.GetScreenPosition(TextAnchor.LowerRight));

            // A 4:3 screen that is taller halves ScaleRelative and gives no aspect clamp.
            Screen.width = 2048;
            Screen.height = 1536;
            // UpdateScale has to be called after the screen size changes, or the earlier scale
            // would still be used.
            pt.UpdateScale();
            Assert.Equal(1.5f, pt.CalculateScale(3, 9, PixelSizeMode.ScaleRelative, true, 0), 4);
            Assert.Equal(2f, pt.CalculateScale(2, 9, PixelSizeMode.AspectClamped, true, 0), 4);
            // With a half-height of 768 pixels, one pixel is 5/768 units, so 10 pixels give 0.065.
            Assert.Equal(5f / 768f * 10, pt.PixelsToWorld(10, 40), 5); // an unknown layer uses layer 0
        }

        // ---------------- 4. XML for Unity objects ----------------

        static XmlNode Reparse(XmlNode node)
        {
            // Writes the node out as text and parses it back, so the asserts check what survives
            // serialization, not the node in memory.
            var xml = new XmlCollection();
            xml.LoadData(node.ToString());
            return xml.Root;
        }

        [Fact]
        public void GameObject_ToXmlAndBack_RebuildsTreeComponentsAndJoints()
        {
            Host.BuildScene(() =>
            {
                // Collider materials are looked up in the scene's ResourceCollector; a scene holds its lists empty, not null.
                var resources = new GameObject("Resources").AddComponent<ResourceCollector>();
            });
            // The source object is built outside the scene, with a rotated, physically jointed
            // parent and a child carrying several colliders and a game component.
            var source = new GameObject("Crate");
            source.layer = 4;
            source.tag = "Player";
            source.transform.localPosition = new Vector3(1, 2, 3);
            source.transform.localRotation = Quaternion.Euler(0, 0, 90);
            var body = source.AddComponent<Rigidbody>();
            body.mass = 2.5f;
            body.constraints = RigidbodyConstraints.FreezeRotation;
            body.freezeRotation = true;
            var hinge = source.AddComponent<HingeJoint>();
            hinge.anchor = new Vector3(0, 1, 0);
            hinge.breakForce = 50;
            hinge.breakTorque = 60;
            hinge.useLimits = true;
            hinge.limits = new JointLimits { min = -30, max = 45 };
            source.AddComponent<SphereCollider>().radius = 2;
            var child = new GameObject("Lid");
            child.transform.parent = source.transform;
            child.transform.localPosition = new Vector3(0, 1, 0);
            var box = child.AddComponent<BoxCollider>();
            box.size = new Vector3(2, 0.5f, 2);
            box.isTrigger = true;
            // A disabled collider checks that the enabled flag is written out, not just the
            // collider's shape values.
            box.enabled = false;
            child.AddComponent<CapsuleCollider>().direction = 2;
            child.AddComponent<PixelSize>();

            // Copies into a fresh object named Copy, so every value asserted below must have come
            // through the XML.
            XmlNode node = Reparse(source.ToXml());
            var copy = new GameObject("Copy");
            copy.FromXml(node);

            Assert.Equal((4, "Player"), (copy.layer, copy.tag));
            Near(new Vector3(1, 2, 3), copy.transform.localPosition);
            // Comparing Euler angles gives the 90-degree z rotation back in a form that does not
            // depend on quaternion sign.
            Near(new Vector3(0, 0, 90), copy.transform.localEulerAngles);
            Rigidbody b = copy.GetComponent<Rigidbody>();
            Assert.Equal((2.5f, RigidbodyConstraints.FreezeRotation, true), (b.mass, b.constraints, b.freezeRotation));
            HingeJoint h = copy.GetComponent<HingeJoint>();
            Assert.Equal((50f, 60f, true, -30f, 45f), (h.breakForce, h.breakTorque, h.useLimits, h.limits.min, h.limits.max));
            Near(new Vector3(0, 1, 0), h.anchor);
            Assert.Equal(2f, copy.GetComponent<SphereCollider>().radius);
            // The child is found by name, so its name must survive the round trip as well.
            Transform lid = copy.transform.FindChild("Lid");
            Near(new Vector3(0, 1, 0), lid.localPosition);
            Near(new Vector3(2, 0.5f, 2), lid.GetComponent<BoxCollider>().size);
            Assert.Equal((true, false), (lid.GetComponent<BoxCollider>().isTrigger, lid.GetComponent<BoxCollider>().enabled));
            Assert.Equal(2, lid.GetComponent<CapsuleCollider>().direction);
            Assert.True(lid.gameObject.activeSelf);
            Assert.NotNull(lid.GetComponent<PixelSize>()); // a game component, found by its type name
            Assert.Empty(Host.Exceptions);
        }

        [Fact]
        public void Attributes_RoundTripValueTypes_AndReadShortForms()
        {
            var a = new XmlAttribute("A");
            a.SetVector4(new Vector4(1, 2, 3, 4));
            Assert.Equal(new Vector4(1, 2, 3, 4), a.GetVector4());
            a.SetColor(new Color(1, 0, 0.5f, 1));
            // 0.5 * 255 = 127.5 rounds to 128 when converted to Color32.
            Assert.Equal(new Color32(255, 0, 128, 255), a.GetColor32());
            a.SetColorRGB(new Color(0, 1, 0, 0));
            Assert.Equal(1f, a.GetColor().a); // three values load opaque
            a.SetRect(new Rect(1, 2, 3, 4));
            Assert.Equal(new Rect(1, 2, 3, 4), a.GetRect());
            a.SetAabb2(new Aabb2(-1, -2, 3, 4));
            Assert.Equal((new Vector2(-1, -2), new Vector2(3, 4)), (a.GetAabb2().Min, a.GetAabb2().Max));
            a.SetQuaternion(Quaternion.Euler(10, 20, 30));
            // Angles are compared as Euler values because the quaternion read back may differ
            // slightly in its components.
            Near(new Vector3(10, 20, 30), a.GetQuaternion().eulerAngles);
            Near(new Vector3(0, 0, 90), new XmlAttribute("R", 90f).GetQuaternion().eulerAngles); // one value: about z
            a.SetLayer(new Layer(4));
            // A layer is written by its name, here Water for index 4, while the next line shows
            // that a plain number is read as an index.
            Assert.Equal(("Water", 4), (a.Value, a.GetLayer().Index));
            Assert.Equal(2, new XmlAttribute("L", 2).GetLayer().Index);
        }

        [Fact]
        public void HingeJointSetting_AndEngineComponents_ReadTheirNodes()
        {
            // The joint's break force, axis and motor go out through ToXml and are read back by
            // the setting type.
            XmlNode node = Reparse(new HingeJoint { breakForce = 5, axis = Vector3.up, motor = new JointMotor { force = 7, freeSpin = true } }.ToXml());
            var setting = new HingeJointSetting(node);
            Assert.Equal((5f, 7f, true), (setting.BreakForce, setting.Motor.force, setting.Motor.freeSpin));
            Near(Vector3.up, setting.Axis);
            var partial = new JointSetting(Reparse(new XmlNode("Joint", new XmlAttribute("BreakTorque", 3f))));
            // With only BreakTorque given, the axis keeps its default of -forward.
            Near(-Vector3.forward, partial.Axis); // missing attributes keep the defaults

            var go = new GameObject("Speaker");
            // The node name selects the component to add; pitch, which the node does not give,
            // keeps its default of 1.
            go.LoadComponent(Reparse(new XmlNode("AudioSource", new[] { new XmlAttribute("Volume", 0.25f), new XmlAttribute("Loop", true) })));
            AudioSource source = go.GetComponent<AudioSource>();
            Assert.Equal((0.25f, true, 1f), (source.volume, source.loop, source.pitch));
            go.LoadComponent(Reparse(new XmlNode("Animation", new XmlAttribute("PlayAutomatically", false), new XmlAttribute("CullingType", "BasedOnRenderers"))));
            Assert.Equal((false, AnimationCullingType.BasedOnRenderers), (go.animation.playAutomatically, go.animation.cullingType));
            // A clip range without AddLoopFrame adds the clip without a loop frame.
            Host.BuildScene(() => Kit.Set(new GameObject("Resources").AddComponent<ResourceCollector>(), "Animations", new List<AnimationClip> { new AnimationClip { name = "Wave" } }));
            var xml = new XmlCollection();
            // The clip is referred to by the local name Hi, which the Animations list maps to the
            // Wave clip in the ResourceCollector.
            xml.LoadData("<Animation Clip=\"Hi\"><Animations><Wave LocalName=\"Hi\" Range=\"0 10\"/></Animations></Animation>");
            go.LoadComponent(xml.Root);
            Assert.Equal("Wave", go.animation.clip.name);
            // A node naming an unknown component throws instead of being skipped.
            Assert.Throws<Exception>(() => go.LoadComponent(new XmlNode("NoSuchComponent")));
        }

        // ---------------- 5. debug drawing ----------------

        /// <summary>A scene script that queues shapes on the LineDrawer each frame, after its Update cleared the queue.</summary>
        public class Sketch : MonoBehaviour
        {
            /// <summary>
            /// Makes one of each drawing call, with distinct colours and centres, so the vertices
            /// for each GL mode can be counted and picked out.
            /// </summary>
            void LateUpdate()
            {
                LineDrawer d = LineDrawer.Instance;
                d.DrawLine(new Vector3(0, 0, 1), new Vector3(1, 1, 1), new Color32(255, 0, 0, 255));
                d.DrawLine(new Vector2(0, 0), new Vector2(2, 0));
                d.DrawBoxLines(new Vector2(-1, -1), new Vector2(1, 1), new Color32(0, 255, 0, 255));
                d.DrawQuad(Vector2.zero, Vector2.up, Vector2.one, Vector2.right, new Color32(0, 0, 255, 255));
                d.DrawCircle(new Vector2(5, 0), 2, new Color32(1, 2, 3, 255));
                d.DrawCircle(new Vector2(5, 0), 2, 1, new Color32(4, 5, 6, 255));
                d.DrawCircleLines(new Vector2(-5, 0), 1, new Color32(7, 8, 9, 255));
            }
        }

        /// <summary>
        /// Keeps only the vertices drawn with one GL primitive mode, in the order they were
        /// emitted.
        /// </summary>
        static List<Host.DrawnVertex> Drawn(int mode)
        {
            return Host.Drawn.Where(v => v.Mode == mode).ToList();
        }

        [Fact]
        public void LineDrawer_OnACamera_DrawsTheQueuedShapesThroughGL()
        {
            Host.BuildScene(() =>
            {
                Camera cam = BuildCamera();
                cam.gameObject.AddComponent<LineDrawer>().Material = new Material(Shader.Find("Unlit"));
                new GameObject("Sketch").AddComponent<Sketch>();
            });
            Host.Frame();

            // Lines: one 3D line, then the circle outline (20 segments), then the 2D lines (1 + 4).
            List<Host.DrawnVertex> lines = Drawn(GL.LINES);
            // Counts: the 3D line gives 2 vertices, the 20-segment circle outline gives 40, and
            // the 2D line plus the four box edges give 10.
            Assert.Equal(2 + 40 + 10, lines.Count);
            Near(new Vector3(1, 1, 1), lines[1].Position);
            Assert.True(lines.Skip(2).Take(40).All(v => Mathf.Abs((v.Position - new Vector3(-5, 0, 0)).magnitude - 1) < 1e-4f));
            // Index 42 starts the 2D line at (0, 0) and index 43 ends it at (2, 0), at
            // LineDrawer.DrawDepth rather than z = 0.
            Near(new Vector3(2, 0, LineDrawer.DrawDepth), lines[43].Position);
            // The filled disc: 20 triangles around its centre; quads: the quad and 20 ring slices.
            List<Host.DrawnVertex> triangles = Drawn(GL.TRIANGLES);
            // 20 triangles at 3 vertices each make 60, and all of them take the first disc's
            // colour.
            Assert.Equal(60, triangles.Count);
            Assert.True(triangles.All(v => v.Color == (Color)new Color32(1, 2, 3, 255)));
            List<Host.DrawnVertex> quads = Drawn(GL.QUADS);
            Assert.Equal(4 + 80, quads.Count);
            // The ring of radius 2 and width 1 spans radii 1.5 to 2.5, and each slice vertex lies
            // on one of those two circles.
            Assert.True(quads.Skip(4).All(v => { float r = (v.Position - new Vector3(5, 0, 0)).magnitude; return Mathf.Abs(r - 1.5f) < 1e-4f || Mathf.Abs(r - 2.5f) < 1e-4f; }));
            Assert.Empty(Host.Exceptions);

            Host.Frame();
            // A second frame gives the same 52 line vertices, because Sketch queues its shapes
            // anew each frame.
            Assert.Equal(52, Drawn(GL.LINES).Count); // the queue does not carry over
        }

        [Fact]
        public void LineDrawer_Grid_CoversTheMainCameraView()
        {
            LineDrawer drawer = null;
            Host.BuildScene(() =>
            {
                Camera cam = BuildCamera();
                drawer = cam.gameObject.AddComponent<LineDrawer>();
                drawer.Material = new Material(Shader.Find("Unlit"));
            });
            Host.Frame();
            // Called after the frame so that the main camera's view is set up before the grid
            // reads it.
            drawer.DrawGrid2(1f, Color.white, 1, Color.black);
            drawer.DrawLines();

            // The view is 13.33 x 10 units: 14 columns from -7, 10 rows from -5, each with one sub-line.
            List<Host.DrawnVertex> lines = Drawn(GL.LINES);
            // Two vertices per line; the 14 columns and 10 rows each come with one sub-line,
            // giving 2 * 48 = 96 vertices.
            Assert.Equal(2 * (14 + 14 + 10 + 10), lines.Count);
            Near(new Vector3(-7, -5, LineDrawer.DrawDepth), lines[0].Position);
            // With one subdivision the sub-line falls halfway between columns, at -6.5.
            Near(new Vector3(-6.5f, -5, LineDrawer.DrawDepth), lines[2].Position);
        }

        [Fact]
        public void LineDrawer_DrawBox_QueuesTheFourBandsAroundTheBox()
        {
            LineDrawer drawer = null;
            Host.BuildScene(() => drawer = BuildCamera().gameObject.AddComponent<LineDrawer>());
            // A box from (0, 0) to (10, 10) with a thickness of 2 places each band 1 unit either
            // side of its edge.
            drawer.DrawBox(Vector2.zero, new Vector2(10, 10), new Vector2(2, 2), Color.white);
            drawer.DrawLines();

            // Each band as its x and y range: north, west, east, south, thickness centred on the edges.
            var bands = Drawn(GL.QUADS).Select((v, i) => (v, i)).GroupBy(p => p.i / 4, p => p.v.Position)
                .Select(g => new Rect(g.Min(v => v.x), g.Min(v => v.y), g.Max(v => v.x) - g.Min(v => v.x), g.Max(v => v.y) - g.Min(v => v.y))).ToArray();
            // North covers x -1..11 and y 9..11; the side bands only cover y 1..9, between the
            // north and south bands, so the corners are not drawn twice.
            Assert.Equal(new[] { new Rect(-1, 9, 12, 2), new Rect(-1, 1, 2, 8), new Rect(9, 1, 2, 8), new Rect(-1, -1, 12, 2) }, bands);
        }

        [Fact]
        public void Drawing_DebugShapes_AreDrawnAsLines()
        {
            // A box centred at (1, 1, 1) with size 2 has its corners at 0 and 2; 12 edges at 2
            // vertices each give 24 vertices from 8 distinct points.
            Drawing.DebugDrawBox(new Vector3(1, 1, 1), new Vector3(2, 2, 2), Color.red);
            Assert.Equal(24, Host.Drawn.Count);
            Assert.Equal(8, Host.Drawn.Select(v => v.Position).Distinct().Count());
            Assert.True(Host.Drawn.All(v => v.Position.x == 0 || v.Position.x == 2));

            Host.Drawn.Clear();
            // The circle around (1, 0) with radius 2 starts at its top point, (1, 2), and is drawn
            // as 24 line vertices.
            Drawing.DebugDrawCircle(new Vector2(1, 0), 2, Color.blue);
            Assert.Equal(24, Host.Drawn.Count);
            Near(new Vector3(1, 2, 0), Host.Drawn[0].Position);
            Near(Host.Drawn[0].Position, Host.Drawn[23].Position); // closes on the first point

            Host.Drawn.Clear();
            // The 2D box takes its corners from (0, 0) and (3, 2), and they are emitted top-left,
            // top-right, bottom-right, bottom-left.
            Drawing.DebugDrawBox(new Vector2(0, 0), new Vector2(3, 2), Color.white, 5f);
            Assert.Equal(new[] { new Vector3(0, 2, 0), new Vector3(3, 2, 0), new Vector3(3, 0, 0), new Vector3(0, 0, 0) },
                Host.Drawn.Select(v => v.Position).Distinct().ToArray());
        }
    }
}

using System;
using System.Collections.Generic;
using UE = UnityEngine;

namespace Rapid.Input
{
    /// <summary>
    /// A class which represents a input devise connected to a port.
    /// </summary>
    public sealed class InputDevice
    {
        /// <summary>
        /// Number of game pads supported. Can theoretically
        /// be any number (the Xbox 360 only supports 4).
        /// </summary>
        public static int SupportedGamepads = 11;
        /// <summary>
        /// Number of game pads that can have up to 20 buttons or key mapped.
        /// </summary>
        public static int KeycodebindableGamepads = 4;
        /// <summary>
        /// Maximum number of analog axes supported on a game pad.
        /// </summary>
        public static int MaxGamepadAxes = 10;
        /// <summary>
        /// Maximum number of buttons supported on a game pad.
        /// </summary>
        public static int MaxGamepadButtons = 20;
        /// <summary>
        /// The name of the mouse X axis.
        /// </summary>
        public static string MouseXAxis = "MouseX";
        /// <summary>
        /// The name of the mouse Y axis.
        /// </summary>
        public static string MouseYAxis = "MouseY";
        /// <summary>
        /// The name of the mouse scroll axis.
        /// </summary>
        public static string MouseZAxis = "MouseZ";
        /// <summary>
        /// The input info about this device.
        /// </summary>
        private InputDeviceInfo _deviceInfo;
        /// <summary>
        /// The port where this device is connected.
        /// </summary>
        private ControllerId _controller = ControllerId.None;
        /// <summary>
        /// The game pad index, if this device is a game pad.
        /// </summary>
        private int _gamepadIndex = 0;
        /// <summary>
        /// The device name.
        /// </summary>
        private string _deviceName = "";
        /// <summary>
        /// Is this device still connected to the input system?
        /// </summary>
        private bool _connected = false;
        /// <summary>
        /// Axes that exist on this device.
        /// </summary>
        private List<InputAxis> _axes = new List<InputAxis>(16);
        /// <summary>
        /// Keys that exist on this device.
        /// </summary>
        private List<InputKey> _keys = new List<InputKey>(16);

        /// <summary>
        /// Constructor.
        /// </summary>
        /// <param name="controller">The port where this device is connected.</param>
        public InputDevice(ControllerId controller)
        {
            _controller = controller;
            // The byte cast relies on the enum values matching game pad slots; the same number
            // serves as the index into joystick names.
            _gamepadIndex = (byte)_controller;
            // ControllerId.None gets no keys, axes or name and stays disconnected.
            if (controller == ControllerId.None)
			{
			} else
            if (controller == ControllerId.KeyboardMouse)
			{
				// Keyboard and mouse are always treated as connected, without querying joysticks.
				_connected = true;
				_deviceName = "Keyboard Mouse";
				SetupKeyboardMouseInputs();
			} else
            if (controller <= ControllerId.Four)
            {
                UpdateDeviceName();
                SetupGamepadAxes();
                SetupGamepadKeycodes();
            } else
            {
                UpdateDeviceName();
                // The name is read before throwing, but the object is never returned to the
                // caller.
                throw new NotSupportedException();
            }
        }

        /// <summary>
        /// The port which this device is connected to.
        /// </summary>
        public ControllerId Controller { get { return _controller; } }
        /// <summary>
        /// All keys currently assigned to this device.
        /// </summary>
        public List<InputKey> Keys { get { return _keys; } }

        #region Utility methods
        /// <summary>
        /// Figure out the name of a direct axis.
        /// </summary>
        /// <param name="gamepadIndex">Index of the game pad.</param>
        /// <param name="axisIndex">Index of the axis.</param>
        /// <returns>The name of the axi.</returns>
        public static string GetAxisName(int gamepadIndex, int axisIndex)
        {
            // Game pad numbers are clamped to 1..SupportedGamepads, so index 0 becomes
            // "Gamepad1Axis..." rather than "Gamepad0".
            gamepadIndex = Mathr.Clamp(gamepadIndex, 1, SupportedGamepads);
            // The upper clamp allows MaxGamepadAxes itself, matching the one-based axis numbers
            // the setup code passes: 1 to 10.
            axisIndex = Mathr.Clamp(axisIndex, 0, MaxGamepadAxes);
            return "Gamepad" + gamepadIndex + "Axis" + axisIndex;
        }

        /// <summary>
        /// Returns the name of one of the 10 analog axes on a gamepad.
        /// </summary>
        /// <param name="axisIndex">int</param>
        /// <returns>The name of the axi.</returns>
        public static string GetAxisName(int axisIndex)
        {
            axisIndex = Mathr.Clamp(axisIndex, 0, MaxGamepadAxes);
            return "Axis" + axisIndex;
        }

        /// <summary>
        /// Figure out the name of a game pad's button.
        /// </summary>
        /// <param name="buttonIndex">int</param>
        /// <returns>The name of the button.</returns>
        public static string GetButtonName(int buttonIndex)
        {
            // Clamped to 0..MaxGamepadButtons inclusive, so one-based numbers 1 to 20 pass through
            // unchanged.
            buttonIndex = Mathr.Clamp(buttonIndex, 0, MaxGamepadButtons);
            return "Button" + buttonIndex;
        }

        /// <summary>
        /// Update the device name.
        /// </summary>
        public void UpdateDeviceName()
        {
            // Keyboard and mouse keep their fixed name and connected state, never taken from the
            // joystick list.
            if (_controller == ControllerId.KeyboardMouse)
            {
                return;
            }

            string[] names = UE.Input.GetJoystickNames();
            UpdateDeviceName(names);
        }

        /// <summary>
        /// Update the device name.
        /// </summary>
        public void UpdateDeviceName(string[] names)
        {
            // A game pad is connected only while the joystick name list reaches its index;
            // otherwise it is marked disconnected with a placeholder name.
            if (_gamepadIndex >= 0 && _gamepadIndex < names.Length)
            {
                _connected = true;
                _deviceName = names[_gamepadIndex];
            }
            else
            {
                _connected = false;
                _deviceName = "Unknown device";
            }
        }

        /// <summary>
        /// Sets up keyboard and mouse inputs.
        /// </summary>
        private void SetupKeyboardMouseInputs()
        {
            // Delete garbage information.
            _keys      = _keys ?? new List<InputKey>(16);
		    // Clearing before adding keeps repeated setup from duplicating keys.
		    _keys.Clear();

            // Keyboard keys.
            _keys.Add(new InputKey(UE.KeyCode.W, ""));
            _keys.Add(new InputKey(UE.KeyCode.A, ""));
            _keys.Add(new InputKey(UE.KeyCode.S, ""));
            _keys.Add(new InputKey(UE.KeyCode.D, ""));
            _keys.Add(new InputKey(UE.KeyCode.Q, ""));
            _keys.Add(new InputKey(UE.KeyCode.E, ""));
            _keys.Add(new InputKey(UE.KeyCode.F, ""));
            _keys.Add(new InputKey(UE.KeyCode.R, ""));
            _keys.Add(new InputKey(UE.KeyCode.UpArrow, ""));
            _keys.Add(new InputKey(UE.KeyCode.DownArrow, ""));
            _keys.Add(new InputKey(UE.KeyCode.LeftArrow, ""));
            _keys.Add(new InputKey(UE.KeyCode.RightArrow, ""));
            _keys.Add(new InputKey(UE.KeyCode.Space, ""));
            _keys.Add(new InputKey(UE.KeyCode.Return, ""));
            _keys.Add(new InputKey(UE.KeyCode.LeftShift, ""));
            _keys.Add(new InputKey(UE.KeyCode.LeftControl, ""));
            _keys.Add(new InputKey(UE.KeyCode.Tab, ""));
            _keys.Add(new InputKey(UE.KeyCode.Escape, ""));

            // Mouse keys.
            _keys.Add(new InputKey(UE.KeyCode.Mouse0, ""));
            _keys.Add(new InputKey(UE.KeyCode.Mouse1, ""));
            _keys.Add(new InputKey(UE.KeyCode.Mouse2, ""));
            _keys.Add(new InputKey(UE.KeyCode.Mouse3, ""));

            // Delete garbage information.
            _axes      = _axes ?? new List<InputAxis>(4);
		    // Clearing before adding keeps repeated setup from duplicating the three mouse axes.
		    _axes.Clear();

            // Mouse axes.
            _axes.Add(new InputAxis(ControllerId.KeyboardMouse, 0, MouseXAxis, MouseXAxis));
            _axes.Add(new InputAxis(ControllerId.KeyboardMouse, 1, MouseYAxis, MouseYAxis));
            _axes.Add(new InputAxis(ControllerId.KeyboardMouse, 2, MouseZAxis, MouseZAxis));
        }

        /// <summary>
        /// Generates all 10 axes mapped to this game pad.
        /// </summary>
        public void SetupGamepadAxes()
        {
            _axes = new List<InputAxis>(MaxGamepadAxes);
            // Axis names are one-based for both game pad and axis: game pad index 0, loop index 0
            // gives "Gamepad1Axis1" with label "Axis1".
            int gamepadNumber = _gamepadIndex + 1;
            ControllerId controllerId = (ControllerId)(byte)_gamepadIndex;

            for (int i = 0; i < MaxGamepadAxes; ++i)
            {
                // The stored axis index stays zero-based while the names are one-based.
                _axes.Add(new InputAxis(controllerId, i, GetAxisName(gamepadNumber, i + 1), GetAxisName(i + 1)));
            }
        }

        /// <summary>
        /// Generates all 20 keycodes mapped to this game pad.
        /// </summary>
        public void SetupGamepadKeycodes()
        {
            _keys = new List<InputKey>(MaxGamepadButtons);
            int port = _gamepadIndex;

            for (int i = 0; i < MaxGamepadButtons; ++i)
            {
                // Key names are one-based ("Button1" to "Button20") while the joystick key lookup
                // gets the zero-based index.
                _keys.Add(new InputKey(InputKey.GetJoystickKey(port, i), GetButtonName(i + 1)));
            }
        }
        #endregion
    }
}

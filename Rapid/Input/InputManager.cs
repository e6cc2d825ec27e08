/*
 * Turns mouse and touch input into InputPointer objects and offers each new pointer to registered
 * IPointerHandler instances. It also tracks frame time and allocates InputDevice slots. Update
 * drives everything: it refreshes the static time fields, then, unless input is locked,
 * UpdatePointers reads touches or falls back to the left mouse button. A pointer starts Released,
 * is offered through AssignPointerInternal to handlers in registration order, and is not offered
 * again until RemovePointer resets it and notifies every handler. The constructor stores itself in
 * the static Current, so the most recently created instance is the one reached globally until
 * Dispose clears it.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

namespace Rapid.Input
{
    public class InputManager
    {
        /// <summary>
        /// Set by every constructor call and cleared by Dispose, so it holds only the most recently
        /// created manager.
        /// </summary>
        public static InputManager Current = null;

        /// <summary>
        /// Per-instance start point; TimeSinceStartup is measured from here, not from Unity's own
        /// startup time.
        /// </summary>
        private readonly DateTime _startupTime = DateTime.UtcNow;

        /// <summary>
        /// Static copies refreshed in UpdateTime so they can be read without a manager reference;
        /// InputPointer.Assign reads FrameCount.
        /// </summary>
        public static int FrameCount = 0;
        public static double TimeSinceStartup = 0;
        public static float DeltaTime = 0;

        private bool _platformHasKeyboardMouse = true;
        private bool _inputLocked = false;

        public bool EnableTouch {get;set;}

        /// <summary>
        /// Touch is enabled from the argument, but the mouse fallback flag comes from the platform,
        /// not from keyboardMouse, which only decides whether a device slot is created.
        /// </summary>
        public InputManager(bool keyboardMouse, int gamepads, bool touch)
        {
            Current = this;

            EnableTouch = touch;
            _platformHasKeyboardMouse = PlatformHasKeybardMouse();

            if (keyboardMouse)
            {
                InitializeKeyboardMouse();
            }

            if (gamepads > 0)
            {
                InitializeGamePads(gamepads);
            }            
        }

        public static void Dispose()
        {
            Current = null;
        }

        /// <summary>
        /// True for the listed desktop, editor, web and Windows Store player platforms; every other
        /// platform returns false, which turns off the mouse fallback when touch is enabled.
        /// </summary>
        public static bool PlatformHasKeybardMouse()
        {
            switch (Application.platform)
            {
                case RuntimePlatform.OSXEditor:
                case RuntimePlatform.OSXPlayer:
                case RuntimePlatform.WindowsPlayer:
                case RuntimePlatform.WindowsEditor:
                case RuntimePlatform.OSXWebPlayer:
                case RuntimePlatform.OSXDashboardPlayer:
                case RuntimePlatform.WindowsWebPlayer:
                case RuntimePlatform.LinuxPlayer: 
                case RuntimePlatform.NaCl:   
                case RuntimePlatform.MetroPlayerX86: 
                case RuntimePlatform.MetroPlayerX64:
                case RuntimePlatform.MetroPlayerARM:
                case RuntimePlatform.FlashPlayer:
                    return true;

                default:
                    return false;
            }
        }

        /// <summary>
        /// Called once a frame from Update, so DeltaTime spans a whole frame. The first call
        /// measures from zero, which is the startup time.
        /// </summary>
        protected virtual void UpdateTime()
        {
            FrameCount = Time.frameCount;
            var now = DateTime.UtcNow;
            var lastTime = TimeSinceStartup;

            // Example: with construction at t and calls at t+0.016 and t+0.033, DeltaTime is 0.016
            // and then 0.017 seconds.
            TimeSinceStartup = (now - _startupTime).TotalSeconds;
            DeltaTime = (float)(TimeSinceStartup - lastTime);
        }

        public virtual void Update()
        {
            UpdateTime();

            // Time keeps advancing while locked and only pointer updates are skipped, so DeltaTime
            // is still one frame long when input resumes.
            if (_inputLocked)
                return;

            UpdatePointers();
        }

        public virtual void LateUpdate()
        {
            // UpdateTime is not called here, so DeltaTime spans a frame rather than the time
            // between Update and LateUpdate.
        }

        /// <summary>
        /// Handlers are offered pointers in registration order, so the first registered handler has
        /// first claim; a duplicate registration is logged and ignored.
        /// </summary>
        public void Register(IPointerHandler handler)
        {
            if (_pointerHandlers.Contains(handler))
            {
                Debug.Log("Handler already registered");
                return;
            }

            _pointerHandlers.Add(handler);
        }
               

        /// <summary>
        /// Resets the pointer, which releases any assigned object, then tells every handler to
        /// release it; a null pointer is ignored.
        /// </summary>
        public void RemovePointer( InputPointer pointer )
        {
            ReleasePointerInternal(pointer);
        }

        /// <summary>
        /// Linear search by finger id; returns null when no pointer carries this touch's finger,
        /// which UpdateTouch treats as a new touch.
        /// </summary>
        public InputPointer GetPointer(ref Touch touch)
        {
            for (var i = 0; i < _pointers.Count;i++ )
            {
                var p = _pointers[i];
                if (p.FingerIndex == touch.fingerId)
                {
                    return p;
                }
            }

            return null;
        }

        /// <summary>
        /// Reuses the first pointer that is Released; a NoInteraction pointer still belongs to a
        /// finger that is down. Only if none is free does it grow the list, which has no upper limit.
        /// </summary>
        internal InputPointer GetFreePointer()
        {
            for (var i = 0; i < _pointers.Count; i++)
            {
                var p = _pointers[i];
                if (p.IsReleased)
                {
                    return p;
                }
            }

            var newPointer = new InputPointer();
            _pointers.Add(newPointer);
            return newPointer;
        }

        internal void UpdatePointers()
        {
            if (EnableTouch)
            {
                var touchCount = UnityEngine.Input.touchCount;
                // With touch enabled, the mouse is read only on frames with no touches and only on
                // platforms that have keyboard and mouse.
                if (touchCount == 0 && _platformHasKeyboardMouse)
                {
                    UpdateInputComputer();
                }

                for (var i = 0; i < touchCount; i++)
                {
                    var touch = UnityEngine.Input.GetTouch(i);

                    switch (touch.phase)
                    {
                        // Ended or canceled touches free their pointer; the other listed phases
                        // update the pointer, creating one the first time the finger is seen.
                        case TouchPhase.Canceled:
                        case TouchPhase.Ended:
                            RemoveTouch(ref touch);
                            continue;
                        case TouchPhase.Began:
                        case TouchPhase.Stationary:
                        case TouchPhase.Moved:
                            UpdateTouch(ref touch);
                            continue;
                        default:
                            continue;
                    }
                }
            }
            else
            {
                UpdateInputComputer();
            }
        }

        /// <summary>
        /// Only the left button is read, and it always drives pointer 0, which is created if the
        /// list is empty.
        /// </summary>
        internal void UpdateInputComputer()
        {
            if (UnityEngine.Input.GetMouseButtonDown(0))
            {

                if (_pointers.Count <= 0)
                    _pointers.Add(new InputPointer());

                var p = _pointers[0];

                // A new press forces the pointer back to Released with zero delta, so the test
                // below passes and the press is offered to handlers again.
                p.State = InputPointer.Released;
                p.Assign(UnityEngine.Input.mousePosition);

                if (p.State == InputPointer.Released)
                {
                    AssignPointerInternal(p);
                }
            }
            else if (UnityEngine.Input.GetMouseButton(0))
            {
                // Button held but no pointer exists yet: the pointer is created and placed just as
                // on a press.
                if (_pointers.Count <= 0)
                {
                    _pointers.Add(new InputPointer());
                    _pointers[0].State = InputPointer.Released;
                    _pointers[0].Assign(UnityEngine.Input.mousePosition);
                }

                var p = _pointers[0];
                p.ScreenPosition = UnityEngine.Input.mousePosition;

                // Only a pointer that no handler has seen is offered; once it is NoInteraction or
                // claimed, holding the button just moves it.
                if (p.State == InputPointer.Released)
                {
                    AssignPointerInternal(p);
                }
            }
            else if (UnityEngine.Input.GetMouseButtonUp(0))
            {
                // Release is forwarded only when pointer 0 is not already Released, so a button-up
                // with nothing pressed does not notify handlers.
                if (_pointers.Count > 0 && _pointers[0].State != InputPointer.Released)
                {                   
                    RemovePointer (_pointers[0]);
                }
            }
        }

        internal void AssignPointerInternal( InputPointer pointer )
        {
            // Outside play mode pointers are never offered and stay Released.
            if (!Application.isPlaying)
                return;

            if (AssignPointer(pointer))
            {
                // An accepting handler may set its own state, such as Dragging; only a pointer
                // still at Released becomes NoInteraction, so it is not offered again next frame.
                if (pointer.State == InputPointer.Released)
                {
                    pointer.State = InputPointer.NoInteraction;
                }

                return;
            }

            // No handler took it: NoInteraction marks the pointer as busy but unclaimed until it
            // is released.
            pointer.State = InputPointer.NoInteraction;
        }

        internal void ReleasePointerInternal(InputPointer pointer)
        {
            if (pointer == null)
                return;

            pointer.Reset();
            ReleasePointer(pointer);
        }

        internal InputPointer AddTouch(ref Touch touch)
        {

            for (var i = 0; i < _pointers.Count; i++)
            {
                var p = _pointers[i];
                // Reuses the first pointer with a negative finger id before falling back to
                // GetFreePointer.
                if (p.FingerIndex < 0)
                {
                    p.State = InputPointer.Released;
                    p.AssignTouch(ref touch);
                    return p;
                }
            }

            // Five or more pointers only logs a warning; the new pointer is still added.
            if (_pointers.Count >= 5)
            {
                Debug.LogWarning("Max pointers reached");
            }

            var newPointer = GetFreePointer();
            newPointer.AssignTouch(ref touch);

            return newPointer;

        }

        internal void RemoveTouch(ref Touch touch)
        {
            RemovePointer(GetPointer(ref touch));            
        }

        internal void UpdateTouch(ref Touch touch)
        {
            var p = GetPointer(ref touch);
            if (p == null)
            {
                p = AddTouch(ref touch);
            }

            if (p == null)
                return;

            // Setting ScreenPosition moves the old position into the previous one, so ScreenDelta
            // reports this frame's movement.
            p.Touch = touch;
            p.ScreenPosition = touch.position;

            if (p.State == InputPointer.Released)
            {
                AssignPointerInternal(p);
            }
        }

        protected virtual bool AssignPointer(InputPointer pointer)
        {
            if (pointer == null)
            {
                if (Application.isEditor)
                    Debug.LogWarning("Null pointer");
                return false;
            }

            // Handlers that cannot receive pointers are skipped; the first one to accept ends the
            // search, and later handlers never see the pointer.
            for (var i = 0; i < _pointerHandlers.Count; i++)
            {
                var handler = _pointerHandlers[i];
                if (!handler.CanReceivePointers)
                    continue;

                if (handler.AssignPointer(pointer))
                {
                    return true;
                }
            }

            return false;
        }

        protected virtual void ReleasePointer(InputPointer pointer)
        {
            if (pointer == null)
            {
                if (Application.isEditor)
                    Debug.LogWarning("Null pointer");

                return;
            }

            // Every handler is told, whether or not it claimed the pointer; the state is then
            // forced to Released so the pointer can be reused.
            for (var i = 0; i < _pointerHandlers.Count; i++)
            {
                _pointerHandlers[i].ReleasePointer(pointer);
            }

            pointer.State = InputPointer.Released;
        }

        private void AllocateDeviceList()
        {
            if (_devices != null)
                return;

            // One slot fewer than ControllerId has values; the list is filled with nulls so slots
            // can be set by index, and the power-of-two size only sets the capacity.
            int count = (System.Enum.GetValues(typeof(ControllerId)).Length - 1);

            _devices = _devices ?? new List<InputDevice>(Mathr.ClosestNextPowerOfTwo(count) );

            for (int i = 0; i < count; i++)
            {
                _devices.Add(null);
            }
        }

        public void InitializeKeyboardMouse()
        {
            AllocateDeviceList();

            var index = (int)ControllerId.KeyboardMouse;
            var dev = _devices[index];

            // An existing keyboard/mouse device that has keys is kept; anything else in its slot
            // is replaced.
            if (dev != null && dev.Controller == ControllerId.KeyboardMouse && dev.Keys != null && dev.Keys.Count > 0)
                return;

            _devices[index] = new InputDevice(ControllerId.KeyboardMouse);
        }

        public void InitializeGamePads(int count)
        {
            if (count <= 0)
                throw new Exception("Number of gamepads must be > 0");            

            AllocateDeviceList();
            
            // The list is allocated before this check, so a rejected count still leaves the device
            // slots created.
            if (count > InputDevice.SupportedGamepads)
                throw new Exception("Max supported gamepads are " + InputDevice.SupportedGamepads + ".");


            for (int i = 0; i < count; i++)
            {
                // Gamepad i lives at index i with the ControllerId of the same number; a slot
                // already holding that id keeps its device.
                var id = (ControllerId)(byte)i;
                var dev = _devices[i];

                if (dev == null || dev.Controller != id)
                    _devices[i] = new InputDevice(id);
            }


            var keyboardMouseIndex = (int)ControllerId.KeyboardMouse;

            // Slots past the requested count are cleared, except the keyboard/mouse slot, so
            // calling again with fewer gamepads drops the extra ones.
            for (int i = count; i < _devices.Count; i++)
            {
                if (i == keyboardMouseIndex)
                    continue;

                _devices[i] = null;
            }
        }

        /// <summary>
        /// Returns the live list, not a copy, so callers see and can change the manager's pointers.
        /// </summary>
        public List<InputPointer> Pointers
        {
            get
            {
                return _pointers;
            }
        }                

        private List<InputPointer> _pointers = new List<InputPointer> ( 8 );


        private List<InputDevice> _devices = null;
        private List<IInput> _customInputs = null;

        private List<IPointerHandler> _pointerHandlers = new List<IPointerHandler>(4);

    }
}

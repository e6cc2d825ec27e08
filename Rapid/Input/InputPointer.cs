/*
 * Holds one mouse or touch contact: its state code, its current and previous screen positions, the
 * Touch it came from and the interactive object bound to it. Assign and AssignTouch start a
 * contact with zero movement, the ScreenPosition setter tracks movement between sets, and Reset
 * unbinds the object and returns the pointer to Released.
 */
using UnityEngine;
using Rapid.Unity;

namespace Rapid.Input
{
    public class InputPointer
    {
        /// <summary>
        /// State codes; InputManager offers only Released pointers to handlers, and handlers may
        /// set the other codes.
        /// </summary>
        public const int Released = 0;
        public const int NoInteraction = 1;
        public const int GuiInteraction = 2;
        public const int Dragging = 3;

        public InputPointer()
        {
            Reset();
        }

        private int _assignedFrame = -1;

        private Touch _touch = new Touch ();
        private int _state = Released;        
        private Vector2 _screenPosition = Vector2.zero;
        private Vector2 _lastScreenPosition = Vector2.zero;
        private IInteractive _assignedObject = null;

        public IInteractive AssignedObject { set { _assignedObject = value; } }
               
        public int FingerIndex
        {
            get
            {
                return _touch.fingerId;
            }
        }

        public Touch Touch
        {
            get
            {
                return _touch;
            }
            internal set
            {
                _touch = value;             
            }
        }

        public int State
        {
            get
            {
                return _state;
            }
            set
            {
                _state = value;
            }
        }

        public Vector2 ScreenPosition
        {
            get
            {
                return _screenPosition;
            }
            set
            {
                // Each set shifts the old value back, so ScreenDelta is the change over the last
                // set: (10,5) followed by (14,8) gives (4,3).
                _lastScreenPosition = _screenPosition;
                _screenPosition = value;
            }
        }

        public Vector2 ScreenDelta
        {
            get
            {
                return _screenPosition - _lastScreenPosition;
            }
        }

        /// <summary>
        /// Counts NoInteraction as free too, unlike IsReleased, which is what GetFreePointer
        /// checks.
        /// </summary>
        public bool IsFree
        {
            get
            {
                return _state == Released || _state == NoInteraction;
            }
        }

        public bool IsReleased
        {
            get
            {
                return _state == Released;
            }
        }
                
        public void Reset()
        {
            // The bound object is told first, while it can still read this pointer's state.
            if (_assignedObject != null)            
                _assignedObject.Release(this);
            
            _state = Released;            
            _assignedObject = null;
            _assignedFrame = -1;
        }

        public void AssignTouch(ref Touch t)
        {
            // Resets first so a reused pointer drops the object and state of its previous touch.
            Reset();
            _touch = t;
            Assign(t.position);
        }

        public void Assign(Vector2 screenPos)
        {
            ScreenPosition = screenPos;
            // Clears the delta so the first frame of a contact reports no movement.
            ResetDelta();
            _assignedFrame = InputManager.FrameCount;
        }

        public void ResetDelta()
        {
            _lastScreenPosition = _screenPosition;                
        }
    }
}

using System;
using System.Collections.Generic;
using Rapid;
using Rapid.Unity;
using Rapid.Input;
using UnityEngine;
using Rapid.Collections;

namespace Rapid.Unity.Gui
{
    /// <summary>
    /// Every enabled control sits in the shared active list. AssignPointer hit-tests them in z
    /// order and gives the pointer to the first one touched.
    /// </summary>
    [AddComponentMenu("Rapid/Gui/Control")]
    public class Control : GuiBehaviour, Rapid.IObject, IComparable<Control>, IInteractive, IObject2D
    {
        // Layers which objects will be searched on
        public static int HitMask = -1;

        /// <summary>
        /// These statics are shared by all controls and are created lazily, so any static use must
        /// call SafeInit first.
        /// </summary>
        public static List<Control> AllControls;
        public static LinkedList<Control> AllActiveControls; // Contains all active controls
        public static BinaryHeap<Control> SortedControls; // sorted by z depth

        protected LinkedListNode<Control> _activeListNode; // Node in the active internal list

        /// <summary>
        /// Setting the object also looks up its receiver interface; null clears both.
        /// </summary>
        public GameObject ReciverObject // Public set/get for editing
        {
            get { return Reciever; }
            set { Reciever = value; _reciever = (Reciever == null) ? null : Reciever.GetInheritedType<IGuiEventReciever>(); }
        }

        public IGuiEventReciever EventReciver
        {
            get { return _reciever; }
            // The cast requires the receiver to also implement IComponent, otherwise it throws
            // InvalidCastException.
            set { _reciever = value; Reciever = (_reciever == null) ? null : ((IComponent)_reciever).gameObject; }
        }

        [SerializeField]
        protected GameObject Reciever;// The object that will get events on button Clicks or Selects

        [SerializeField]
        protected Control _inputForwarder; // An input will be forwarded to this object (for intercepting input)
        public Control InputForwarder
        {
            get { return _inputForwarder; }
            // Forwarding to itself is refused, since RecieveInput would then call itself forever.
            set { _inputForwarder = (value == this) ? null : value; }
        }
        protected Control _sender; // The control that forwarded input to this control
        protected IGuiEventReciever _reciever; // The interface that recieves the events for this control

        /// <summary>
        /// The UnityEngine.Vector2 size of the button. Setting it does nothing. (override this to do what you want)
        /// </summary>
        public virtual Vector2 Size2
        {
            // Extents are half sizes, so extents (1, 0.5) give a size of (2, 1).
            get { return Bounds3.extents * 2f; }
            set { }
        }
        public float Width { get { return Bounds3.extents.x * 2f; } }
        public float Height { get { return Bounds3.extents.y * 2f; } }

        /// <summary>
        /// Margin to be added to the bounds max and min for purposes of visability/hit detection
        /// </summary>
        [SerializeField]
        protected Vector2 _boundsExtend = Vector2.zero;
        public Vector2 BoundsExtend
        {
            get { return _boundsExtend; }
            set { _boundsExtend = value; }
        }

        /// <summary>
        /// The margin is applied on each side: x bounds 0..2 with an extend of 0.5 become
        /// -0.5..2.5.
        /// </summary>
        public virtual Vector2 BoundsMin
        {
            get { return (Vector2)Bounds3.min - _boundsExtend; }
        }

        public virtual Vector2 BoundsMax
        {
            get { return (Vector2)Bounds3.max + _boundsExtend; }
        }

        // The input that was recieved
        protected WorldPointer _assignedInput = new WorldPointer();

        /// <summary>
        /// Initializes internal node list for finding controls in correct order
        /// Creates all internal control structures
        /// </summary>
        public static void SafeInit()
        {
            // Each structure is created only when null, so repeated calls are harmless.
            if (AllControls == null)
                AllControls = new List<Control>(256);

            if (AllActiveControls == null)
                AllActiveControls = new LinkedList<Control>();

            if (SortedControls == null)
                SortedControls = new BinaryHeap<Control>(64);
        }

        /// <summary>
        /// Creates a world pointer for the main camera
        /// </summary>
        public static WorldPointer CreateWorldPointer(InputPointer pointer)
        {
            return new WorldPointer(pointer, Camera.main);
        }

        /// <summary>
        /// Attempts to find a pointer (out of 2 split screen) for the assigned layer of the current camera
        /// </summary>
        public static WorldPointer GetPointer(IList<WorldPointer> pointers, int layer)
        {
            // Returns the first pointer whose camera renders the given layer.
            for (int i = 0; i < pointers.Count; i++)
            {
                int mask = pointers[i].Camera.cullingMask;
                if (Rapid.Mask.GetFlagAt(mask, layer))
                    return pointers[i];
            }

            // Falls back to the first pointer, so an empty list throws here.
            return pointers[0];
        }
        public static ISelectable LastSelectedControl;
        public static Control LastHitControl;

        /// <summary>
        /// Takes an input pointer
        /// Searches all controls for the one that is sorted as highest in depth, and that contains the pointer.
        /// Places result of search in LastHitControl
        /// </summary>
        public static bool AssignPointer(IList<WorldPointer> pointers, bool debug)
        {
            // Any selection from the previous assignment is cleared before searching.
            SafeInit();

            // Clear selected GUI
            if (LastSelectedControl != null) LastSelectedControl.Deselect();
            LastSelectedControl = null;
            // The heap is refilled from scratch on every call.
            SortedControls.Clear();

            // Assign input
            LinkedListNode<Control> current = AllActiveControls.First;
            Control control = null;
            while (current != null)
            {
                control = current.Value;
                // The node is advanced first so every continue below still moves on.
                current = current.Next;

                // Listed controls that are inactive or disabled are skipped, and the warning
                // appears only in the editor.
                if (!control.Active || !control.enabled)
                {
                    if (Application.isEditor)
                        UnityEngine.Debug.LogWarning("Control " + control.name + " is in active list but is not active/enabled!");
                    continue; // continue to the next control
                }

                // Makes sure the control is within the mask (too bad that full 32 bit mask is not possible)
                if (!control.IsInMask(HitMask)) continue;

                // Pop order follows the heap's use of CompareTo, which compares z only.
                SortedControls.Push(control);
            }

            // Go through all controls sorted by z, and pick the top one that will have input
            Control hit = null;
            while (SortedControls.Count > 0)
            {
                control = SortedControls.Pop();
                WorldPointer pointer = GetPointer(pointers, control.Layer);

                // If reserved input, just asign reserved input to all controls
                if (hit != null)
                {
                    // After the first hit, every remaining control gets only OnReservedInput, with
                    // no bounds update or hit test.
                    control.OnReservedInput(pointer);
                    continue;
                }

                // Bounds are updated just before the hit test so it uses current positions. The
                // hit control is then given a null sender to mark it as the first receiver.
                control.UpdateBounds();

                if (!control.CanRecieveInput(pointer)) continue;

                // Great, this control is a hit
                control.RecieveInput(pointer, null);

                if (debug && Application.isEditor)
                    control.DebugDrawBounds(Color.red, 0.5f);

                hit = control;
            }

            LastHitControl = hit;
            return hit != null; // The input has been assigned, and the pointer has set AssignedObject to this
        }

        public virtual bool Touches(Vector2 point)
        {
            return VMath.PointInsideRect2(point, BoundsMin, BoundsMax);
        }

        public virtual bool Touches(Vector2 min, Vector2 max)
        {
            return VMath.RectIntersectsRect2(min, max, BoundsMin, BoundsMax);
        }

        public virtual bool Overlaps(Control other)
        {
            return this.Touches(other.BoundsMin, other.BoundsMax);
        }

        /// <summary>
        /// Update children of this control. Shouldn't really need to do much since
        /// most of the motions are local.
        /// 
        /// This is also where motion can be enacted on all children of the control.
        /// </summary>
        public virtual void UpdateBounds()
        {
            ;
        }

        /// <summary>
        /// Flip is called when a button goes around to using other sets of
        /// textures or when the arrows need to be flipped around so they
        /// point in the proper direction.
        /// </summary>
        public virtual void Flip()
        {
            ;
        }

        /// <summary>
        /// Only z is compared, so controls at the same z have no defined order. A null other
        /// throws.
        /// </summary>
        public int CompareTo(Control other)
        {
            return Position3.z.CompareTo(other.Position3.z);
        }

        /// <summary>
        /// Overridable to determine whether or not a pointer touches the control.
        /// </summary>
        public virtual bool CanRecieveInput(WorldPointer pointer)
        {
            return Touches(pointer.WorldPosition);
        }

        /// <summary>
        /// Assigns the input to this control, or forwards it to the input forwarder.
        /// </summary>
        public virtual void RecieveInput(WorldPointer pointer, Control sentFrom)
        {
            _sender = sentFrom;
            // _sender is recorded even when the input is forwarded on.
            if (_inputForwarder != null)
            {
                // The first control in a forwarding chain is kept as sender: if A forwards to B
                // and B to C, C sees A.
                _inputForwarder.RecieveInput(pointer, (sentFrom == null) ? this : sentFrom);
                return;
            }

            _assignedInput = pointer;
            // The pointer records the control that actually keeps the input, which is the end of
            // any forwarding chain.
            pointer.Pointer.AssignedObject = this;
            OnInput();
        }

        /// <summary>
        /// Only the assigned pointer releases the control; it is wrapped with the main camera.
        /// </summary>
        public virtual void Release(InputPointer pointer)
        {
            if (pointer == _assignedInput.Pointer)
                Release(CreateWorldPointer(pointer));
        }


        /// <summary>
        /// Releases this control
        /// </summary>
        public virtual void Release(WorldPointer pointer)
        {
            // A pointer this control was not given is ignored.
            if (pointer.Pointer == _assignedInput.Pointer)
            {
                _assignedInput.Release();
                _sender = null;
            }
        }

        /// <summary>
        /// Called when there is input going to this control
        /// </summary>
        public virtual void OnInput()
        {
            ;
        }

        /// <summary>
        /// Called after an input is in the stack of controls, but after the first control was assigned
        /// </summary>
        public virtual void OnReservedInput(WorldPointer pointer)
        {
            ;
        }

        /// <summary>
        /// The node is created once and reused. It is added only if it is not in a list, so
        /// repeated enables add no duplicates.
        /// </summary>
        protected virtual void OnEnable()
        {
            SafeInit();
            UpdateBounds();

            if (_activeListNode == null) _activeListNode = new LinkedListNode<Control>(this);
            if (_activeListNode.List == null) AllActiveControls.AddLast(_activeListNode);
        }

        /// <summary>
        /// behind-the-scence disable
        /// </summary>
        protected virtual void OnDisable()
        {
            // LinkedList.Remove throws InvalidOperationException for a node of another list, hence
            // the list check.
            if (_activeListNode != null && _activeListNode.List != null && _activeListNode.List == AllActiveControls)
                AllActiveControls.Remove(_activeListNode);

            // The pointer state is set before the assignment is released below.
            if (_assignedInput.IsAssigned)
                _assignedInput.Pointer.State = PointerState.Released;

            _assignedInput.Release();
        }

        protected override void Awake()
        {
            // The lists must exist before Awake registers this control, and base.Awake caches the
            // components.
            SafeInit();
            base.Awake();

            AllControls.Add(this);

            // Add reciever interface if available
            _reciever = (Reciever == null) ? null : Reciever.GetInheritedType<IGuiEventReciever>();
        }

        /// <summary>
        /// Each control receives this, so the shared lists are cleared repeatedly.
        /// </summary>
        protected virtual void OnApplicationQuit()
        {
            // With no node, a later OnDisable skips removal from the active list.
            _activeListNode = null;
            if (AllControls != null) AllControls.Clear();
            if (AllActiveControls != null) AllActiveControls.Clear();
            SortedControls.Clear();
            LastHitControl = null;
            LastSelectedControl = null;
        }

        protected virtual void OnDrawGizmosSelected()
        {
            if (!enabled) return;

            DebugDrawBounds(Color.yellow);
        }

        public void DebugDrawBounds(Color c)
        {
            Drawing.DebugDrawBox(BoundsMin, BoundsMax, c, Position3.z);
        }

        public void DebugDrawBounds(Color c, float duration)
        {
            Drawing.DebugDrawBox(BoundsMin, BoundsMax, c, Position3.z, duration);
        }
    }
}

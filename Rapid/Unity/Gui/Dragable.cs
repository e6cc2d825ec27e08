using UnityEngine;
using Rapid;
using Rapid.Unity;
using Rapid.Input;

namespace Rapid.Unity.Gui
{
    /// <summary>
    /// A drag starts only after the pointer moves at least _minDragDelta from where it went down,
    /// and within the angle limit if one is set.
    /// </summary>
    [AddComponentMenu("Rapid/Gui/Drag Limited")]
    public class Dragable : Control, IDragable
    {
        public bool IsDragging { get { return _dragging; } }
        protected bool _dragging = false;

        [SerializeField]
        protected float _dragDirectionAngle = 0f;
        [SerializeField]
        protected float _dragDirectionLimitDegrees = 0f;
        private Vector2 _startDrag = Vector2.zero; // Start drag position when input is assigned

        // Direction that the drag angle limit is measured against
        protected Vector2 _dragDirectionVector = Vector2.up;
        [SerializeField]
        protected float _minDragDelta = 0.1f; // When touching down to start the drag, this is required
        [SerializeField]
        protected float _maxDragDelta = 2f; // If drags get too big because of something weird, releases it

        public override void OnInput()
        {
            _assignedInput.SetState(PointerState.Pushed);
            _dragging = false;
            _startDrag = _assignedInput.WorldPosition;

            // Make sure the direction that the limit is relative to fits the configured angle.
            // The angle turns up counterclockwise about z, so 90 gives (-1, 0).
            _dragDirectionVector = Quaternion.Euler(0, 0, _dragDirectionAngle) * Vector3.up;
        }

        /// <summary>
        /// Any release ends the drag, whichever pointer is passed.
        /// </summary>
        public override void Release(WorldPointer pointer)
        {
            ReleaseDrag();
        }

        protected virtual void LateUpdate()
        {
            // Release is detected by polling mouse button 0, not through the assigned pointer.
            if (_assignedInput.IsAssigned)
            {
                // Releases the input
                if (!UnityEngine.Input.GetMouseButton(0))
                {
                    ReleaseDrag();
                    return;
                }

                // Already in drag mode (was dragging), so call drag command
                if (_dragging)
                {
                    Drag();
                    return;
                }

                // New drag mode, was not dragging

                _assignedInput.Update();
                Vector2 deltaVector = _assignedInput.WorldPosition - _startDrag;
                // Squared lengths are compared to avoid a square root: a max of 2 compares against
                // 4.
                float sqrDelta = deltaVector.sqrMagnitude;

                // The drag has become too much and is being released
                if (sqrDelta > (_maxDragDelta * _maxDragDelta))
                {
                    // Only movement before the drag starts is limited. Once dragging, neither
                    // limit is checked again.
                    ReleaseDrag();
                    return;
                }

                // Don't have a drag yet
                if (sqrDelta < (_minDragDelta * _minDragDelta))
                    return;

                // Make sure that the drag is within the angle limits if there are any
                if (_dragDirectionLimitDegrees > 0)
                {
                    Vector3 dragDirection = deltaVector.normalized;
                    float angle = Vector3.Angle(_dragDirectionVector, dragDirection);
                    // Vector3.Angle is unsigned (0..180), so a limit of 30 accepts a 60 degree
                    // wedge centred on the direction. Outside it no drag starts and the check
                    // repeats next frame.
                    if (angle < _dragDirectionLimitDegrees)
                    {
                        StartDrag();
                    }
                }
                else // A real oriented drag was started
                {
                    StartDrag();
                }
            }
        }

        public virtual void StartDrag()
        {
            _dragging = true;
            _assignedInput.SetState(PointerState.Holding);
        }

        public virtual void ReleaseDrag()
        {
            _dragging = false;
            _assignedInput.Release();
        }

        public virtual void Drag()
        {
            ;
        }
    }

}

/*
 * Checks the mouse against the control's bounds every frame and calls OnHover or OnLeave only when
 * that state changes, using _isOver to tell entering from staying.
 */
using UnityEngine;
using Rapid;
using Rapid.Unity;
using Rapid.Input;

namespace Rapid.Unity.Gui
{
    [AddComponentMenu("Rapid/Gui/Hover Button")]
    public class HoverControl : Control, IGuiHoverable
    {
        /// <summary>
        /// Shared by all instances. OnHover sets it, and OnLeave clears it only if it still points
        /// to this control, so a later hover on another control is kept.
        /// </summary>
        public static HoverControl LastHovered = null;

        public AudioReference HoverSound;
        public AudioReference LeaveSound;

        public bool IsOver { get { return _isOver; } }
        private bool _isOver = false;

        protected virtual void Update()
        {
            if (Touches(UnityEngine.Input.mousePosition))
            {
                if (!_isOver)
                    OnHover();
            }
            else
            {
                if (_isOver)
                    OnLeave();
            }
        }

        public virtual void OnHover()
        {
            _isOver = true;
            LastHovered = this;
            HoverSound.Play();
        }

        public virtual void OnLeave()
        {
            _isOver = false;
            if (LastHovered == this) LastHovered = null;
        }
    }
}

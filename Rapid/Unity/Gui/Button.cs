/*
 * A clickable control that marks its assigned pointer as pushed when it gets input and sends a
 * click to the receiver set on Control. The click fires either at once or when the pointer is
 * released. After a click it plays the click sound and releases the pointer.
 */
using UnityEngine;
using Rapid;
using Rapid.Unity;
using Rapid.Input;

namespace Rapid.Unity.Gui
{
    [AddComponentMenu("Rapid/Gui/Button")]
    public class Button : Control, IGuiClickable
    {
        public AudioReference ClickSound;
        public bool ClickOnRelease = false;
        public bool ErrorIfNull = true;

        public override void OnInput()
        {
            base.OnInput();
            _assignedInput.SetState(PointerState.Pushed);
            if (!ClickOnRelease) OnClick(); // Click is performed immediately if button doesn't wait on release
        }

        public override void Release(WorldPointer pointer)
        {
            // When clicking on release, the click fires only if the pointer is still inside the
            // bounds, so moving off before release cancels it.
            if (ClickOnRelease && Touches(pointer.WorldPosition))
                OnClick();

            base.Release(pointer);
        }

        public virtual void OnClick()
        {
            // Without a receiver, the method returns before the sound plays and before the input
            // is released.
            if (_reciever == null)
            {
                if (ErrorIfNull)
                    UnityEngine.Debug.LogError("Button " + name + " has no reciever.");
                return;
            }

            _reciever.OnClick(this, _assignedInput);
            ClickSound.Play();
            _assignedInput.Release(); // The button is done with the input, so it releases it
        }
    }
}

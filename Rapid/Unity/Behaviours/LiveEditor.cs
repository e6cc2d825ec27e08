using UnityEngine;

namespace Rapid.Unity.Behaviours
    {
    using Input = UnityEngine.Input;
    /// <summary>
    /// Base class for a run-time editing tool.
    /// </summary>
    [AddComponentMenu("Rapid/Tools/Live Editor (abstract)")]
    public abstract class LiveEditor : RapidBehaviour
        {
        #region - - - Interface Properties - - -
        /// <summary>
        /// Check command key.
        /// </summary>
        public bool IsCommandPressed
        {
        // GetKey reports a held key. The properties below that use GetKeyDown are true only in the
        // frame the key goes down.
        get{ return Input.GetKey(KeyCode.LeftCommand) || Input.GetKey(KeyCode.RightCommand); }
        }
        /// <summary>
        /// Check ctrl key.
        /// </summary>
        public bool IsControlPressed
        {
        get{ return Input.GetKey(KeyCode.LeftControl) || Input.GetKey(KeyCode.RightControl); }
        }
        /// <summary>
        /// Check shift key.
        /// </summary>
        public bool IsShiftPressed
        {
        get{ return Input.GetKey(KeyCode.LeftShift) || Input.GetKey(KeyCode.RightShift); }
        }
        /// <summary>
        /// Check command or control key.
        /// </summary>
        public bool IsCommandControlPressed
        {
        // Either modifier counts, covering Command on macOS and Control elsewhere.
        get{ return IsCommandPressed || IsControlPressed; }
        }
        /// <summary>
        /// Check Alt key.
        /// </summary>
        public bool IsAltPressed
        {
        get{ return Input.GetKey(KeyCode.LeftAlt) || Input.GetKey(KeyCode.RightAlt); }
        }
        /// <summary>
        /// Whether or not a selection should be added rather than replace.
        /// </summary>
        public virtual bool AdditiveSelection
        {
        // Virtual so a tool can choose a different modifier for adding to a selection.
        get{ return IsShiftPressed; }
        }
        /// <summary>
        /// Whether or not the user has pressed delete.
        /// </summary>
        public virtual bool DeletePressed
        {
        // Backspace counts only while Command is held, but Delete works on its own.
        get{ return (IsCommandPressed && Input.GetKeyDown(KeyCode.Backspace)) || Input.GetKeyDown(KeyCode.Delete); }
        }
        /// <summary>
        /// Whether or not the copy (shift+c) button is being pressed.
        /// </summary>
        public virtual bool CopyPressed
        {
        // Shift is the required modifier here, not Control or Command.
        get{ return IsShiftPressed && Input.GetKeyDown(KeyCode.C); }
        }
        /// <summary>
        /// Whether or not the paste (shift+v) button is being pressed.
        /// </summary>
        public virtual bool PastePressed
        {
        get{ return IsShiftPressed && Input.GetKeyDown(KeyCode.V); }
        }
        /// <summary>
        /// Whether or not a "Cancel" action has been input.
        /// </summary>
        public virtual bool CancelPressed
        {
        get{ return Input.GetKeyDown(KeyCode.Escape); }
        }
        #endregion
        }
    }

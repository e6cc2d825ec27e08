/*
 * Binds a single Unity KeyCode to an input and sorts it into either a joystick slot or the
 * keyboard-and-mouse group. Two static switch tables run in opposite directions: GetJoystickKey
 * builds a KeyCode from a zero-based joystick and button pair, and GetControllerButtonIndex splits
 * one of the JoystickNButtonM codes back into that pair. The constructor uses only the second
 * table. It writes the joystick number straight into _joyIndex through an out argument and, when
 * the lookup fails, marks the key as keyboard and mouse. The two tables agree, so a pair fed from
 * one into the other returns the starting code, for example Joystick2Button4 to (1, 4) and back.
 */
using UnityEngine;

namespace Rapid.Input
{
    /// <summary>
    /// Binds one Unity KeyCode to an input. Joystick button codes keep a joystick slot; every other
    /// code counts as keyboard and mouse.
    /// </summary>
    public sealed class InputKey : InputBase
    {
        /// <summary>
        /// Holds the bound code for the instance's lifetime. The None initializer runs before the
        /// constructor body, and the body overwrites it straight away. None therefore survives only
        /// when None itself is passed in, and then the lookup fails and the key is treated as
        /// keyboard and mouse.
        /// </summary>
        private KeyCode _keyCode = KeyCode.None;
        /// <summary>
        /// An empty or null name falls back to the key code's enum name. For example,
        /// (KeyCode.Space, "") is named "Space".
        /// </summary>
        public InputKey( KeyCode code, string name ) : base(!string.IsNullOrEmpty(name) ? name : code.ToString())
        {
            // Stored before the lookup so both paths keep the code, since the joystick path leaves
            // the constructor through an early return a few lines below.
            _keyCode = code;

            // Receives the button number of the lookup. The constructor does not read it
            // afterwards.
            int buttonIndex;       
            
            // For a joystick button, the lookup fills _joyIndex with the joystick and the
            // constructor returns early. _controller is then left as the base class set it.
            if (GetControllerButtonIndex(code, out _joyIndex, out buttonIndex))            
                return;

            // Reached only for codes outside the four-joystick, twenty-button table, so letters,
            // mouse buttons and KeyCode.None all land here.
            _controller = ControllerId.KeyboardMouse;      
            // -1 marks that no joystick slot applies. It matches the field's initial value, so it
            // also undoes any value the failed lookup wrote.
            _joyIndex = -1;
        }

        /// <summary>
        /// Turns a zero-based joystick number (0 to 3) and a zero-based button number (0 to 19)
        /// into a Unity KeyCode. Any number outside those ranges returns KeyCode.None instead of
        /// throwing. For example, (1, 5) gives Joystick2Button5, and (4, 0) gives None.
        /// </summary>
        public static UnityEngine.KeyCode GetJoystickKey(int joystick, int key)
        {
            // The outer switch picks the joystick. Joystick 0 maps to Unity's Joystick1 codes, so
            // Unity's names are one higher than the index.
            switch(joystick)
            {
                // Joystick index 0. Inside, each button number N returns Joystick1ButtonN with N
                // unchanged, so key 12 gives Joystick1Button12. Only the joystick digit in Unity's
                // name is shifted by one.
                case 0:
                    // The inner switch matches exact integers only. A negative button number such
                    // as -1 finds no case and drops to the break below, just as a number above 19
                    // does.
                    switch(key)
                    {
                        // Button 0 is the first of twenty cases for this joystick. The cases run
                        // without gaps from 0 to 19.
                        case 0: return KeyCode.Joystick1Button0;
                        case 1: return KeyCode.Joystick1Button1;
                        case 2: return KeyCode.Joystick1Button2;
                        case 3: return KeyCode.Joystick1Button3;
                        case 4: return KeyCode.Joystick1Button4;
                        case 5: return KeyCode.Joystick1Button5;
                        case 6: return KeyCode.Joystick1Button6;
                        case 7: return KeyCode.Joystick1Button7;
                        case 8: return KeyCode.Joystick1Button8;
                        case 9: return KeyCode.Joystick1Button9;
                        case 10: return KeyCode.Joystick1Button10;
                        case 11: return KeyCode.Joystick1Button11;
                        case 12: return KeyCode.Joystick1Button12;
                        case 13: return KeyCode.Joystick1Button13;
                        case 14: return KeyCode.Joystick1Button14;
                        case 15: return KeyCode.Joystick1Button15;
                        case 16: return KeyCode.Joystick1Button16;
                        case 17: return KeyCode.Joystick1Button17;
                        case 18: return KeyCode.Joystick1Button18;
                        // Last case for this joystick: 19 is the highest button handled, which
                        // gives twenty codes per joystick and eighty across the four joysticks.
                        case 19: return KeyCode.Joystick1Button19;
                    }
                    // A button number above 19 ends up here and falls through to KeyCode.None at
                    // the end.
                    break;
                // Joystick index 1 uses Unity's Joystick2 names with the same button numbering as
                // index 0. For example, (1, 19) gives Joystick2Button19.
                case 1:
                    switch(key)
                    {
                        case 0: return KeyCode.Joystick2Button0;
                        case 1: return KeyCode.Joystick2Button1;
                        case 2: return KeyCode.Joystick2Button2;
                        case 3: return KeyCode.Joystick2Button3;
                        case 4: return KeyCode.Joystick2Button4;
                        case 5: return KeyCode.Joystick2Button5;
                        case 6: return KeyCode.Joystick2Button6;
                        case 7: return KeyCode.Joystick2Button7;
                        case 8: return KeyCode.Joystick2Button8;
                        case 9: return KeyCode.Joystick2Button9;
                        case 10: return KeyCode.Joystick2Button10;
                        case 11: return KeyCode.Joystick2Button11;
                        case 12: return KeyCode.Joystick2Button12;
                        case 13: return KeyCode.Joystick2Button13;
                        case 14: return KeyCode.Joystick2Button14;
                        case 15: return KeyCode.Joystick2Button15;
                        case 16: return KeyCode.Joystick2Button16;
                        case 17: return KeyCode.Joystick2Button17;
                        case 18: return KeyCode.Joystick2Button18;
                        // Joystick2Button19 closes index 1. A key of 20 with joystick 1 matches
                        // nothing here and ends up as None.
                        case 19: return KeyCode.Joystick2Button19;
                    }
                    // Same fallthrough for joystick 1: an unknown button number gives None.
                    break;
                // Joystick index 2 maps to Unity's Joystick3 codes. For example, (2, 7) gives
                // Joystick3Button7, which GetControllerButtonIndex turns back into (2, 7).
                case 2:
                    switch(key)
                    {
                        case 0: return KeyCode.Joystick3Button0;
                        case 1: return KeyCode.Joystick3Button1;
                        case 2: return KeyCode.Joystick3Button2;
                        case 3: return KeyCode.Joystick3Button3;
                        case 4: return KeyCode.Joystick3Button4;
                        case 5: return KeyCode.Joystick3Button5;
                        case 6: return KeyCode.Joystick3Button6;
                        case 7: return KeyCode.Joystick3Button7;
                        case 8: return KeyCode.Joystick3Button8;
                        case 9: return KeyCode.Joystick3Button9;
                        case 10: return KeyCode.Joystick3Button10;
                        case 11: return KeyCode.Joystick3Button11;
                        case 12: return KeyCode.Joystick3Button12;
                        case 13: return KeyCode.Joystick3Button13;
                        case 14: return KeyCode.Joystick3Button14;
                        case 15: return KeyCode.Joystick3Button15;
                        case 16: return KeyCode.Joystick3Button16;
                        case 17: return KeyCode.Joystick3Button17;
                        case 18: return KeyCode.Joystick3Button18;
                        case 19: return KeyCode.Joystick3Button19;
                    }
                    // Same fallthrough for joystick 2.
                    break;
                // Index 3 is the highest joystick case. The outer switch has no case for 4 or
                // more, or for negative values, so those skip every inner switch and reach the
                // final return directly; (4, 0) and (-1, 0) both give None.
                case 3:
                    switch(key)
                    {
                        case 0: return KeyCode.Joystick4Button0;
                        case 1: return KeyCode.Joystick4Button1;
                        case 2: return KeyCode.Joystick4Button2;
                        case 3: return KeyCode.Joystick4Button3;
                        case 4: return KeyCode.Joystick4Button4;
                        case 5: return KeyCode.Joystick4Button5;
                        case 6: return KeyCode.Joystick4Button6;
                        case 7: return KeyCode.Joystick4Button7;
                        case 8: return KeyCode.Joystick4Button8;
                        case 9: return KeyCode.Joystick4Button9;
                        case 10: return KeyCode.Joystick4Button10;
                        case 11: return KeyCode.Joystick4Button11;
                        case 12: return KeyCode.Joystick4Button12;
                        case 13: return KeyCode.Joystick4Button13;
                        case 14: return KeyCode.Joystick4Button14;
                        case 15: return KeyCode.Joystick4Button15;
                        case 16: return KeyCode.Joystick4Button16;
                        case 17: return KeyCode.Joystick4Button17;
                        case 18: return KeyCode.Joystick4Button18;
                        // Joystick4Button19, for the pair (3, 19), is the highest joystick and
                        // button pair this method can return.
                        case 19: return KeyCode.Joystick4Button19;
                    }
                    // Same fallthrough for joystick 3.
                    break;
            }

            // The common result for any joystick or button out of range.
            return KeyCode.None;
        }

        /// <summary>
        /// Inverse of GetJoystickKey. It returns true only for the eighty JoystickNButtonM codes
        /// and then gives the zero-based joystick and button. For example, Joystick3Button7 gives
        /// controller 2 and key 7. Both out values are written on every path, so callers can read
        /// them even when the result is false.
        /// </summary>
        public static bool GetControllerButtonIndex(KeyCode code, out int controller, out int key)
        {
            // Default values returned with false. Callers must check the return value before
            // trusting either out value.
            controller = 11;
            // Zero is also a real button number, so after a false result key reads 0 exactly as it
            // would for Joystick1Button0. Only the bool tells the two apart. For example,
            // KeyCode.Space returns false with key 0.
            key = 0;

            // Each case sets the pair and returns true at once, so no case falls through into
            // another. The pairs mirror GetJoystickKey exactly, so passing the outputs back into
            // it rebuilds the same code.
            switch (code)
            {
                // Joystick1 codes map to controller 0. Each case sets both outputs before
                // returning, so nothing leaks from the defaults.
                case KeyCode.Joystick1Button0:
                    // Joystick1Button0 yields (0, 0). In the constructor this writes 0 into
                    // _joyIndex, which keeps joystick index 0 distinct from the -1 used for
                    // keyboard and mouse.
                    controller = 0;
                    key = 0;
                    // Each true return in this switch is the signal the constructor uses to skip
                    // its keyboard-and-mouse branch.
                    return true;
                case KeyCode.Joystick1Button1:
                    controller = 0;
                    key = 1;
                    return true;
                case KeyCode.Joystick1Button2:
                    controller = 0;
                    key = 2;
                    return true;
                case KeyCode.Joystick1Button3:
                    controller = 0;
                    key = 3;
                    return true;
                case KeyCode.Joystick1Button4:
                    controller = 0;
                    key = 4;
                    return true;
                case KeyCode.Joystick1Button5:
                    controller = 0;
                    key = 5;
                    return true;
                case KeyCode.Joystick1Button6:
                    controller = 0;
                    key = 6;
                    return true;
                case KeyCode.Joystick1Button7:
                    controller = 0;
                    key = 7;
                    return true;
                case KeyCode.Joystick1Button8:
                    controller = 0;
                    key = 8;
                    return true;
                case KeyCode.Joystick1Button9:
                    controller = 0;
                    key = 9;
                    return true;
                case KeyCode.Joystick1Button10:
                    controller = 0;
                    key = 10;
                    return true;
                case KeyCode.Joystick1Button11:
                    controller = 0;
                    key = 11;
                    return true;
                case KeyCode.Joystick1Button12:
                    controller = 0;
                    key = 12;
                    return true;
                case KeyCode.Joystick1Button13:
                    controller = 0;
                    key = 13;
                    return true;
                case KeyCode.Joystick1Button14:
                    controller = 0;
                    key = 14;
                    return true;
                case KeyCode.Joystick1Button15:
                    controller = 0;
                    key = 15;
                    return true;
                case KeyCode.Joystick1Button16:
                    controller = 0;
                    key = 16;
                    return true;
                case KeyCode.Joystick1Button17:
                    controller = 0;
                    key = 17;
                    return true;
                case KeyCode.Joystick1Button18:
                    controller = 0;
                    key = 18;
                    return true;
                case KeyCode.Joystick1Button19:
                    controller = 0;
                    key = 19;
                    // End of the controller 0 group: buttons 0 through 19, twenty cases in all.
                    return true;

                // Joystick2 codes map to controller 1. Buttons keep their Unity number unchanged.
                case KeyCode.Joystick2Button0:
                    // Joystick2Button0 opens controller 1. In each of the four groups, the
                    // controller number is one less than the joystick digit in Unity's name.
                    controller = 1;
                    key = 0;
                    return true;
                case KeyCode.Joystick2Button1:
                    controller = 1;
                    key = 1;
                    return true;
                case KeyCode.Joystick2Button2:
                    controller = 1;
                    key = 2;
                    return true;
                case KeyCode.Joystick2Button3:
                    controller = 1;
                    key = 3;
                    return true;
                case KeyCode.Joystick2Button4:
                    controller = 1;
                    key = 4;
                    return true;
                case KeyCode.Joystick2Button5:
                    controller = 1;
                    key = 5;
                    return true;
                case KeyCode.Joystick2Button6:
                    controller = 1;
                    key = 6;
                    return true;
                case KeyCode.Joystick2Button7:
                    controller = 1;
                    key = 7;
                    return true;
                case KeyCode.Joystick2Button8:
                    controller = 1;
                    key = 8;
                    return true;
                case KeyCode.Joystick2Button9:
                    controller = 1;
                    key = 9;
                    return true;
                case KeyCode.Joystick2Button10:
                    controller = 1;
                    key = 10;
                    return true;
                case KeyCode.Joystick2Button11:
                    controller = 1;
                    key = 11;
                    return true;
                case KeyCode.Joystick2Button12:
                    controller = 1;
                    key = 12;
                    return true;
                case KeyCode.Joystick2Button13:
                    controller = 1;
                    key = 13;
                    return true;
                case KeyCode.Joystick2Button14:
                    controller = 1;
                    key = 14;
                    return true;
                case KeyCode.Joystick2Button15:
                    controller = 1;
                    key = 15;
                    return true;
                case KeyCode.Joystick2Button16:
                    controller = 1;
                    key = 16;
                    return true;
                case KeyCode.Joystick2Button17:
                    controller = 1;
                    key = 17;
                    return true;
                case KeyCode.Joystick2Button18:
                    controller = 1;
                    key = 18;
                    return true;
                case KeyCode.Joystick2Button19:
                    controller = 1;
                    key = 19;
                    return true;


                // Joystick3 codes map to controller 2.
                case KeyCode.Joystick3Button0:
                    // Controller 2 starts here. Only the controller value changes from group to
                    // group; key runs from 0 to 19 again.
                    controller = 2;
                    key = 0;
                    return true;
                case KeyCode.Joystick3Button1:
                    controller = 2;
                    key = 1;
                    return true;
                case KeyCode.Joystick3Button2:
                    controller = 2;
                    key = 2;
                    return true;
                case KeyCode.Joystick3Button3:
                    controller = 2;
                    key = 3;
                    return true;
                case KeyCode.Joystick3Button4:
                    controller = 2;
                    key = 4;
                    return true;
                case KeyCode.Joystick3Button5:
                    controller = 2;
                    key = 5;
                    return true;
                case KeyCode.Joystick3Button6:
                    controller = 2;
                    key = 6;
                    return true;
                case KeyCode.Joystick3Button7:
                    controller = 2;
                    key = 7;
                    return true;
                case KeyCode.Joystick3Button8:
                    controller = 2;
                    key = 8;
                    return true;
                case KeyCode.Joystick3Button9:
                    controller = 2;
                    key = 9;
                    return true;
                case KeyCode.Joystick3Button10:
                    controller = 2;
                    key = 10;
                    return true;
                case KeyCode.Joystick3Button11:
                    controller = 2;
                    key = 11;
                    return true;
                case KeyCode.Joystick3Button12:
                    controller = 2;
                    key = 12;
                    return true;
                case KeyCode.Joystick3Button13:
                    controller = 2;
                    key = 13;
                    return true;
                case KeyCode.Joystick3Button14:
                    controller = 2;
                    key = 14;
                    return true;
                case KeyCode.Joystick3Button15:
                    controller = 2;
                    key = 15;
                    return true;
                case KeyCode.Joystick3Button16:
                    controller = 2;
                    key = 16;
                    return true;
                case KeyCode.Joystick3Button17:
                    controller = 2;
                    key = 17;
                    return true;
                case KeyCode.Joystick3Button18:
                    controller = 2;
                    key = 18;
                    return true;
                case KeyCode.Joystick3Button19:
                    controller = 2;
                    key = 19;
                    // Joystick3Button19 gives (2, 19), the last pair for controller 2.
                    return true;


                // Joystick4 codes map to controller 3. No higher joystick is recognised by this
                // table.
                case KeyCode.Joystick4Button0:
                    // Controller 3 begins here. It is the highest value this method writes on a
                    // true result, matching the top joystick index that GetJoystickKey accepts.
                    controller = 3;
                    key = 0;
                    return true;
                case KeyCode.Joystick4Button1:
                    controller = 3;
                    key = 1;
                    return true;
                case KeyCode.Joystick4Button2:
                    controller = 3;
                    key = 2;
                    return true;
                case KeyCode.Joystick4Button3:
                    controller = 3;
                    key = 3;
                    return true;
                case KeyCode.Joystick4Button4:
                    controller = 3;
                    key = 4;
                    return true;
                case KeyCode.Joystick4Button5:
                    controller = 3;
                    key = 5;
                    return true;
                case KeyCode.Joystick4Button6:
                    controller = 3;
                    key = 6;
                    return true;
                case KeyCode.Joystick4Button7:
                    controller = 3;
                    key = 7;
                    return true;
                case KeyCode.Joystick4Button8:
                    controller = 3;
                    key = 8;
                    return true;
                case KeyCode.Joystick4Button9:
                    controller = 3;
                    key = 9;
                    return true;
                case KeyCode.Joystick4Button10:
                    controller = 3;
                    key = 10;
                    return true;
                case KeyCode.Joystick4Button11:
                    controller = 3;
                    key = 11;
                    return true;
                case KeyCode.Joystick4Button12:
                    controller = 3;
                    key = 12;
                    return true;
                case KeyCode.Joystick4Button13:
                    controller = 3;
                    key = 13;
                    return true;
                case KeyCode.Joystick4Button14:
                    controller = 3;
                    key = 14;
                    return true;
                case KeyCode.Joystick4Button15:
                    controller = 3;
                    key = 15;
                    return true;
                case KeyCode.Joystick4Button16:
                    controller = 3;
                    key = 16;
                    return true;
                case KeyCode.Joystick4Button17:
                    controller = 3;
                    key = 17;
                    return true;
                case KeyCode.Joystick4Button18:
                    controller = 3;
                    key = 18;
                    return true;
                case KeyCode.Joystick4Button19:
                    controller = 3;
                    key = 19;
                    // Joystick4Button19 gives (3, 19), the largest pair returned with true.
                    return true;

                // Any code that is not a button on joysticks 1 to 4 returns false. That includes
                // Unity's generic JoystickButton codes and keyboard keys.
                default:
                    // Returning false leaves both outputs at the defaults set before the switch.
                    // The constructor then marks the key as keyboard and mouse and overwrites
                    // _joyIndex with -1, so the default controller value never stays in that
                    // field.
                    return false;
            }
        }

        /// <summary>
        /// Stays -1 for keyboard and mouse keys. The constructor writes it either through the
        /// lookup or directly.
        /// </summary>
        private int _joyIndex = -1;
    }
}

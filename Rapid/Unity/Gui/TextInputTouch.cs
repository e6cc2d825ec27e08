/*
 * Adds the native touch-screen keyboard to the text field on iPhone and Android players. Select
 * opens a keyboard seeded with the current text and the field's options. Each frame,
 * UpdateTextTouch copies the keyboard's text into the field, keeps an optional anchor at the
 * keyboard's top edge and submits when the keyboard is done. A submit on a touch platform empties
 * and drops the keyboard, so reading stops until the next Select. Other platforms use typed input.
 */
using System.Linq;
using UnityEngine;

namespace Rapid.Unity.Gui
{
	[UnityEngine.AddComponentMenu("Rapid/Gui/Text Input Touch")]
	public class TextInputTouch : TextInput
	{
		TouchScreenKeyboard _keyboard;
		public TouchScreenKeyboardType KeyboardType;
		public bool AutoCorrection;
		public bool Alert;
		public bool HideKeyboardInput;
		public Transform FollowKeyboardAnchor;

		public static bool IsTouch
		{
			get
			{
				var platform = Application.platform;
				return platform == RuntimePlatform.IPhonePlayer ||
						platform == RuntimePlatform.Android;
			} 
		}

		public override void UpdateInput()
		{
			if(IsTouch)
			{
				if(_focused)
				{
					// In the editor the typed-input path is used even on a touch platform.
					if(Application.isEditor)
						UpdateText();
					else
						UpdateTextTouch();
				}
			} else
			{
				base.UpdateInput();
			}
		}

		void UpdateTextTouch()
		{
			// With no keyboard, for example after a submit, there is nothing to read.
			if(_keyboard == null)
				return;
			if(FollowKeyboardAnchor != null)
			{
				// The top of the keyboard area, turned into a world y on this control's layer
				// through PixelTransformations.Current, becomes the anchor's local y.
				Rect area = TouchScreenKeyboard.area;
				float screenY = PixelTransformations.Current.GetWorldFromScreenAnchor(TextAnchor.LowerCenter,
									new Vector2(0, area.yMax), this.Layer).y;
				Vector3 p = FollowKeyboardAnchor.localPosition;
				p.y = screenY;
				FollowKeyboardAnchor.localPosition = p;
			}

			// While the keyboard is shown or not yet done, its text is mirrored. Once it is done,
			// AutoSubmitOnDone takes the final text and submits it.
			if(TouchScreenKeyboard.visible || _keyboard.active || !_keyboard.done)
			{
				if(_text != _keyboard.text)
				{
					// A newline left at the end of the previous text submits a single-line field
					// before the new keyboard text is taken. A submit drops the keyboard and the new
					// text with it; with nothing to submit, the new text is taken.
					if(_text.Length > 0 && 
						_text[_text.Length - 1] == '\n' &&
						!MultiLine)
					{
						OnSubmit();
						if(_keyboard == null)
							return;
					}
					OnTextChanged(_keyboard.text);
				}
			}else if(_keyboard.done && AutoSubmitOnDone)
			{
				OnTextChanged(_keyboard.text);
				OnSubmit();
			}
		}

		public override void Select ()
		{
			if(IsTouch)
			{
				TouchScreenKeyboard.hideInput = HideKeyboardInput;
				_keyboard = TouchScreenKeyboard.Open(_text, KeyboardType, AutoCorrection,
					                        MultiLine, Password, Alert, PlaceHolderText);
			}
			base.Select ();
		}

		public override void OnSubmit ()
		{
			// The check is repeated here so that an empty submit keeps the keyboard.
			if(Rapid.StringTools.IsCompleteWhiteSpace(_text))
			{
				if(Debug.isDebugBuild)
				{
					Debug.Log( name + " nothing to submit" );
				}
				return;
			}

			if(IsTouch)
			{
				if(_keyboard != null)
				{
					_keyboard.text = string.Empty;
				}
				_keyboard = null;
			}
			base.OnSubmit ();
		}
	}
}

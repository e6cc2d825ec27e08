/*
 * Holds text typed while the control is focused and builds the string that is shown. A press
 * selects the control, and LateUpdate then reads Unity's per-frame inputString into _text. Every
 * change passes through OnTextChanged, which picks the masked, placeholder or plain display text.
 * A newline in a single-line field submits: the text may be saved to PlayerPrefs, is handed to the
 * receiver's OnSubmit, and may then be cleared and the field unfocused.
 */
using System.Text;
using UnityEngine;

namespace Rapid.Unity.Gui
{
	[UnityEngine.AddComponentMenu("Rapid/Gui/Text Input")]
	public class TextInput : Control , ISelectable
	{
		protected bool _focused;
		protected string _text = string.Empty;
		protected string _displayText = string.Empty;
		public string PlaceHolderText = string.Empty;

		public bool Selected
		{
			get{ return _focused;}
		}

		public bool MultiLine;
		public string PasswordCharacter = "*";
		public bool Password;
		public bool AutoSubmitOnDone = true;
		public bool AutoClearOnSubmit;
		public bool LoseFocusOnSubmit;
		public bool UsePlayerPref;
		public string PlayerPrefID = "inputtext";

		public string Text
		{
			get{ return _text;}
		}
		public string DisplayText
		{
			get{ return _displayText; }
		}

		/// <summary>
		/// Repeats character len times. For example, 3 and "*" give "***". A len of 0 or less gives
		/// an empty string.
		/// </summary>
		public static string BuildPasswordString(int len, string character)
		{
			string password = string.Empty;
			for(int i = 0; i < len; i++)
			{
				password+=character;
			}
			return password;
		}

		protected virtual void Start()
		{
			if(UsePlayerPref)
			{
				LoadPref();
			}
		}

		protected virtual void LateUpdate()
		{
			UpdateInput();
		}

		/// <summary>
		/// Called when input is active(Targeted for input)
		/// </summary>
		public virtual void UpdateInput()
		{
			if(_focused)
			{
				UpdateText();
			}
		}

		protected void UpdateText()
		{
			string input = UnityEngine.Input.inputString;
			// Characters are applied in order. A backspace removes the last character, and a
			// backspace on empty text clears the change flag.
			bool isTextChanged = input.Length > 0;
			foreach(char c in input)
			{
				if(c == '\b')
				{
					if(_text.Length > 0)
						_text = _text.Substring(0, _text.Length -1);
					else
						isTextChanged = false;
				}else if(c == '\n')
				{
					if(MultiLine)
						_text += c;
					else
					{
						// Characters after the newline in the same frame are dropped.
						OnSubmit();
						return;
					}
				}else
					_text += c;
			}
			if(isTextChanged)
				OnTextChanged(_text);
		}

		public override void OnInput ()
		{
			base.OnInput ();
			Select();
		}

		public void ClearText()
		{
			OnTextChanged(string.Empty);
		}

		public virtual void Select()
		{
			if(_focused)
				return;
			LastSelectedControl = this;
			_focused = true;
			// The display is rebuilt because focus decides whether empty text shows the
			// placeholder.
			OnTextChanged(_text);
		}

		public virtual void Deselect()
		{
			if(!_focused)
				return;
			if(LastSelectedControl == this)
				LastSelectedControl = null;
			_focused = false;
			OnTextChanged(_text);
		}

		public virtual void OnTextChanged(string newText)
		{
			_text = newText;
			// Example: empty and unfocused shows PlaceHolderText, and empty and focused shows
			// nothing. With Password set, "abc" shows three copies of PasswordCharacter.
			_displayText = _text.Length > 0 || _focused ? 
				(!Password ? _text : BuildPasswordString(_text.Length, PasswordCharacter)) : 
					PlaceHolderText;
		}

		public virtual void OnSubmit()
		{
			// Text that IsCompleteWhiteSpace accepts is not submitted.
			if(Rapid.StringTools.IsCompleteWhiteSpace(_text))
			{
				if(Debug.isDebugBuild)
				{
					Debug.Log( name + " nothing to submit" );
				}
				return;
			}
			if(Debug.isDebugBuild)
				Debug.Log (name + " submit " + _text );
			// The pref is saved and the receiver sees the text before AutoClearOnSubmit clears it
			// and LoseFocusOnSubmit unfocuses the field.
			if(UsePlayerPref)
			{
				SavePref();
			}
			if(_reciever != null)
				_reciever.OnSubmit(this);
			if(AutoClearOnSubmit)
				ClearText();
			if(LoseFocusOnSubmit)
			{
				Deselect();
			}
		}

		public void LoadPref()
		{
			// The current text is the fallback when nothing is stored under PlayerPrefID.
			OnTextChanged( UnityEngine.PlayerPrefs.GetString(
				PlayerPrefID, _text) );
		}
		public void SavePref()
		{
			UnityEngine.PlayerPrefs.SetString(PlayerPrefID, _text);
		}

		public void ClearPref()
		{
			UnityEngine.PlayerPrefs.DeleteKey(PlayerPrefID);
		}

	}
}

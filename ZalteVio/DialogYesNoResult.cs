#pragma warning disable 0168 // variable declared but not used.
#pragma warning disable 0219 // variable assigned but not used.
#pragma warning disable 0414 // private field assigned but not used.

using Rapid.Unity.Gui;
using UnityEngine;
using Rapid.Unity.Localization;

#region DIALOGS

	/// <summary>
	/// Yes/No Dialog
	/// </summary>
	/// <param name="yes">If set to <c>true</c> yes.</param>
    public delegate void DialogYesNoResult(bool yes);

#endregion

#pragma warning restore 0168 // variable declared but not used.
#pragma warning restore 0219 // variable assigned but not used.
#pragma warning restore 0414 // private field assigned but not used.

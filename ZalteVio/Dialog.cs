#pragma warning disable 0219 // variable assigned but not used.
using UnityEngine;
using Rapid.Unity.Gui;

namespace ZalteVio
{
#region Delegates
	
	
	/// <summary>
	/// Language dialog finished
	/// </summary>
	public delegate void LanguageDialogDone();
	
	/// <summary>
	/// Parent control unlocked delegate.
	/// </summary>
	/// <param name="codeCorrect">If set to <c>true</c> code correct.</param>
	public delegate void ParentControlUnlocked(bool codeCorrect);
	
#endregion
	
	
}
#pragma warning restore 0219 // variable assigned but not used.

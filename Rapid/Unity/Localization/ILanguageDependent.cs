namespace Rapid.Unity.Localization
{
	using UnityEngine;

	/// <summary>
	/// Denotes a class that depends on language
	/// and should listen for any language changes
	/// </summary>
	public interface ILanguageDependent
	{
		void OnLanguageChanged(SystemLanguage language);
	}
}

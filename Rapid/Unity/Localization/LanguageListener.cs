namespace Rapid.Unity.Localization
{
	using UnityEngine;

	/// <summary>
	/// A baseclass to create components that listen for a language change
	/// </summary>
	public abstract class LanguageListener : MonoBehaviour, ILanguageDependent
	{
		public virtual void CacheComponents() {}

		protected virtual void Awake()
		{
			this.CacheComponents();
			// This needs the LanguageDatabase to have run Awake before this component, or Current
			// is null.
			LanguageDatabase.Current.Listeners.Add(this);
		}

		public abstract void OnLanguageChanged(SystemLanguage language);
	}
}

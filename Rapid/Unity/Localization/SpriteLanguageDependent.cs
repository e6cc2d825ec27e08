/*
 * Sets a sprite's type from a per-language list. The Sprite component is cached when the listener
 * base calls CacheComponents in Awake; Start applies the current language, and every language
 * change applies it again.
 */
namespace Rapid.Unity.Localization
{
	using System.Collections.Generic;
	using UnityEngine;

	[AddComponentMenu("Rapid/Localization/Sprite Language Dependent")]
	public class SpriteLanguageDependent : LanguageListener
	{
		// Sprite that will be modified
		private Rapid.Sprites.Sprite _sprite;

		public string DefaultSprite = string.Empty;

		public List<LanguageValueKey> Entries;

		public override void CacheComponents()
		{
			base.CacheComponents();

			_sprite = this.GetComponent<Rapid.Sprites.Sprite>();
		}
	
		// Use this for initialization
		void Start()
		{
			OnLanguageChanged(LanguageDatabase.CurrentLanguage);
		}
	
		public override void OnLanguageChanged(SystemLanguage language)
		{
			_sprite.SetType(GetValue(language));
		}

		/// <summary>
		/// The first entry for the language wins; when there is none, DefaultSprite is used.
		/// </summary>
		private string GetValue(SystemLanguage language)
		{
			for(int i = 0;i < this.Entries.Count;i++)
			{
				LanguageValueKey entry = this.Entries[i];

				if(entry.Language == language) { return entry.Value; }
			}

			return this.DefaultSprite;
		}
	}
}

/*
 * Chooses the LanguageFont entry for the active language and exposes it through the static
 * Current. Start resolves the font for the database's language. CurrentFont resolves it again
 * whenever LanguageDatabase.CurrentLanguage differs from the cached language, so the choice
 * follows language changes on the next read. Each LanguageFont holds named FontGroups, which text
 * components select by group name.
 */
namespace Rapid.Unity.Localization
{
	using UnityEngine;
	using System.Collections.Generic;

	/// <summary>
	/// Stores references to fonts based on language
	/// </summary>
	public class LanguageFontCollector : MonoBehaviour
	{
		public static LanguageFontCollector Current;

		public List<LanguageFont> Fonts;
		public LanguageFont DefaultFont;

		private LanguageFont _currentFont;
		private SystemLanguage _currentLanguage = SystemLanguage.Unknown;

		public LanguageFont CurrentFont
		{
			get
			{
				if(_currentLanguage != LanguageDatabase.CurrentLanguage)
				{
					OnLanguageChanged(LanguageDatabase.CurrentLanguage);
				}

				return _currentFont;
			}
		}

		private void Awake()
		{
			LanguageFontCollector.Current = this;

			_currentFont = this.DefaultFont;
		}

		private void OnEnable()
		{
			// Awake runs only once, so a collector enabled again takes Current back here.
			LanguageFontCollector.Current = this;
		}

		private void OnDisable()
		{
			LanguageFontCollector.Current = null;
		}

		private void OnApplicationQuit()
		{
			LanguageFontCollector.Current = null;
		}

		/// <summary>
		/// Needs LanguageDatabase.Current to be set when Start runs.
		/// </summary>
		private void Start()
		{
			OnLanguageChanged(LanguageDatabase.Current.Language);
		}

		/// <summary>
		/// The first entry in Fonts that matches wins, so list order decides overlaps; with no
		/// match, DefaultFont is returned.
		/// </summary>
		private LanguageFont FindFont(SystemLanguage lang)
		{
			for(int i = 0;i < this.Fonts.Count;i++)
			{
				LanguageFont font = this.Fonts[i];

				if(font.Matches(lang)) { return font; }
			}

			return this.DefaultFont;
		}

		public void OnLanguageChanged(SystemLanguage language)
		{
			_currentLanguage = language;
			_currentFont = FindFont(language);
		}

		[System.Serializable]
		public class FontGroup
		{
			public string GroupName;
			public Font Font;
			public int FontSize;
		}

		[System.Serializable]
		public class LanguageFont
		{
			public SystemLanguage Language;
			public List<SystemLanguage> Languages;
			public List<FontGroup> FontGroups;

			/// <summary>
			/// Checks the single Language first, then the Languages list.
			/// </summary>
			public bool Matches(SystemLanguage language)
			{
				if(language == this.Language) { return true; }

				for(int i = 0;i < this.Languages.Count;i++)
				{
					if(this.Languages[i] == language)
					{
						return true;
					}
				}

				return false;
			}

			public FontGroup Find(string groupName)
			{
				// An empty or unknown group name gives the first group, so FontGroups needs at
				// least one element.
				if(string.IsNullOrEmpty(groupName))
				{
					return this.FontGroups[0];
				}

				for(int i = 0;i < this.FontGroups.Count;i++)
				{
					if(this.FontGroups[i].GroupName == groupName)
					{
						return this.FontGroups[i];
					}
				}

				return this.FontGroups[0];
			}
		}
	}


}

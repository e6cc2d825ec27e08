/*
 * Picks the text entry id by the running platform. The first Entries item whose Platform equals
 * Application.platform supplies the id; with no match, the inherited EntryID is used. GetText
 * returns that entry's text or DefaultText, and UpdateText also sets characterSize from the
 * entry's Scale.
 */
namespace Rapid.Unity.Localization
{
	using System;
	using UnityEngine;

	public class TextMeshLanguagePlatformDependent : TextMeshLanguageDependent
	{
		public Entry[] Entries;

		public override string GetText()
		{
			RuntimePlatform platform = Application.platform;

			// Items are checked in array order, so a later item with the same platform is never
			// reached.
			for(int i = 0;i < this.Entries.Length;i++)
			{
				if(Entries[i].Platform == platform)
				{
					return LanguageDatabase.Current.TryGetText(Entries[i].Id, DefaultText);
				}
			}

			return LanguageDatabase.Current.TryGetText(EntryID, DefaultText);
		}

		public override void UpdateText()
		{
			RuntimePlatform platform = Application.platform;

			for(int i = 0;i < this.Entries.Length;i++)
			{
				// Found sub-entry
				if(Entries[i].Platform == platform)
				{
					TextEntry platformEntry = LanguageDatabase.Current.TryFindEntry(Entries[i].Id);

					if(platformEntry != null)
					{
						_textMesh.characterSize = _originalScale * platformEntry.Scale;
						_textMesh.text = platformEntry.Content;
					}
					else
					{
						_textMesh.characterSize = _originalScale;
						_textMesh.text = DefaultText;
					}

					// Returning here means a matched platform whose id is missing shows
					// DefaultText rather than falling back to EntryID.
					return;
				}
			}

			// Default to base
			TextEntry entry = LanguageDatabase.Current.TryFindEntry(EntryID);

			if(entry != null)
			{
				_textMesh.characterSize = _originalScale * entry.Scale;
				_textMesh.text = entry.Content;
			}
			else
			{
				_textMesh.characterSize = _originalScale;
				_textMesh.text = DefaultText;
			}
		}

		[System.Serializable]
		public class Entry
		{
			public RuntimePlatform Platform;
			public string Id;
		}
	}
}

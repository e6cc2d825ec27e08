/*
 * Supplies the raw text of one language file from the first source that is set: an assigned
 * TextAsset, then a Resources path, then a path relative to Application.dataPath. It returns null
 * when none of them gives text, and LanguageDatabase.LoadText then adds nothing.
 * ContainsOneLanguage together with Language lets the database skip the file for other languages.
 */
namespace Rapid.Unity.Localization
{
	using System;
	using UnityEngine;
	using Rapid.Unity;
	using Rapid.Unity.Tools;
	using Rapid.Xml;

	[System.Serializable]
	public class LanguageFileReference
	{
		public bool ContainsOneLanguage = false;
		public SystemLanguage Language;

		public TextAsset TextAsset;
		public string ResourcePath;
		public string FileRelativePath;

		public string GetText()
		{
			if(this.TextAsset != null)
			{
				return this.TextAsset.text;
			}

			if(!string.IsNullOrEmpty(this.ResourcePath))
			{
				// A Resources path that loads nothing falls through to the file path.
				UnityEngine.Object textAsset = Resources.Load(this.ResourcePath, ResourceDatabase.TextAssetType);

				if(textAsset != null)
				{
					return ((TextAsset)textAsset).text;
				}
			}

			if(!string.IsNullOrEmpty(this.FileRelativePath))
			{
				string path = Application.dataPath + "/" + this.FileRelativePath;

				System.IO.StreamReader reader = null;

				try
				{
					// The reader detects the encoding from a byte order mark.
					reader = new System.IO.StreamReader(path, true);	
				}
				catch(System.IO.DirectoryNotFoundException e)
				{
					throw	(e.Message.Length > 0) ? 
							new Exception(e.Message) :
							new Exception("Error loading xml file \"" + path + "\", file not found!");
				}
				catch(Exception e)
				{
					throw e;
				}

				string text = reader.ReadToEnd();

				reader.Close();
				reader = null;

				return text;
			}

			return null;
		}
	}
}

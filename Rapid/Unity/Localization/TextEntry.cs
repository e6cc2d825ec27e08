/*
 * Holds one localized string, its id and a size scale that defaults to 1. The XML constructor
 * takes the content and an optional Scale attribute from the child named after the current
 * language, and it throws when that child is missing.
 */
namespace Rapid.Unity.Localization
{
	using System;
	using Rapid.Xml;

	public class TextEntry
	{
		public string Content;
		public float Scale = 1.0f;

		public TextEntry()
		{
			this.Id = string.Empty;
			Scale = 1.0f;
		}

		public TextEntry(XmlNode node)
		{
			this.Id = string.Empty;
			Scale = 1.0f;

			this.FromXml(node);
		}

		public string Id
		{
			get;
			set;
		}

		public void FromXml(XmlNode node)
		{
			this.Content = string.Empty;
			Scale = 1.0f;

			XmlNode lang = node.TryFindChild(LanguageDatabase.Current.LanguageString);

			if(lang == null)
			{
				throw new Exception("No language content found for entry \"" + node.Name + "\"");
			}	

			this.Content = lang.ValueString;
			this.Scale = lang.TryGetAttributeValue("Scale", 1.0f);
		}
	}
}

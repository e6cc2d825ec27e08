/*
 * Pairs a language with a string value for per-language lookups.
 */
namespace Rapid.Unity.Localization
{
	using System;
	using UnityEngine;

	[System.Serializable]
	public class LanguageValueKey
	{
		public SystemLanguage Language;
		public string Value;
	}
}

/*
 * Keeps the active language and a dictionary of localized text entries built from the configured
 * language files. Awake picks the language (saved preference, else device language, optionally
 * forced into AvailableLanguages), then ReloadAllText parses each file through LoadText. Setting
 * Language saves it, rebuilds the dictionary and calls each registered listener. The static
 * Current points at the enabled instance and backs the static accessors. The string parser is a
 * state machine whose states pass the shared cursor i and buffer builder to each other, storing
 * one TextEntry per key for the current language only.
 */
namespace Rapid.Unity.Localization
{
	using System;
	using System.Collections.Generic;
	using System.Text;
	using UnityEngine;
	using Rapid;
	using Rapid.Xml;
	using Rapid.Unity.Tools;

	[AddComponentMenu("Rapid/Localization/Language Database")]
	public class LanguageDatabase : MonoBehaviour
	{
		/// <summary>
		/// Only read in Awake, and only when ForceToAvailableLanugages is set.
		/// </summary>
		public SystemLanguage[] AvailableLanguages;
		public bool ForceToAvailableLanugages = false;

		/// <summary>
		/// PlayerPrefs key that holds the language as its integer enum value.
		/// </summary>
		public const string LanguagePreferenceKey = "Language";

		public TextAsset[] TextFiles;
		/// <summary>
		/// Read in list order by ReloadAllText, so it must be assigned before text is reloaded.
		/// </summary>
		public List<LanguageFileReference> LanguageFiles;

		private SystemLanguage _language = SystemLanguage.Unknown;
		/// <summary>
		/// Cached name of _language; it is compared with the language block names in the text files
		/// and used as the XML child name.
		/// </summary>
		private string _languageString = "Unknown";

		public SystemLanguage DefaultLanguage = SystemLanguage.English;

		public bool DebugMessages = false;

		/// <summary>
		/// Created in Awake and notified in list order after the text has been reloaded.
		/// </summary>
		public List<ILanguageDependent> Listeners;

		public static LanguageDatabase Current;

		/// <summary>
		/// Falls back to the device language when no database is enabled, so reads need no null
		/// check; setting it without a database only logs an error.
		/// </summary>
		public static SystemLanguage CurrentLanguage
		{
			get
			{
				return ((LanguageDatabase.Current != null) ? LanguageDatabase.Current.Language : Application.systemLanguage);
			}
			set
			{
				if(LanguageDatabase.Current == null)
				{
					Debug.LogError("Can't change language: no LanguageDatabase initialized.");
					return;
				}

				LanguageDatabase.Current.Language = value;
			}
		}

		public static string CurrentLanguageString
		{
			get
			{
				return ((LanguageDatabase.Current != null) ? LanguageDatabase.Current.LanguageString : Application.systemLanguage.ToString());
			}
		}

		/// <summary>
		/// Keyed by entry id; it is replaced in Awake and cleared on every reload.
		/// </summary>
		public Dictionary<string, TextEntry> TextEntries
		{
			get;
			private set;
		}

		public SystemLanguage Language
		{
			get
			{
				return _language;
			}
			set
			{
				// Setting the same language does nothing, so text is not parsed again and
				// listeners are not called.
				if(value == _language) { return; }

				_language = value;
				_languageString = value.ToString();

				PlayerPrefs.SetInt(LanguageDatabase.LanguagePreferenceKey, (int)_language);

				// Text is reloaded before listeners run, so a listener that reads entries in
				// OnLanguageChanged sees the new language.
				ReloadAllText();

				for(int i = 0;i < this.Listeners.Count;i++)
				{
					this.Listeners[i].OnLanguageChanged(_language);
				}
			}
		}

		public string LanguageString
		{
			get
			{
				return _languageString;
			}
		}

		/// <summary>
		/// Both static lookups need an enabled database, with Current set.
		/// </summary>
		public static string GetText(string id)
		{
			return LanguageDatabase.Current.TryGetText(id);
		}

		public static TextEntry GetEntry(string id)
		{
			return LanguageDatabase.Current.TryFindEntry(id);
		}

		private void Awake()
		{
			LanguageDatabase.Current = this;

			Listeners = new List<ILanguageDependent>(64);
			TextEntries = new Dictionary<string, TextEntry>(512);

			// A saved preference wins over the device language.
			if(PlayerPrefs.HasKey(LanguageDatabase.LanguagePreferenceKey))
			{
				_language = (SystemLanguage)PlayerPrefs.GetInt(LanguageDatabase.LanguagePreferenceKey);
			}
			else
			{
				_language = Application.systemLanguage;
			}

			// Example: with French saved and AvailableLanguages {English, German}, no match is
			// found, so DefaultLanguage is used and saved back as the preference.
			if(ForceToAvailableLanugages)
			{
				bool found = false;

				for(int i = 0;i < AvailableLanguages.Length;i++)
				{
					if(_language != AvailableLanguages[i]) { continue; }

					found = true;
					break;
				}

				if(!found)
				{
					_language = DefaultLanguage;
					PlayerPrefs.SetInt(LanguageDatabase.LanguagePreferenceKey, (int)_language);
				}
			}

			_languageString = _language.ToString();


			this.ReloadAllText();
		}

		/// <summary>
		/// Rebuilds the dictionary from scratch so entries from the previous language do not
		/// remain; clearing first also keeps the duplicate-key checks in LoadText from firing on a
		/// reload.
		/// </summary>
		public void ReloadAllText()
		{
			if(TextEntries == null)
			{
				TextEntries = new Dictionary<string, TextEntry>(128);
			}

			TextEntries.Clear();

			for(int i = 0;i < this.LanguageFiles.Count;i++)
			{
				LoadFile(this.LanguageFiles[i]);
			}
		}

		public void LoadFile(LanguageFileReference file)
		{
			// A file marked as holding one language is skipped unless that language is active;
			// other files are parsed for the active language's blocks.
			if(file.ContainsOneLanguage && file.Language != _language) { return; }

			LoadText(file.GetText());
		}

		private void OnEnable()
		{
			// Awake runs only once, so a database enabled again takes Current back here.
			LanguageDatabase.Current = this;
		}

		private void OnDisable()
		{
			// With Current cleared, the static language properties fall back to the device
			// language.
			LanguageDatabase.Current = null;
		}

		private void OnApplicationQuit()
		{
			LanguageDatabase.Current = null;
		}

		public void RevertToDefaultLanguage()
		{
			this.Language = this.DefaultLanguage;
		}

		public void RevertToDeviceLanguage()
		{
			this.Language = Application.systemLanguage;
		}

		/// <summary>
		/// Search for an entry by original id.
		/// </summary>
		public TextEntry TryFindEntry(string id)
		{
			// A missing id leaves entry null, and the warning is only logged when DebugMessages is
			// on; a null id makes the dictionary lookup throw.
			TextEntry entry = null;
			TextEntries.TryGetValue(id, out entry);

			if(this.DebugMessages && entry == null)
			{
				Debug.LogWarning("Could not find language entry \"" + id + "\"");
			}

			return entry;
		}

		public string TryGetText(string id)
		{
			TextEntry entry = null;
			TextEntries.TryGetValue(id, out entry);

			if(this.DebugMessages && entry == null)
			{
				Debug.LogWarning("Could not find language entry \"" + id + "\"");
			}

			// A missing entry gives an empty string, not null.
			return (entry != null) ? entry.Content : string.Empty;
		}

		public string TryGetText(string id, string defaultText)
		{
			TextEntry entry = null;
			TextEntries.TryGetValue(id, out entry);

			if(this.DebugMessages && entry == null)
			{
				Debug.LogWarning("Could not find language entry \"" + id + "\"");
			}

			return (entry != null) ? entry.Content : defaultText;
		}

		public void LoadText(XmlNode entries)
		{
			// Each child becomes an entry keyed by its node name, and TextEntry reads the child
			// named after the current language.
			if(entries == null) { return; }

			TextEntries = (TextEntries != null) ? TextEntries : new Dictionary<string, TextEntry>();

			for(int i = 0;i < entries.Count;i++)
			{
				XmlNode entry = entries.GetChild(i);

				try
				{
					// Add throws when the name is already present, and that is reported again with
					// the entry name.
					TextEntries.Add(entry.Name, new TextEntry(entry));
				}
				catch
				{
					throw new System.Exception("Entry \"" + entry.Name + "\" already exists in language database.");
				}
			}
		}

		/*
		{ID[PARAMS] { Lang{Content} NumberedKeyLang{Content} } { Lang{Content} NumberedKeyLang{Content} } } ...

		OutBattle_GemPrice[Scale=1][OneLine=0] 
		{ 
			English[Scale=4][trim=0] 
			{ 
				Gems required  <Bmp gemblue Pos=640,-560 />
			}

			English[Scale=2][trim=1] 
			{ 
				To collect Gems, click <Bmp gemblue/> on the top left of the Base Camp screen.
			}

			SimplifiedChinese[Scale=4][trim=0] 
			{ 
				蓝宝石数量  <Bmp gemblue Pos=640,-560 />
			}

			SimplifiedChinese[Scale=2][trim=1] 
			{ 
				累积蓝宝石，请点击基地屏幕左上方的<Bmp gemblue/>
			}
		}
		*/
		public void LoadText(string entries)
		{
			// Null or empty text, which GetText returns when a file reference has no source, adds
			// nothing.
			if(string.IsNullOrEmpty(entries))
			{
				return;
			}

			StringBuilder builder = new StringBuilder(1024);

			ParseState state = ParseState.Scan;

			// A trim=0 param clears this for the current entry; it goes back to true when an entry
			// or a language group ends.
			bool trim = true;
			// When set, each key block holds named language blocks instead of bare content.
			bool multiLanguage = false;
			// Marks that the active language's block of the current entry has been matched, so
			// ScanClause goes straight to content after that block's params.
			bool languageFound = false;

			// The entry being built: ReadKey creates it, params write its Scale, and ReadContent
			// stores it.
			TextEntry entry = null;

			int i = 0;

			// Scan to first '='
			StringTools.ReadUntil(builder, ref i, entries.Length, entries, '=', true);

			// Increment past '='
			i++;

			// Deside if there are more languages
			int languageCount = StringTools.ToDigit(entries[i]);

			// Example: a header ending in '=2' reads a languageCount of 2 and turns on language
			// blocks, while '=1' keeps bare content.
			if(languageCount > 1) { multiLanguage = true; }

			// Incrmenet past number or language content start
			i++;

			// Clear
			builder.Length = 0;

			for(;i < entries.Length;i++)
			{
				switch(state)
				{
					// Skips whitespace, control characters, '|' and stray '}' between entries; a
					// '-' starts a comment that runs to the end of the line.
					case ParseState.Scan:

					while(i < entries.Length)
					{
						char ch = entries[i];

						if(StringTools.IsWhiteSpaceOrNewLine(ch) || char.IsControl(ch))
						{
							i++;
							continue;
						}

						bool readKey = false;

						switch(ch)
						{
							// Content is coming up
							case '{':	
							{
								readKey = true;
								state = ParseState.GoToEndClause;
								break;
							}

							// License or divider
							case '|':
							{
								break;
							}

							// End of this group
							case '}':	
							{
								break;
							}

							// Comment
							case '-':
							{
								StringTools.ScanUntilNewline(entries, ref i);
								break;
							}

							// Content key
							default:	
							{
								readKey = true;
								state = ParseState.ReadKey;
								// A '[' is left for ReadKey (the loop's i++ comes back to it), which
								// rejects params with no key name before them.
								if(ch == '[') { i--; } else { builder.Append(ch); }
								break;
							}
						}

						// Leaving the while loop here lets the outer loop's i++ step past the
						// key's first character, which is already in builder.
						if(readKey) { break; }

						i++;
					}

					break;

					// Reached after a key or a params group; it waits for the next '[' or '{' and
					// ignores everything else.
					case ParseState.ScanClause:
					
						for(;i < entries.Length;i++)
						{
							char ch = entries[i];

							// Start reading content
							if(ch == '{')
							{
								// After a language block was matched through its params, as in
								// English[Scale=2] {...}, the next '{' opens that block's content
								// and not another language name.
								state = (multiLanguage && !languageFound) ? ParseState.ReadLanguage : ParseState.ReadContent;
								break;
							}
							else if(ch == '[')
							{
								state = ParseState.ReadParams;
								break;
							}
							else if(char.IsWhiteSpace(ch))
							{
								continue;
							}
						}

					break;

					case ParseState.ReadKey:
					
						// Collects the key until whitespace, '[' or '{'; the delimiter is not
						// added, and the outer i++ moves past it.
						for(;i < entries.Length;i++)
						{
							char ch = entries[i];

							bool stateHasChanged = false;

							// End of key name, starting parameters to entry
							if(StringTools.IsWhiteSpaceOrNewLine(ch))
							{
								state = ParseState.ScanClause;
								stateHasChanged = true;
							}
							// Start reading entry parameters
							else if(ch == '[')
							{
								state = ParseState.ReadParams;
								stateHasChanged = true;
							}
							// Start reading languages
							else if(ch == '{')
							{
								state = multiLanguage ? ParseState.ReadLanguage : ParseState.ReadContent;
								stateHasChanged = true;
							}

							// A state change means the key has been read entirely
							if(stateHasChanged)
							{
								if(builder.Length <= 0)
								{
									throw new Exception("Missing key name at [" + StringTools.LineInfoAtIndex(entries, i) + "]");	
								}

								entry = new TextEntry();
								entry.Id = builder.ToString();
								builder.Length = 0;

								// Only keys already stored are checked, and an entry with no block
								// for the active language is never stored.
								if(TextEntries.ContainsKey(entry.Id))
								{
									throw new Exception("Duplicate keys found " + entry.Id);
								}

								break;
							}
							else
							{
								builder.Append(ch);
							}
						}

					break;

					// Each param is name=value, and the name is compared in lower case, so Scale
					// and scale both set the entry scale.
					case ParseState.ReadParams:

					for(;i < entries.Length;i++)
					{
						char ch = entries[i];

						// Done reading param string
						if(ch == ']')
						{
							// Once the params are done, the next '[' or '{' is looked for.
							state = ParseState.ScanClause;

							break;
						}
						// Ignore
						else if(char.IsControl(ch) || char.IsWhiteSpace(ch))
						{
							continue;
						}
						// Read
						else
						{
							if(!StringTools.ReadLowerCaseUntil(builder, ref i, entries.Length, entries, '=', true))
							{
								throw new Exception("No matching '=' found after param \"" + builder.ToString() + "\"");
							}

							if(builder.Length > 0)
							{
								// Steps past '=' to the value.
								i++;

								if(StringTools.EqualsString(builder, "scale"))
								{
									builder.Length = 0;
									StringTools.ReadUntilAny(builder, ref i, entries.Length, entries, " ]", false);
									// Steps back so the loop's i++ returns to the character where
									// the value stopped, letting a ']' still end the params.
									i--;
									string scale = builder.ToString();

									// The invariant culture makes '1.5' read the same under every
									// device locale; this overwrites a scale from an earlier
									// params group, so a language block's Scale replaces the
									// key's.
									if(!float.TryParse(scale, System.Globalization.NumberStyles.Float, System.Globalization.CultureInfo.InvariantCulture, out entry.Scale))
									{
										throw new Exception("Unable to parse scale from " + scale);
									}
								}

								if(StringTools.EqualsString(builder, "trim"))
								{
									builder.Length = 0;
									StringTools.ReadUntilAny(builder, ref i, entries.Length, entries, " ]", false);
									i--;

									// Any value starting with '0' turns trimming off, and other
									// values leave it unchanged.
									if(builder.Length >= 1 && builder[0] == '0')
									{
										trim = false;
									}
								}

								builder.Length = 0;
							}
						}
					}

					break;

					case ParseState.ScanNewLine:

					for(;i < entries.Length;i++)
					{
						if(StringTools.IsNewlineAtIndex(entries, ref i))
						{
							state = ParseState.ReadContent;
							break;
						}

						char ch = entries[i];

						if(StringTools.IsPrintAndNotWhite(ch))
						{
							state = ParseState.ReadContent;
							i--;
							break;
						}
					}

					break;

					// Collects a language name without whitespace until its '[' or '{' and
					// compares it with the active language name; reaching the key's closing '}'
					// with no match drops the entry, so lookups for it give the default.
					case ParseState.ReadLanguage:

					for(;i < entries.Length;i++)
					{
						char ch = entries[i];

						if(ch == '[' || ch == '{')
						{
							string lang = builder.ToString().Trim();
							builder.Length = 0;

							if(lang == this._languageString)
							{
								languageFound = true;
								state = (ch == '{') ? ParseState.ReadContent : ParseState.ReadParams;
								break;
							}
							else
							{
								// A block for another language is skipped up to its first '}', so
								// content in it cannot contain '}'.
								StringTools.ScanUntil(entries, ref i, '}');
							}
						}
						else if(ch == '}') { trim = true; state = ParseState.Scan; break; }
						else if(StringTools.IsPrintAndNotWhite(ch))
						{
							builder.Append(ch);
						}
					}

					break;

					case ParseState.ReadContent:	

					for(;i < entries.Length;i++)
					{
						char ch = entries[i];

						// End of reading content
						if(ch == '}')
						{
							// Trimming removes spaces, tabs and line breaks around the content;
							// with trim=0 the text is stored exactly as written between the
							// braces.
							entry.Content = trim ? StringTools.ToStringTrimmed(builder, " \t\n\r") : builder.ToString();
							builder.Length = 0;

							TextEntries.Add(entry.Id, entry);
							entry = null;

							trim = true;
							languageFound = false;

							// Read until end of languages
							if(multiLanguage)
							{
								// Skips the remaining language blocks: '{' enters one, '}' leaves
								// it, and a '}' seen outside any block is the key's closing brace.
								// Example: after German{Hallo} in Hello { English{Hi}
								// German{Hallo} French{Salut} }, French's braces go in and out,
								// then the final '}' ends the loop.
								bool outsideBlock = true;

								i++;

								while(i < entries.Length)
								{
									ch = entries[i];

									if(ch == '}')
									{
										if(outsideBlock)
										{
											break;
										}

										outsideBlock = true;
									}
									else if(ch == '{')
									{
										outsideBlock = false;
									}	

									i++;
								}
							}

							// Entry is finished!
							state = ParseState.Scan;

							break;
						}

						builder.Append(ch);
					}
					break;
				}
			}

			// Ending in any state other than Scan means a block was left open, such as content
			// with no closing '}'.
			if(state != ParseState.Scan)
			{
				throw new Exception("Error, parsing missmatch " + state + "\n" + builder.ToString());
			}
		}

		private enum ParseState : byte
		{
			Scan,
			ScanLang,
			ScanClause,
			GoToEndClause,
			ReadKey,
			ReadParams,
			ScanNewLine,
			ReadLanguage,
			ReadContent
		}
	}
}

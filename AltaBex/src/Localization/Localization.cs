/*
 * Implements IStringLocalizer over JSON files named Localization.<culture>.json in one folder. The
 * constructor scans that folder once to collect the available culture names, and setLang switches
 * only to one of those. Every lookup reopens the current culture's file and reads its tokens until
 * it finds the key, so nothing is cached between calls.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Text.RegularExpressions;
using Microsoft.Extensions.Localization;
using Newtonsoft.Json;
namespace AltaBex.Localization
{
	public class Localization : IStringLocalizer
	{
		private readonly JsonSerializer _serializer = new JsonSerializer();

		private string pathLangs = string.Empty;

		/// <summary>
		/// Used until setLang succeeds; lookups return nothing unless a file for this culture was
		/// found at construction.
		/// </summary>
		private string lang = "uk-UA";

		private ArrayList languages = new ArrayList();

		public Localization(string pathLangs)
		{
			this.pathLangs = pathLangs;
			Initialize();
		}

		public IStringLocalizer WithCulture(CultureInfo culture)
		{
			return this;
		}

		public LocalizedString this[string name]
		{
			// A missing key gives the key itself as the value, with ResourceNotFound set.
			get
			{
				string value = GetString(name);
				return new LocalizedString(name, value ?? name, value == null);
			}
		}

        // Indexer that takes name and default value
        public LocalizedString this[string name, string value]
        {
            // The fallback value goes through the two-argument LocalizedString constructor, so
            // ResourceNotFound reads false even though the key was missing.
            get
            {
                var localizedString = this[name];
                if (localizedString.ResourceNotFound)
                {
                    return new LocalizedString(name, value);
                }
                return localizedString;
            }
        }

        // Indexer that takes name and params object[]
        public LocalizedString this[string name, params object[] arguments]
        {
            // Only found strings are formatted; a missing key returns the key unformatted, with
            // ResourceNotFound still set.
            get
            {
                var localizedString = this[name];
                if (localizedString.ResourceNotFound)
                {
                    return localizedString;
                }
                var formattedString = string.Format(localizedString.Value, arguments);
                return new LocalizedString(name, formattedString);
            }
        }

        /// <summary>
        /// Lazy: the file opens on the first MoveNext and stays open until enumeration ends or the
        /// enumerator is disposed. It yields every property name at any depth, paired with the
        /// value read right after it.
        /// </summary>
        public IEnumerable<LocalizedString> GetAllStrings(bool includeParentCultures)
		{
			if (!string.IsNullOrWhiteSpace(lang))
			{
				if (!getLanguages().Contains(lang))
				{
					yield break;
				}
				string nameFile = Path.Combine(pathLangs, $"Localization.{lang}.json");
				using (FileStream input = new FileStream(nameFile, FileMode.Open, FileAccess.Read, FileShare.Read))
				using (StreamReader sReader = new StreamReader(input))
				using (JsonTextReader reader = new JsonTextReader(sReader))
				{
					while (reader.Read())
					{
						if (reader.TokenType == JsonToken.PropertyName)
						{
							string key = reader.Value.ToString();
							reader.Read();
							string value = _serializer.Deserialize<string>(reader);
							yield return new LocalizedString(key, value);
						}
					}
				}
			}
		}

		private string GetString(string key)
		{
			if (string.IsNullOrWhiteSpace(lang) || !getLanguages().Contains(lang))
			{
				return null;
			}
			string fileName = $"Localization.{lang}.json";
			string filePath = Path.Combine(pathLangs, fileName);
			if (File.Exists(Path.GetFullPath(filePath)))
			{
				return GetValueFromJSON(key, Path.GetFullPath(filePath));
			}
			return null;
		}

		private string GetValueFromJSON(string propertyName, string fname)
		{
			if (string.IsNullOrWhiteSpace(propertyName) || string.IsNullOrWhiteSpace(fname))
			{
				return null;
			}
			using (FileStream input = new FileStream(fname, FileMode.Open, FileAccess.Read, FileShare.Read))
			using (StreamReader sReader = new StreamReader(input))
			using (JsonTextReader reader = new JsonTextReader(sReader))
			{
				// Matches the first property with this exact, case-sensitive name at any nesting
				// depth. It reads the value by stepping onto the next token and deserializing it.
				while (reader.Read())
				{
					if (reader.TokenType == JsonToken.PropertyName && reader.Value.ToString() == propertyName)
					{
						reader.Read();
						return _serializer.Deserialize<string>(reader);
					}
				}
				return null;
			}
		}

		/// <summary>
		/// An exception while listing the folder is caught and leaves the list empty. The culture
		/// name is the file name with "Localization." removed, so Localization.en-US.json gives
		/// en-US.
		/// </summary>
		private void Initialize()
		{
			languages.Clear();
			try
			{
				string[] fileSystemEntries = Directory.GetFileSystemEntries(pathLangs);
				foreach (string path in fileSystemEntries)
				{
					Regex regex = new Regex("Localization.[a-zA-Z-]*.json");
					if (regex.IsMatch(path))
					{
						string item = Path.GetFileNameWithoutExtension(path).Replace("Localization.", string.Empty);
						languages.Add(item);
					}
				}
			}
			catch
			{
			}
		}

		public ArrayList getLanguages()
		{
			return languages;
		}

		/// <summary>
		/// Contains compares strings by ordinal equality, so the name must match the file's
		/// spelling and case; on failure the current language is kept.
		/// </summary>
		public bool setLang(string _lang)
		{
			if (string.IsNullOrWhiteSpace(_lang) || !getLanguages().Contains(_lang))
			{
				return false;
			}
			lang = _lang;
			return true;
		}

		public string getText(string key, string defaultValue)
		{
			return defaultValue;
		}
	}
}

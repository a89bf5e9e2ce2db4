using System;
using System.Collections.Generic;
using Newtonsoft.Json;
using UnityEngine;

namespace InfinityEngine.Localization
{
	/// <summary>
	/// Holds the texts of the current language, loaded from Resources/Localization/{language}.
	/// A key with no text is shown as the key itself.
	/// </summary>
	public static class ISILocalization
	{
		public static event Action onLanguageChanged;

		public static string CurrentLanguage { get; private set; }

		private static Dictionary<string, string> _values;

		/// <summary>
		/// Loads a language's texts; false when that language does not ship.
		/// </summary>
		public static bool SetLanguage(string aLanguage)
		{
			TextAsset data = Resources.Load<TextAsset>("Localization/" + aLanguage);
			if (data == null)
			{
				return false;
			}

			_values = JsonConvert.DeserializeObject<Dictionary<string, string>>(data.text);
			CurrentLanguage = aLanguage;
			if (onLanguageChanged != null)
			{
				onLanguageChanged();
			}
			return true;
		}

		/// <summary>
		/// aOptional is accepted for the callers that pass it and changes nothing.
		/// </summary>
		public static string GetValueOf(string aKey, bool aOptional = false)
		{
			if (_values == null)
			{
				SetLanguage("English");
			}

			string value;
			if (aKey != null && _values != null && _values.TryGetValue(aKey, out value))
			{
				return value;
			}
			return aKey;
		}

		public static string GetFormatedValueOf(string aKey, params object[] aArgs)
		{
			return string.Format(GetValueOf(aKey), aArgs);
		}
	}
}

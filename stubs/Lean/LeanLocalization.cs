// Stand-in for the Lean Localization asset the scripts call: not the real library.
using System.Collections.Generic;

namespace Lean
{
	public class LeanLocalization
	{
		private static LeanLocalization instance;
		private static readonly Dictionary<string, Dictionary<string, string>> phrases = new Dictionary<string, Dictionary<string, string>>();
		private static readonly Dictionary<string, Dictionary<string, UnityEngine.Object>> objects = new Dictionary<string, Dictionary<string, UnityEngine.Object>>();

		public List<string> Languages = new List<string> { "English" };
		public string CurrentLanguage = "English";

		/// <summary>
		/// This stub's instance is a plain object created on first use, whereas the asset's
		/// LeanLocalization is a component placed in a scene.
		/// </summary>
		public static LeanLocalization Instance
		{
			get
			{
				if (instance == null)
				{
					instance = new LeanLocalization();
				}
				return instance;
			}
		}

		// Switches only to a language in Languages; other names are ignored.
		public void SetLanguage(string language)
		{
			if (language != null && Languages.Contains(language))
			{
				CurrentLanguage = language;
			}
		}

		public static string GetTranslationText(string key)
		{
			Dictionary<string, string> table;
			string text;
			if (key != null && phrases.TryGetValue(Instance.CurrentLanguage ?? "", out table) && table.TryGetValue(key, out text))
			{
				return text;
			}
			return key;
		}

		public static UnityEngine.Object GetTranslationObject(string key)
		{
			Dictionary<string, UnityEngine.Object> table;
			UnityEngine.Object obj;
			if (key != null && objects.TryGetValue(Instance.CurrentLanguage ?? "", out table) && table.TryGetValue(key, out obj))
			{
				return obj;
			}
			return null;
		}

		// Host/test set-up: registering for a language also adds it to Languages.
		public static void AddPhrase(string language, string key, string text)
		{
			AddLanguage(language);
			if (!phrases.ContainsKey(language))
			{
				phrases[language] = new Dictionary<string, string>();
			}
			phrases[language][key] = text;
		}

		public static void AddObject(string language, string key, UnityEngine.Object obj)
		{
			AddLanguage(language);
			if (!objects.ContainsKey(language))
			{
				objects[language] = new Dictionary<string, UnityEngine.Object>();
			}
			objects[language][key] = obj;
		}

		public static void AddLanguage(string language)
		{
			if (!Instance.Languages.Contains(language))
			{
				Instance.Languages.Add(language);
			}
		}

		// Back to the default: only "English", current "English", nothing registered.
		public static void Reset()
		{
			phrases.Clear();
			objects.Clear();
			instance = null;
		}
	}
}

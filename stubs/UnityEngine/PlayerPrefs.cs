// Stand-in for the game engine's API (not the engine): PlayerPrefs, kept in a text file (PLAYERPREFS_PATH, else
// playerprefs.txt under Application.persistentDataPath), read at first use and written on Save. One entry a line:
// type (i, f or s), tab, key, tab, value, with backslash, tab and newlines escaped.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Text;

namespace UnityEngine
{
	public static class PlayerPrefs
	{
		static Dictionary<string, object> values;

		static string FilePath
		{
			get
			{
				string path = Environment.GetEnvironmentVariable("PLAYERPREFS_PATH");
				return string.IsNullOrEmpty(path) ? Path.Combine(Application.persistentDataPath, "playerprefs.txt") : path;
			}
		}

		static Dictionary<string, object> Values
		{
			get
			{
				if (values != null) return values;
				values = new Dictionary<string, object>();
				if (!File.Exists(FilePath)) return values;
				foreach (string line in File.ReadAllLines(FilePath))
				{
					string[] p = line.Split('\t');
					if (p.Length != 3) continue;
					string key = Unescape(p[1]), v = Unescape(p[2]);
					int i; float f;
					if (p[0] == "i" && int.TryParse(v, NumberStyles.Integer, CultureInfo.InvariantCulture, out i)) values[key] = i;
					else if (p[0] == "f" && float.TryParse(v, NumberStyles.Float, CultureInfo.InvariantCulture, out f)) values[key] = f;
					else if (p[0] == "s") values[key] = v;
				}
				return values;
			}
		}

		static string Escape(string s) { return s.Replace("\\", "\\\\").Replace("\t", "\\t").Replace("\n", "\\n").Replace("\r", "\\r"); }
		static string Unescape(string s)
		{
			StringBuilder b = new StringBuilder();
			for (int i = 0; i < s.Length; i++)
			{
				if (s[i] != '\\' || i + 1 == s.Length) { b.Append(s[i]); continue; }
				char c = s[++i];
				b.Append(c == 't' ? '\t' : c == 'n' ? '\n' : c == 'r' ? '\r' : c);
			}
			return b.ToString();
		}

		static T Get<T>(string key, T defaultValue) { object v; return Values.TryGetValue(key ?? "", out v) && v is T ? (T)v : defaultValue; }

		public static int GetInt(string key) { return Get(key, 0); }
		public static float GetFloat(string key) { return Get(key, 0f); }
		public static string GetString(string key) { return Get(key, ""); }
		public static void SetInt(string key, int value) { Values[key ?? ""] = value; }
		public static void SetFloat(string key, float value) { Values[key ?? ""] = value; }
		public static void SetString(string key, string value) { Values[key ?? ""] = value ?? ""; }
		public static bool HasKey(string key) { return Values.ContainsKey(key ?? ""); }
		public static void DeleteKey(string key) { Values.Remove(key ?? ""); }

		/// <summary>
		/// Nothing reaches the file until Save is called. Unity also writes preferences to disk by
		/// itself when the application quits.
		/// </summary>
		public static void Save()
		{
			if (values == null) return;
			StringBuilder b = new StringBuilder();
			List<string> keys = new List<string>(values.Keys);
			keys.Sort(StringComparer.Ordinal);
			foreach (string key in keys)
			{
				object v = values[key];
				string type = v is int ? "i" : v is float ? "f" : "s";
				string text = v is float ? ((float)v).ToString("R", CultureInfo.InvariantCulture) : Convert.ToString(v, CultureInfo.InvariantCulture);
				b.Append(type).Append('\t').Append(Escape(key)).Append('\t').Append(Escape(text)).Append('\n');
			}
			string dir = Path.GetDirectoryName(Path.GetFullPath(FilePath));
			if (!string.IsNullOrEmpty(dir)) Directory.CreateDirectory(dir);
			File.WriteAllText(FilePath, b.ToString());
		}

		internal static void Reset() { values = null; }
	}
}

// Stand-in for UnityEngine.PlayerPrefs: keys kept in a file (PlayerPrefs.txt in the working folder), so they last between runs.
using System.Collections.Generic;
using System.Globalization;
using System.IO;

namespace UnityEngine
{
	public static class PlayerPrefs
	{
		const string FILE = "PlayerPrefs.txt";

		static Dictionary<string, object> s_values;
		static string s_loadedFrom;

		static Dictionary<string, object> Values
		{
			get
			{
				string path = Path.GetFullPath(FILE);
				// A change of working folder loads another file and drops unsaved values; Unity's
				// store does not depend on the working folder.
				if(s_values == null || s_loadedFrom != path)
				{
					s_values = new Dictionary<string, object>();
					s_loadedFrom = path;
					if(File.Exists(path))
					{
						foreach(string line in File.ReadAllLines(path))
						{
							string[] parts = line.Split('\t', 3);
							if(parts.Length < 3) continue;
							string key = System.Uri.UnescapeDataString(parts[1]);
							switch(parts[0])
							{
								case "i": s_values[key] = int.Parse(parts[2], CultureInfo.InvariantCulture); break;
								case "f": s_values[key] = float.Parse(parts[2], CultureInfo.InvariantCulture); break;
								default: s_values[key] = System.Uri.UnescapeDataString(parts[2]); break;
							}
						}
					}
				}
				return s_values;
			}
		}

		public static bool HasKey(string key) { return Values.ContainsKey(key); }
		public static int GetInt(string key) { object v; return Values.TryGetValue(key, out v) && v is int ? (int)v : 0; }
		public static float GetFloat(string key) { object v; return Values.TryGetValue(key, out v) && v is float ? (float)v : 0f; }
		public static string GetString(string key) { object v; return Values.TryGetValue(key, out v) && v is string ? (string)v : ""; }
		public static void SetInt(string key, int value) { Values[key] = value; }
		public static void SetFloat(string key, float value) { Values[key] = value; }
		public static void SetString(string key, string value) { Values[key] = value ?? ""; }
		public static void DeleteKey(string key) { Values.Remove(key); }
		public static void DeleteAll() { Values.Clear(); }

		/// <summary>
		/// Only this call writes the file; Unity also writes preferences on quitting, so here
		/// values set without Save are lost between runs.
		/// </summary>
		public static void Save()
		{
			List<string> lines = new List<string>();
			foreach(KeyValuePair<string, object> pair in Values)
			{
				string kind = pair.Value is int ? "i" : pair.Value is float ? "f" : "s";
				string value = pair.Value is string ? System.Uri.EscapeDataString((string)pair.Value)
					: ((System.IFormattable)pair.Value).ToString(null, CultureInfo.InvariantCulture);
				lines.Add(kind + "\t" + System.Uri.EscapeDataString(pair.Key) + "\t" + value);
			}
			File.WriteAllLines(s_loadedFrom, lines);
		}
	}
}

using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Reflection;

namespace ZENREREX.Core {

	/// <summary>
	/// Texts of the user interface, read from the plain table Strings.txt (one Key=Text a line)
	/// that is embedded in an assembly. An unknown key gives the key itself.
	/// </summary>
	public static class Localization {

		private static Dictionary<Assembly, Dictionary<string, string>> tables = new Dictionary<Assembly, Dictionary<string, string>>();

		private static object tablesSyncRoot = new object();

		/// <summary>
		/// Name of the current culture, e.g. "en-US"; "en" (the table's language) when the
		/// culture is the invariant one.
		/// </summary>
		public static string Culture {
			get { return(CultureInfo.CurrentCulture.Name.Length > 0 ? CultureInfo.CurrentCulture.Name : "en"); }
		}

		public static string Move { get { return(GetString("Move")); } }
		public static string Remove { get { return(GetString("Remove")); } }
		public static string Delete { get { return(GetString("Delete")); } }
		public static string Filter { get { return(GetString("Filter")); } }

		/// <summary>
		/// Gets the text for the key from the table of this assembly.
		/// </summary>
		public static string GetString(string key) {
			return(GetString(null, key));
		}

		/// <summary>
		/// Gets the text for the key from the table of the given assembly, then from the table of
		/// this assembly. A null assembly means this assembly.
		/// </summary>
		public static string GetString(Assembly assembly, string key) {
			if (key == null) return("");
			string text;
			if (assembly != null && assembly != typeof(Localization).Assembly && GetTable(assembly).TryGetValue(key, out text)) return(text);
			if (GetTable(typeof(Localization).Assembly).TryGetValue(key, out text)) return(text);
			return(key);
		}

		/// <summary>
		/// Gets the text for the key in lower case, to be put inside a sentence.
		/// </summary>
		public static string GetStringLower(string key) {
			return(GetString(key).ToLower(CultureInfo.CurrentCulture));
		}

		/// <summary>
		/// Reads the embedded Strings.txt of the assembly once. Lines without '=' are skipped.
		/// </summary>
		private static Dictionary<string, string> GetTable(Assembly assembly) {
			lock (tablesSyncRoot) {
				Dictionary<string, string> table;
				if (tables.TryGetValue(assembly, out table)) return(table);
				table = new Dictionary<string, string>();
				foreach (string name in assembly.GetManifestResourceNames()) {
					if (!name.EndsWith("Strings.txt", StringComparison.OrdinalIgnoreCase)) continue;
					using (StreamReader reader = new StreamReader(assembly.GetManifestResourceStream(name))) {
						string line;
						while ((line = reader.ReadLine()) != null) {
							int p = line.IndexOf('=');
							if (p <= 0) continue;
							table[line.Substring(0, p).Trim()] = line.Substring(p + 1);
						}
					}
				}
				tables.Add(assembly, table);
				return(table);
			}
		}
	}
}

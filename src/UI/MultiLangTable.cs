using UnityEngine;
using System.Collections.Generic;
using System.IO;

using TelteLor.MiniJSON;

namespace TelteLor.UI
{
	/// <summary>
	/// Languages of the string table. The names are the language keys of Data/multilang.json, and
	/// the numbers are the language_index of TextLabel's font options.
	/// </summary>
	public enum MultiLangType
	{
		Korean = 0,
		English = 1,
		Japanese = 2,
	}

	/// <summary>
	/// The game's text in every language, by string id, and the font to draw each language with.
	/// The strings are read once from Data/multilang.json beside the assembly:
	/// { "STRING_ID": { "Korean": "...", "English": "...", ... }, ... }; "{0}" in a string takes the
	/// argument of GetString(id, arg). Setting cur_language switches the language and moves
	/// revision_id on, so labels showing table strings refresh themselves.
	/// </summary>
	public class MultiLangTable : MonoBehaviour
	{
		public const string data_file_name = "multilang.json";
		public const MultiLangType default_language = MultiLangType.Korean;

		/// <summary>
		/// Moves on each time the language changes.
		/// </summary>
		public static int revision_id = 0;

		/// <summary>
		/// The font to draw each language with, by (int)MultiLangType; a missing one leaves the
		/// label's own font.
		/// </summary>
		public Font[] fonts;

		// The language is kept statically so GetString needs no table object (download threads
		// call it too).
		private static MultiLangType language = default_language;
		private static MultiLangTable _instance;

		private static Dictionary<string, Dictionary<string, string>> strings;
		private static readonly object strings_lock = new object();

		/// <summary>
		/// The table in use: the last one awakened in a scene, or one made on first use.
		/// </summary>
		public static MultiLangTable instance
		{
			get
			{
				if (_instance == null)
				{
					GameObject go = new GameObject("MultiLangTable");
					DontDestroyOnLoad(go);
					_instance = go.AddComponent<MultiLangTable>();
				}
				return _instance;
			}
		}

		/// <summary>
		/// The language shown. Setting another one moves revision_id on.
		/// </summary>
		public MultiLangType cur_language
		{
			get { return language; }
			set
			{
				if (language == value)
				{
					return;
				}
				language = value;
				revision_id++;
			}
		}

		void Awake()
		{
			if (_instance != this)
			{
				_instance = this;
				// The new table may bring other fonts, so labels refresh.
				revision_id++;
			}
		}

		void OnDestroy()
		{
			if (ReferenceEquals(_instance, this))
			{
				_instance = null;
			}
		}

		public static MultiLangType GetCurLanguage()
		{
			return language;
		}

		/// <summary>
		/// The text of id in the current language; the default language's text when the current
		/// one has none, and the id itself when the table has no such id.
		/// </summary>
		public static string GetString(string id)
		{
			if (string.IsNullOrEmpty(id))
			{
				return string.Empty;
			}
			Dictionary<string, Dictionary<string, string>> table = GetTable();
			Dictionary<string, string> texts;
			if (!table.TryGetValue(id, out texts))
			{
				return id;
			}
			string text;
			if (texts.TryGetValue(language.ToString(), out text))
			{
				return text;
			}
			if (texts.TryGetValue(default_language.ToString(), out text))
			{
				return text;
			}
			return id;
		}

		/// <summary>
		/// GetString(id) with arg put in place of "{0}".
		/// </summary>
		public static string GetString(string id, object arg)
		{
			string text = GetString(id);
			try
			{
				return string.Format(text, arg);
			}
			catch (System.FormatException)
			{
				return text;
			}
		}

		/// <summary>
		/// The font to draw the current language with, or f when the table has none for it.
		/// </summary>
		public static Font RenewFont(Font f)
		{
			MultiLangTable t = _instance;
			if (t == null || t.fonts == null)
			{
				return f;
			}
			int index = (int)language;
			if (index < 0 || index >= t.fonts.Length || t.fonts[index] == null)
			{
				return f;
			}
			return t.fonts[index];
		}

		private static Dictionary<string, Dictionary<string, string>> GetTable()
		{
			lock (strings_lock)
			{
				if (strings == null)
				{
					strings = LoadStrings(DataFilePath());
				}
				return strings;
			}
		}

		private static string DataFilePath()
		{
			string dir = null;
			string location = typeof(MultiLangTable).Assembly.Location;
			if (!string.IsNullOrEmpty(location))
			{
				dir = Path.GetDirectoryName(location);
			}
			if (string.IsNullOrEmpty(dir))
			{
				dir = System.AppContext.BaseDirectory;
			}
			return Path.Combine(Path.Combine(dir, "Data"), data_file_name);
		}

		private static Dictionary<string, Dictionary<string, string>> LoadStrings(string path)
		{
			Dictionary<string, Dictionary<string, string>> result = new Dictionary<string, Dictionary<string, string>>();
			if (!File.Exists(path))
			{
				Debug.LogWarning("MultiLangTable: no string table at " + path);
				return result;
			}
			JsonDic root = Json.Deserialize(File.ReadAllText(path)) as JsonDic;
			if (root == null)
			{
				Debug.LogWarning("MultiLangTable: cannot read the string table " + path);
				return result;
			}
			foreach (KeyValuePair<string, object> entry in root)
			{
				JsonDic langs = entry.Value as JsonDic;
				if (langs == null)
				{
					continue;
				}
				Dictionary<string, string> texts = new Dictionary<string, string>();
				foreach (KeyValuePair<string, object> lang in langs)
				{
					string text = lang.Value as string;
					if (text != null)
					{
						texts[lang.Key] = text;
					}
				}
				result[entry.Key] = texts;
			}
			return result;
		}
	}
}

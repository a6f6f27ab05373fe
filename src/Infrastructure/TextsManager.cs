using System.Linq;

namespace Infrastructure
{
	/// <summary>
	/// The texts of the chosen language by dotted key. The language's files are read after the
	/// English ones, so a key the language lacks keeps its English text.
	/// </summary>
	public class TextsManager
	{
		private readonly ConfigEntity texts;

		public TextsManager(ConfigEntity texts)
		{
			this.texts = texts ?? new ConfigEntity();
		}

		public bool HasText(string key)
		{
			return key != null && texts.TryGetRaw(key, out var value) && value != null && !(value is ConfigEntity);
		}

		/// <summary>
		/// The unformatted text of key, or null when there is none.
		/// </summary>
		public string GetText(string key)
		{
			return HasText(key) ? texts.GetValue<string>(key) : null;
		}

		public string GetTextOrDefault(string key, string defaultValue)
		{
			return GetText(key) ?? defaultValue;
		}

		/// <summary>
		/// The keys below key, e.g. "loading-tips" gives "tip1", "tip2"; empty when there are none.
		/// </summary>
		public string[] GetSubkeys(string key)
		{
			return texts.GetChild(key, false)?.ChildNames ?? new string[0];
		}

		/// <summary>
		/// The names of pool "namepools.&lt;pool&gt;" (a list or a comma string), or null for an unknown
		/// pool.
		/// </summary>
		public string[] GetNamePool(string pool)
		{
			var path = "namepools." + pool;
			return texts.HasPath(path) ? texts.ParseSet(path).ToArray() : null;
		}
	}
}

using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text;
using UnityEngine;

namespace Infrastructure
{
	/// <summary>
	/// Loads the config and text files ("&lt;name&gt;.json") from a list of folders into one tree each.
	/// The format is JSON with unquoted keys, optional commas and comments; a dotted key nests
	/// ("{ languages.entities.de.name: \"Deutsch\" }"). A later file adds to the tree and overrides
	/// the values it repeats; objects merge, other values are replaced.
	/// </summary>
	public class ConfigManager
	{
		public ConfigEntity config;
		public ConfigEntity texts;
		private readonly string[] configFiles;

		public ConfigManager(IEnumerable<string> configFiles, IEnumerable<string> textFiles, IEnumerable<string> directories)
		{
			this.configFiles = configFiles.ToArray();
			var dirs = directories.ToArray();
			config = LoadConfig(this.configFiles, dirs, null);
			texts = LoadConfig(textFiles, dirs, null);
		}

		/// <summary>
		/// The config files of the given folders alone, without the base data.
		/// </summary>
		public ConfigEntity GetModConfigs(IEnumerable<string> modPaths)
		{
			return LoadConfig(configFiles, modPaths, null);
		}

		/// <summary>
		/// Reads each file name from every folder in turn (so a mod's copy of a file overrides the
		/// base one) into target, or into a new root when target is null. Missing files are skipped.
		/// </summary>
		public static ConfigEntity LoadConfig(IEnumerable<string> files, IEnumerable<string> directories, ConfigEntity target)
		{
			var root = target ?? new ConfigEntity();
			var dirs = directories.Select(ResolveDirectory).Where(x => x != null).ToArray();
			foreach (var file in files)
			{
				foreach (var dir in dirs)
				{
					var path = Directory.EnumerateFiles(dir).FirstOrDefault(x => string.Equals(Path.GetFileName(x), file + ".json", StringComparison.OrdinalIgnoreCase));
					if (path != null)
					{
						Parse(File.ReadAllText(path), root, path);
					}
				}
			}
			return root;
		}

		/// <summary>
		/// A relative folder is looked for under the current directory, then under the app's base
		/// directory.
		/// </summary>
		public static string ResolveDirectory(string dir)
		{
			foreach (var candidate in new[] { Path.GetFullPath(dir), Path.Combine(AppContext.BaseDirectory, dir) })
			{
				if (Directory.Exists(candidate))
				{
					return candidate;
				}
			}
			Debug.LogWarning("Config folder not found: " + dir);
			return null;
		}

		/// <summary>
		/// Parses one file's text into target.
		/// </summary>
		public static void Parse(string text, ConfigEntity target, string source)
		{
			var pos = 0;
			SkipSpace(text, ref pos);
			ParseObject(text, ref pos, target, source);
			SkipSpace(text, ref pos);
			if (pos < text.Length)
			{
				throw Error(text, pos, source, "text after the closing brace");
			}
		}

		private static void ParseObject(string text, ref int pos, ConfigEntity target, string source)
		{
			Expect(text, ref pos, '{', source);
			while (true)
			{
				SkipSpace(text, ref pos);
				if (pos >= text.Length)
				{
					throw Error(text, pos, source, "missing '}'");
				}
				if (text[pos] == '}')
				{
					pos++;
					return;
				}
				var key = ParseKey(text, ref pos, source);
				SkipSpace(text, ref pos);
				Expect(text, ref pos, ':', source);
				SkipSpace(text, ref pos);
				if (pos < text.Length && text[pos] == '{')
				{
					ParseObject(text, ref pos, target.GetOrAddChild(key), source);
				}
				else
				{
					target.SetValue(key, ParseValue(text, ref pos, target.ChildPath(key), source));
				}
				SkipSeparator(text, ref pos);
			}
		}

		private static object ParseValue(string text, ref int pos, string path, string source)
		{
			if (pos >= text.Length)
			{
				throw Error(text, pos, source, "missing value");
			}
			var c = text[pos];
			if (c == '"' || c == '\'')
			{
				return ParseString(text, ref pos, source);
			}
			if (c == '[')
			{
				pos++;
				var list = new List<object>();
				while (true)
				{
					SkipSpace(text, ref pos);
					if (pos < text.Length && text[pos] == ']')
					{
						pos++;
						return list;
					}
					var index = list.Count.ToString();
					if (pos < text.Length && text[pos] == '{')
					{
						var entity = new ConfigEntity(index, path + "." + index);
						ParseObject(text, ref pos, entity, source);
						list.Add(entity);
					}
					else
					{
						list.Add(ParseValue(text, ref pos, path + "." + index, source));
					}
					SkipSeparator(text, ref pos);
				}
			}
			var start = pos;
			while (pos < text.Length && (char.IsLetterOrDigit(text[pos]) || "+-.".IndexOf(text[pos]) >= 0))
			{
				pos++;
			}
			var word = text.Substring(start, pos - start);
			switch (word)
			{
				case "true":
					return true;
				case "false":
					return false;
				case "null":
					return null;
			}
			if (double.TryParse(word, NumberStyles.Float, CultureInfo.InvariantCulture, out var number))
			{
				return number;
			}
			throw Error(text, start, source, "unknown value '" + word + "'");
		}

		private static string ParseKey(string text, ref int pos, string source)
		{
			if (text[pos] == '"' || text[pos] == '\'')
			{
				return ParseString(text, ref pos, source);
			}
			var start = pos;
			while (pos < text.Length && !char.IsWhiteSpace(text[pos]) && ":{}[],\"".IndexOf(text[pos]) < 0)
			{
				pos++;
			}
			if (pos == start)
			{
				throw Error(text, pos, source, "missing key");
			}
			return text.Substring(start, pos - start);
		}

		private static string ParseString(string text, ref int pos, string source)
		{
			var quote = text[pos++];
			var sb = new StringBuilder();
			while (pos < text.Length && text[pos] != quote)
			{
				var c = text[pos++];
				if (c == '\\' && pos < text.Length)
				{
					c = text[pos++];
					switch (c)
					{
						case 'n': c = '\n'; break;
						case 't': c = '\t'; break;
						case 'r': c = '\r'; break;
						case 'b': c = '\b'; break;
						case 'f': c = '\f'; break;
						case 'u':
							c = (char)int.Parse(text.Substring(pos, 4), NumberStyles.HexNumber);
							pos += 4;
							break;
					}
				}
				sb.Append(c);
			}
			if (pos >= text.Length)
			{
				throw Error(text, pos, source, "unterminated string");
			}
			pos++;
			return sb.ToString();
		}

		/// <summary>
		/// Skips white space and // or /* */ comments.
		/// </summary>
		private static void SkipSpace(string text, ref int pos)
		{
			while (pos < text.Length)
			{
				if (char.IsWhiteSpace(text[pos]) || text[pos] == '\uFEFF')
				{
					pos++;
				}
				else if (text[pos] == '/' && pos + 1 < text.Length && text[pos + 1] == '/')
				{
					while (pos < text.Length && text[pos] != '\n')
					{
						pos++;
					}
				}
				else if (text[pos] == '/' && pos + 1 < text.Length && text[pos + 1] == '*')
				{
					var end = text.IndexOf("*/", pos + 2, StringComparison.Ordinal);
					pos = end < 0 ? text.Length : end + 2;
				}
				else
				{
					return;
				}
			}
		}

		private static void SkipSeparator(string text, ref int pos)
		{
			SkipSpace(text, ref pos);
			if (pos < text.Length && text[pos] == ',')
			{
				pos++;
			}
		}

		private static void Expect(string text, ref int pos, char c, string source)
		{
			if (pos >= text.Length || text[pos] != c)
			{
				throw Error(text, pos, source, "expected '" + c + "'");
			}
			pos++;
		}

		private static FormatException Error(string text, int pos, string source, string message)
		{
			var line = 1 + text.Take(Math.Min(pos, text.Length)).Count(x => x == '\n');
			return new FormatException(source + " line " + line + ": " + message);
		}
	}
}

using System;
using System.Collections.Generic;
using System.Globalization;
using UnityEngine;

namespace Infrastructure
{
	/// <summary>
	/// Texts by key from the game's TextsManager, formatted with string.Format arguments (a key
	/// without text gives the key itself), and number formatting for display.
	/// "key.name" and "key.desc" hold the name and description of key.
	/// </summary>
	public static class TextUtils
	{
		private const string HighlightStart = "<h>";
		private const string HighlightEnd = "</h>";
		private const string DefaultHighlightColor = "#85E29B";

		private static readonly HashSet<string> reportedMissing = new HashSet<string>();

		private static TextsManager Texts => GameSpecificConnector.Texts;

		public static bool HasKey(this string key) => Texts != null && Texts.HasText(key);

		/// <summary>The text of key formatted with args (not an extension, so files can import it with using static; ExtensionUtils has the extension form).</summary>
		public static string GetText(string key, params object[] args)
		{
			string text = Texts?.GetText(key);
			if (text == null)
			{
				lock (reportedMissing)
				{
					if (reportedMissing.Add(key ?? ""))
					{
						Debug.LogWarning("Missing text: " + key);
					}
				}
				return key;
			}
			return Format(text, args);
		}

		/// <summary>The formatted text of key, or defaultValue when key has no text.</summary>
		public static string GetTextOrDefault(this string key, string defaultValue = null, params object[] args)
		{
			string text = Texts?.GetText(key);
			return text == null ? defaultValue : Format(text, args);
		}

		public static bool HasTextKey(this string key) => HasKey(key);

		public static string Loc(this string key) => GetText(key);

		public static string TextLoc(this string key, params object[] args) => GetText(key, args);

		public static bool HasName(this string key) => HasKey(key + ".name");

		public static string GetName(this string key, params object[] args) => GetText(key + ".name", args);

		public static bool HasDesc(this string key) => HasKey(key + ".desc");

		public static string GetDesc(this string key, params object[] args) => GetText(key + ".desc", args);

		/// <summary>Whether the key made from keyFormat with id in place of {0} has a text.</summary>
		public static bool HasKeyAndId(string keyFormat, string id) => HasKey(string.Format(keyFormat, id));

		public static string GetTextFromKeyAndId(string keyFormat, string id, params object[] args) => GetText(string.Format(keyFormat, id), args);

		/// <summary>The keys below key, e.g. the tip keys of "loading-tips".</summary>
		public static string[] GetTextSubkeys(string key) => Texts?.GetSubkeys(key) ?? new string[0];

		/// <summary>The names of a name pool, null for an unknown pool.</summary>
		public static string[] GetRandomNamePool(string pool) => Texts?.GetNamePool(pool);

		public static string GetRandomNameFromPool(string pool) => (GetRandomNamePool(pool) ?? new string[0]).GetRandomElement(pool);

		public static string GetTextWithColor(this string text, string colorCode) => string.IsNullOrEmpty(colorCode) ? text : "<color=" + colorCode + ">" + text + "</color>";

		/// <summary>Colours the highlighted parts of text, marked &lt;h&gt;like this&lt;/h&gt;.</summary>
		public static string FormatHighlight(this string text, string color = DefaultHighlightColor)
		{
			return text?.Replace(HighlightStart, "<color=" + color + ">").Replace(HighlightEnd, "</color>");
		}

		/// <summary>The number with at most three significant digits after its whole part: 12.345 gives "12.3", 1234.5 gives "1235".</summary>
		public static string GetNumberLimitedDigits3(this float value)
		{
			int wholeDigits = Math.Abs(value) < 1f ? 1 : (int)Math.Floor(Math.Log10(Math.Abs(value))) + 1;
			return value.ToString("0." + new string('#', Math.Max(0, 3 - wholeDigits)), CultureInfo.InvariantCulture);
		}

		/// <summary>A fraction as a percentage: 0.255 gives "25.5%".</summary>
		public static string GetPercentValueText(this float fraction) => GetPercentValueTextWithoutSign(fraction) + "%";

		/// <summary>As GetPercentValueText, without the percent sign.</summary>
		public static string GetPercentValueTextWithoutSign(this float fraction) => GetNumberLimitedDigits3(fraction * 100f);

		private static string Format(string text, object[] args)
		{
			if (args == null || args.Length == 0)
			{
				return text;
			}
			try
			{
				return string.Format(CultureInfo.InvariantCulture, text, args);
			}
			catch (FormatException)
			{
				Debug.LogWarning("Text does not fit its arguments: " + text);
				return text;
			}
		}
	}
}

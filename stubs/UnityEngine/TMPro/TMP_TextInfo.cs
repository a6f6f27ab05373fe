// Stands in for TMPro.TMP_TextInfo: the visible characters and links of a text once its rich-text tags are taken out; leaves out per-glyph mesh data.
using System.Collections.Generic;
using System.Text;

namespace TMPro
{
	public class TMP_TextInfo
	{
		internal readonly string source;

		/// <summary>The text as shown: the source with every &lt;...&gt; tag removed.</summary>
		internal readonly string visibleText;

		public int characterCount => visibleText.Length;

		public TMP_LinkInfo[] linkInfo { get; }

		internal TMP_TextInfo(string text)
		{
			source = text;
			var shown = new StringBuilder();
			var links = new List<TMP_LinkInfo>();
			int open = -1;
			for (int i = 0; i < text.Length; i++)
			{
				int end = text[i] == '<' ? text.IndexOf('>', i) : -1;
				if (end < 0)
				{
					shown.Append(text[i]);
					continue;
				}
				string tag = text.Substring(i + 1, end - i - 1);
				if (tag.StartsWith("link="))
				{
					links.Add(new TMP_LinkInfo { linkId = tag.Substring(5).Trim('"', '\''), linkTextfirstCharacterIndex = shown.Length });
					open = links.Count - 1;
				}
				else if (tag == "/link" && open >= 0)
				{
					var link = links[open];
					link.linkTextLength = shown.Length - link.linkTextfirstCharacterIndex;
					links[open] = link;
					open = -1;
				}
				i = end;
			}
			visibleText = shown.ToString();
			linkInfo = links.ToArray();
		}
	}
}

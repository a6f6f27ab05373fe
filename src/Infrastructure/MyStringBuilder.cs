using System.Text;

namespace Infrastructure
{
	/// <summary>
	/// Builds multi-line texts. Each Add puts its separator (line break, blank line, comma) before
	/// the text once something is written; an empty text always adds its separator, as spacing.
	/// </summary>
	public class MyStringBuilder
	{
		private readonly StringBuilder builder = new StringBuilder();

		public int Length => builder.Length;

		public void AddText(string text)
		{
			builder.Append(text);
		}

		public void AddTextNextLine(string text = "")
		{
			AddWithSeparator("\n", text);
		}

		public void AddTextNextParagraph(string text = "")
		{
			AddWithSeparator("\n\n", text);
		}

		/// <summary>Adds ", " before text unless the current line is empty.</summary>
		public void AddTextAfterComma(string text)
		{
			if (builder.Length > 0 && builder[builder.Length - 1] != '\n')
			{
				builder.Append(", ");
			}
			builder.Append(text);
		}

		private void AddWithSeparator(string separator, string text)
		{
			if (builder.Length > 0 || string.IsNullOrEmpty(text))
			{
				builder.Append(separator);
			}
			builder.Append(text);
		}

		public override string ToString() => builder.ToString();
	}
}

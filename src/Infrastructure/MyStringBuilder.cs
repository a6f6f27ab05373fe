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

		public MyStringBuilder AddText(string text)
		{
			builder.Append(text);
			return this;
		}

		public MyStringBuilder AddTextNextLine(string text = "")
		{
			AddWithSeparator("\n", text);
			return this;
		}

		public MyStringBuilder AddTextNextParagraph(string text = "")
		{
			AddWithSeparator("\n\n", text);
			return this;
		}

		/// <summary>Adds ", " before text unless the current line is empty.</summary>
		public MyStringBuilder AddTextAfterComma(string text)
		{
			if (builder.Length > 0 && builder[builder.Length - 1] != '\n')
			{
				builder.Append(", ");
			}
			builder.Append(text);
			return this;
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

// Stands in for TMPro.TMP_Text, the base of the TextMesh Pro texts: keeps text and settings, and lays characters out plainly (each half the font size wide, one font size high, lines broken only at '\n'); draws nothing.
using System.Linq;
using UnityEngine;
using UnityEngine.UI;

namespace TMPro
{
	public abstract class TMP_Text : Graphic
	{
		TMP_TextInfo info;

		public virtual string text { get; set; } = "";

		public float fontSize { get; set; } = 36f;

		public int maxVisibleCharacters { get; set; } = 99999;

		public VerticalAlignmentOptions verticalAlignment { get; set; }

		/// <summary>The characters and links of the current text, worked out again when the text has changed.</summary>
		public TMP_TextInfo textInfo => info != null && info.source == (text ?? "") ? info : info = new TMP_TextInfo(text ?? "");

		internal float CharacterWidth => fontSize * 0.5f;

		internal string[] Lines => textInfo.visibleText.Split('\n');

		public float preferredWidth => Lines.Max(l => l.Length) * CharacterWidth;

		public float preferredHeight => Lines.Length * fontSize;
	}
}

// Stands in for TMPro.TMP_TextUtilities: hit tests of a point against a text's rect and its links, by the plain layout of TMP_Text; leaves out word, line and character lookups.
using UnityEngine;

namespace TMPro
{
	public static class TMP_TextUtilities
	{
		public static bool IsIntersectingRectTransform(RectTransform rectTransform, Vector3 position, Camera camera) => RectTransformUtility.RectangleContainsScreenPoint(rectTransform, position, camera);

		/// <summary>The index in textInfo.linkInfo of the link under the point, or -1.</summary>
		public static int FindIntersectingLink(TMP_Text text, Vector3 position, Camera camera)
		{
			var rt = text.rectTransform;
			if (!RectTransformUtility.ScreenPointToLocalPointInRectangle(rt, position, camera, out var local))
			{
				return -1;
			}
			var r = rt.rect;
			int row = Mathf.FloorToInt((r.yMax - local.y) / text.fontSize), column = Mathf.FloorToInt((local.x - r.xMin) / text.CharacterWidth);
			var lines = text.Lines;
			if (row < 0 || row >= lines.Length || column < 0 || column >= lines[row].Length)
			{
				return -1;
			}
			int index = column;
			for (int i = 0; i < row; i++)
			{
				index += lines[i].Length + 1;
			}
			var links = text.textInfo.linkInfo;
			for (int i = 0; i < links.Length; i++)
			{
				if (index >= links[i].linkTextfirstCharacterIndex && index < links[i].linkTextfirstCharacterIndex + links[i].linkTextLength)
				{
					return i;
				}
			}
			return -1;
		}
	}
}

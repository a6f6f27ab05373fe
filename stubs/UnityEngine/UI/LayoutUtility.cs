// Stands in for UnityEngine.UI.LayoutUtility: the preferred size from a LayoutElement, else a TMP text, else the current rect; leaves out min and flexible sizes.
using TMPro;

namespace UnityEngine.UI
{
	public static class LayoutUtility
	{
		public static float GetPreferredWidth(RectTransform rect) => GetPreferredSize(rect, 0);

		public static float GetPreferredHeight(RectTransform rect) => GetPreferredSize(rect, 1);

		static float GetPreferredSize(RectTransform rect, int axis)
		{
			var element = rect.GetComponent<LayoutElement>();
			float size = element == null || !element.isActiveAndEnabled ? -1f : axis == 0 ? element.preferredWidth : element.preferredHeight;
			if (size >= 0f)
			{
				return size;
			}
			var text = rect.GetComponent<TMP_Text>();
			return text != null ? axis == 0 ? text.preferredWidth : text.preferredHeight : rect.rect.size[axis];
		}
	}
}

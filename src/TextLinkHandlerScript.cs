/*
 * Turns clicks on TextMeshPro link tags into calls: on each pointer click it finds the link under
 * the mouse and runs the action registered under that link's id.
 */
using System.Collections.Generic;
using TMPro;
using UnityEngine;
using UnityEngine.EventSystems;

namespace RalsaNo
{
    /// <summary>
    /// Calls the action registered under the id of the clicked link
    /// </summary>
    public class TextLinkHandlerScript : MonoBehaviour, IPointerClickHandler
    {
        [SerializeField]
        private TextMeshProUGUI text;
        private Dictionary<string, System.Action> actions;

        public void Initialize(Dictionary<string, System.Action> actions)
        {
            this.actions = actions;
        }

        public void OnPointerClick(PointerEventData eventData)
        {
            // Gives -1 when the mouse is outside the text rect or over no link. The position comes
            // from Input rather than eventData, and null is passed as the camera.
            int linkIndex = TMP_TextUtilities.IsIntersectingRectTransform(text.rectTransform, Input.mousePosition, null) ? TMP_TextUtilities.FindIntersectingLink(text, Input.mousePosition, null) : -1;
			if (linkIndex < 0) return;

			var linkId = linkIndex != -1 ? text.textInfo.linkInfo[linkIndex].GetLinkID() : "";

			// Clicks on links with no registered id, or clicks that come before Initialize, do
			// nothing.
			if (actions != null && !string.IsNullOrEmpty(linkId) && actions.ContainsKey(linkId))
			{
				actions[linkId]();
			}
        }
    }
}

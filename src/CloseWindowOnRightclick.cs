/*
 * Forwards right-button clicks on this UI element to the assigned window's own click handler.
 * Other buttons, and clicks when no window is set, only produce the debug log.
 */
using UnityEngine;
using UnityEngine.EventSystems;

namespace RalsaNo
{
    public class CloseWindowOnRightclick : MonoBehaviour, IPointerClickHandler
    {
        public WindowPanelBaseScript window;

        public void OnPointerClick(PointerEventData eventData)
        {
            Debug.Log("Clicked");
            if (window != null)
            {
                if (eventData.button == PointerEventData.InputButton.Right)
                {
                    Debug.Log("Sending to window");
                    window.OnPointerClick(eventData);
                }
            }
        }
    }
}

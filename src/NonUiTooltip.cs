/*
 * Shows a text hover panel from mouse enter and exit on this object's collider, for objects
 * outside the UI event system. Text is chosen in priority order: hoverGetter, then hoverText, then
 * the localized hoverKey. An empty or null result shows nothing.
 */
using System;
using UnityEngine;

namespace RalsaNo
{
    /// <summary>
    /// Basic tooltip script to use where an event-trigger object can't be.
    /// </summary>
    [ExecuteAlways]
    public class NonUiTooltip : MonoBehaviour
    {
        public string hoverText;
        public string hoverKey;
        public Func<string> hoverGetter;
        
        protected bool isHoverActive;

        protected void OnMouseEnter()
        {
            // Skipped when the pointer is over blocking UI, so the tooltip does not appear through
            // panels.
            if(!InputManager.IsPointerOverBlockingUi())
                ShowHover();
        }

        protected void OnMouseExit()
        {
            if (isHoverActive)
            {
                RemoveHover();
            }
        }

        protected void OnDisable()
        {
            if (isHoverActive)
            {
                RemoveHover();
            }
        }

        protected void ShowHover()
        {
            string textToShow = null;
            if(hoverGetter != null)
                textToShow = hoverGetter();
            else
            {
                // Only null is checked, so an empty hoverText still takes priority over hoverKey,
                // and then nothing is shown.
                if(hoverText != null)
                    textToShow = hoverText;
                else if(hoverKey != null)
                    textToShow = Infrastructure.TextUtils.GetText(hoverKey);
            }

            if (string.IsNullOrEmpty(textToShow))
                return;
            PanelManagerScript.ShowHover(textToShow);
            isHoverActive = true;
        }

        protected void RemoveHover()
        {
            PanelManagerScript.CloseHover();
            isHoverActive = false;
        }
    }
}

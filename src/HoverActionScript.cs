/*
 * Calls a start action when the pointer enters, and an end action when the pointer leaves or the
 * component is disabled. hoverOpen keeps the calls paired, so the end action runs only after a
 * start.
 */
using System;
using UnityEngine;
using UnityEngine.EventSystems;

namespace RalsaNo
{
    /// <summary>
    /// Sets up a delegate call to do some hover activity, then disables it when exited
    /// </summary>
    public class HoverActionScript : MonoBehaviour, IPointerEnterHandler, IPointerExitHandler
    {
        protected bool hoverOpen;
        protected Action hoverStart;
        protected Action hoverEnd;

        protected void OnDisable()
        {
            DisableHover();
        }

        public void OnPointerEnter(PointerEventData eventData)
        {
            ActivateHover();
        }

        public void OnPointerExit(PointerEventData eventData)
        {
            DisableHover();
        }

        public void Initialize(Action hoverStart, Action hoverEnd)
        {
            // Ends any open hover with the old end action before the actions are replaced, so a
            // hover begun under the previous pair is closed by that pair.
            DisableHover();
            this.hoverStart = hoverStart;
            this.hoverEnd = hoverEnd;
            hoverOpen = false;
        }

        protected void ActivateHover()
        {
            if (!hoverOpen)
            {
                hoverStart?.Invoke();
                // The flag is set even when hoverStart is null, so a later exit still calls
                // hoverEnd.
                hoverOpen = true;
            }
        }

        protected void DisableHover()
        {
            if (hoverOpen)
            {
                hoverEnd?.Invoke();
                hoverOpen = false;
            }
        }
    }
}

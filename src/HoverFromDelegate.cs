/*
 * Shows a hover panel built from widget data returned by a caller-supplied getter while the
 * pointer is over this object. The panel closes on exit or disable. The getter runs on each enter,
 * so the content reflects the state at that moment.
 */
using System;
using System.Collections.Generic;
using Infrastructure;
using UnityEngine;
using UnityEngine.EventSystems;

namespace RalsaNo
{
    /// <summary>
    /// Sets up a delegate to give it's hover info, or takes one in code
    /// </summary>
    public class HoverFromDelegate : MonoBehaviour, IPointerEnterHandler, IPointerExitHandler
    {
        protected bool hoverOpen;
        protected Func<IEnumerable<DisplayBuilderWidgetData>> hoverGetter; 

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

        public void Initialize(Func<IEnumerable<DisplayBuilderWidgetData>> hoverGetter)
        {
            // Replacing the getter does not close a hover that is already open. It stays until the
            // next exit or disable.
            this.hoverGetter = hoverGetter;
        }

        protected void ActivateHover()
        {
            // With no getter, entering does nothing and hoverOpen stays false, so exiting will not
            // call CloseHover.
            if (hoverGetter != null)
            {
                PanelManagerScript.ShowHover(hoverGetter());
                hoverOpen = true;
            }
        }

        protected void DisableHover()
        {
            if(hoverOpen)
            {
                PanelManagerScript.CloseHover();
                hoverOpen = false;
            }
        }
    }
}

/*
 * Implements a tooltip panel. It builds its content from widget data, starts fully transparent and
 * turns opaque after a configured delay. Until then it repositions itself every frame. Its width
 * starts at the prefab's original width, and ResizeWidth can override it.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using Infrastructure;

namespace RalsaNo
{
    public class HoverPanelScript : PanelBaseScript
    {
        [SerializeField] private DisplayBuilderScript displayBuilder;
        [SerializeField] private RectTransform rect;

        /// <summary>
        /// The -1 values mark settings not yet loaded. The appear delay and the original width are
        /// each captured once, on the first Initialize, and kept for reuse.
        /// </summary>
        protected float tooltipAppearTime = -1f;
        protected float frames;

        protected float origWidth = -1f;

        protected CanvasGroup cg;

        protected float wantedWidth = -1f;

        protected override bool AnimateOpen => false;

        /// <summary>
        /// frames adds up unscaled seconds, despite its name. With an appear time of 0.3, the panel
        /// follows the hover position for about 0.3 s of real time. It then becomes opaque and
        /// stops moving.
        /// </summary>
        void LateUpdate()
        {
            if (frames <= tooltipAppearTime)
            {
                Reposition();

                frames += TimeManager.UnscaledDeltaTime;
                if (frames >= tooltipAppearTime)
                {
                    gameObject.SetAlpha(1f, cg);
                }
            }
        }

        public void Initialize(IEnumerable<DisplayBuilderWidgetData> hoverWidgets)
        {
            displayBuilder.Initialize(hoverWidgets);
            gameObject.SetAlpha(0f, cg);
            frames = 0f;

            if (tooltipAppearTime < 0)
            {
                tooltipAppearTime = GameConfig.Config.GetValue<float>("display.panels.tooltip-appear");
            }

            if (origWidth < 0)
            {
                origWidth = rect.sizeDelta.x;
            }

            wantedWidth = origWidth;

            Reposition();
        }

        public void ResizeWidth(float width)
        {
            this.wantedWidth = width;

            Reposition();
        }

        /// <summary>
        /// Changes the width only when it differs from wantedWidth, then places the rect at the
        /// hover position.
        /// </summary>
        private void Reposition()
        {
            if (wantedWidth >= 0f && rect.sizeDelta.x != wantedWidth)
            {
                Debug.Log("Setting hover width: " + wantedWidth);
                rect.sizeDelta = new Vector2(wantedWidth, rect.sizeDelta.y);
            }

            Utils.SetHoverPosition(rect);
        }
    }
}

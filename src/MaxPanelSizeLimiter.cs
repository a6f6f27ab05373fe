/*
 * Caps a panel sized by a ContentSizeFitter at maxSize. Each LateUpdate reads the preferred size
 * from the layout system. When that size changes, each axis switches between preferred-size
 * fitting and a fixed size of maxSize. An axis whose maxSize is zero or less is never capped.
 */
using UnityEngine;
using UnityEngine.UI;

namespace RalsaNo
{
    /// <summary>
    /// Keeps the width and height of a panel from going above a set size
    /// </summary>
    public class MaxPanelSizeLimiter : MonoBehaviour
    {
        [SerializeField] protected ContentSizeFitter contentSizeFitter;
        [SerializeField] protected Vector2 maxSize;

        Vector2 wantedSize = Vector2.zero;
        RectTransform rectTransform;
        bool isChecking;

        protected void Awake()
        {
            rectTransform = transform as RectTransform;
        }

        void LateUpdate()
        {
            var size = new Vector2(LayoutUtility.GetPreferredWidth(rectTransform), LayoutUtility.GetPreferredHeight(rectTransform));
            // Fitter settings are only touched when the preferred size changes, not every frame.
            if (size != wantedSize)
            {
                wantedSize = size;
                CheckDimensions();
            }
        }

        void CheckDimensions()
        {
            if (isChecking)
                return;

            isChecking = true;

            // Example: with maxSize.x 400 and a preferred width of 520, width is fixed at 400. At
            // a preferred width of 300, the fitter sizes it to 300 again.
            if(maxSize.x > 0 && wantedSize.x > maxSize.x)
            {
                // The fitter is set to unconstrained first so it stops driving the width that is
                // set next.
                contentSizeFitter.horizontalFit = ContentSizeFitter.FitMode.Unconstrained;
                rectTransform.SetSizeWithCurrentAnchors(RectTransform.Axis.Horizontal, maxSize.x);
            }
            else
                contentSizeFitter.horizontalFit = ContentSizeFitter.FitMode.PreferredSize;

            if (maxSize.y > 0 && wantedSize.y > maxSize.y)
            {
                contentSizeFitter.verticalFit = ContentSizeFitter.FitMode.Unconstrained;
                rectTransform.SetSizeWithCurrentAnchors(RectTransform.Axis.Vertical, maxSize.y);
            }
            else
                contentSizeFitter.verticalFit = ContentSizeFitter.FitMode.PreferredSize;
            isChecking = false;
        }
    }
}

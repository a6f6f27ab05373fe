/*
 * Shows a title-and-body hover panel while the pointer is over this object, closing it on exit or
 * disable. Localization keys are used when set. Otherwise the public textTitle and textBody are
 * used. Texts are resolved in Start and again on each SetTexts call.
 */
using Infrastructure;
using UnityEngine;
using UnityEngine.EventSystems;

namespace RalsaNo
{
    /// <summary>
    /// Sets up a tooltip on the object to open when the mouse enters
    /// </summary>
    public class HoverFromKey : MonoBehaviour, IPointerEnterHandler, IPointerExitHandler
    {
        [SerializeField] protected string keyTitle;
        [SerializeField] protected string keyBody;
        public string textTitle;
        public string textBody;

        protected bool hoverOpen;

        void Start()
        {
            SetTexts();
        }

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

        public void SetTexts()
        {
            // A non-empty key always replaces the literal text. For example, with keyTitle set,
            // SetTexts("X") still ends with the key's text as the title.
            textTitle = string.IsNullOrEmpty(keyTitle) ? textTitle : TextUtils.GetText(keyTitle);
            textBody = string.IsNullOrEmpty(keyBody) ? textBody : TextUtils.GetText(keyBody);
        }
        /// <summary>
        /// body defaults to null, so calling with only a title clears the body unless keyBody is
        /// set.
        /// </summary>
        public void SetTexts(string title, string body = null)
        {
            textTitle = title;
            textBody = body;
            SetTexts();
        }

        protected void ActivateHover()
        {
            // When both texts are null or empty, nothing is shown and hoverOpen is not set, so
            // exiting closes nothing.
            if (string.IsNullOrEmpty(textTitle) && string.IsNullOrEmpty(textBody))
                return;
            hoverOpen = true;
            PanelManagerScript.ShowHover(DisplayBuilderWidgetData.GetTitleAndTextData(textTitle, textBody));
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

/*
 * Shows a text badge and hides the whole object when the text is null or empty, so a blank badge
 * never appears.
 */
using UnityEngine;
using TMPro;
using Infrastructure;

namespace RalsaNo
{
	public class WidgetBadgeScript : MonoBehaviour
    {
        public void Initialize(string text)
        {
            badgeText.text = text;
            gameObject.SetActive(!string.IsNullOrEmpty(text));
        }

        #region fields
        #pragma warning disable 0649
        [SerializeField] public TextMeshProUGUI badgeText;
        #pragma warning restore 0649

        #endregion fields
    }
}

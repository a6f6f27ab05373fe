/*
 * Plays a click sound when the pointer is pressed rather than on release, and skips buttons that
 * are not interactable. A non-empty overrideClickSound replaces the default "click".
 */
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

namespace RalsaNo
{
    public class ClickOnMouseDown : MonoBehaviour, IPointerDownHandler
    {
        [SerializeField] private Button relatedButton;
        [SerializeField] private string overrideClickSound;

        private void Awake()
        {
            // Falls back to a Button on the same object when none is assigned in the inspector.
            if (relatedButton == null)
            {
                relatedButton = GetComponent<Button>();
            }
        }

        public void OnPointerDown(PointerEventData eventData)
        {
            if (!relatedButton.interactable)
            {
                return;
            }

            if (!string.IsNullOrEmpty(overrideClickSound))
            {
                AudioManager.PlayClipAtCamera(overrideClickSound);
                return;
            }

            AudioManager.ClickSound();
        }
    }
}

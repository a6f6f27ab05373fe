/*
 * Draws highlight overlays on HUD buttons that are looked up by string id. Highlight requests are
 * kept in highlightedIds whether or not a button with that id exists yet, so a button registered
 * later through ButtonAdded is highlighted at once. Each highlighted button has one overlay image
 * tracked in buttonsToHighlights, which ClearButton and ButtonRemoved destroy. Constructing the
 * system makes it the static Instance.
 */
using System.Collections.Generic;
using Infrastructure;
using UnityEngine;
using UnityEngine.UI;

namespace RalsaNo
{
    public class HudButtonHighlightSystem
    {
        private Sprite defaultHighlightSprite;
        public static HudButtonHighlightSystem Instance { get; protected set; }
        private Dictionary<string, HudButtonScript> idsToButtons = new Dictionary<string, HudButtonScript>();
        private Dictionary<HudButtonScript, Image> buttonsToHighlights = new Dictionary<HudButtonScript, Image>();
        private HashSet<string> highlightedIds = new HashSet<string>();

        public HudButtonHighlightSystem()
        {
            Instance = this;
            defaultHighlightSprite = Utils.GetSprite("Sprites/UI", "button-highlight");
        }

        public void ButtonAdded(string buttonId, HudButtonScript button)
        {
            // A later button with the same id replaces the earlier mapping.
            idsToButtons[buttonId] = button;
            if (highlightedIds.Contains(buttonId))
            {
                HighlightInternal(button);
            }
        }

        public void ButtonRemoved(string buttonId, HudButtonScript button)
        {
            // Destroys the overlay image if it still exists, and forgets it.
            if (buttonsToHighlights.ContainsKey(button))
            {
                Image highlight = buttonsToHighlights[button];
                if (highlight != null)
                {
                    UnityEngine.Object.Destroy(highlight.gameObject);
                }
                buttonsToHighlights.Remove(button);
            }

            // The id is dropped only if it still maps to this button, so removing an older button
            // does not unregister a newer one with the same id.
            if (idsToButtons.GetOrDefault(buttonId) == button)
            {
                idsToButtons.Remove(buttonId);
            }
        }

        public void HighlightButton(string id)
        {
            highlightedIds.Add(id);
            if (idsToButtons.ContainsKey(id))
            {
                HighlightInternal(idsToButtons[id]);
            }
        }

        public void ClearButton(string id)
        {
            // The request is forgotten even when no button is registered, so a later ButtonAdded
            // will not highlight it.
            highlightedIds.Remove(id);
            if (idsToButtons.ContainsKey(id))
            {
                ClearInternal(idsToButtons[id]);
            }
        }

        private void ClearInternal(HudButtonScript button)
        {
            Image highlight = buttonsToHighlights.GetOrDefault(button);
            if (highlight != null)
            {
                UnityEngine.Object.Destroy(highlight.gameObject);
                buttonsToHighlights.Remove(button);
            }
        }

        private void HighlightInternal(HudButtonScript button)
        {
            // Buttons without their own highlight sprite use the default loaded in the
            // constructor.
            Sprite sprite = button.HighlightImage ?? defaultHighlightSprite;
            // Highlighting the same button twice replaces the earlier overlay.
            ClearInternal(button);
            buttonsToHighlights[button] = Utils.CreateOntopImageSliced(button.transform, sprite, "ButtonHighlight");
        }

    }
}

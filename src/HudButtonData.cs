/*
 * Plain settings for one HUD button: sprite, hover text or hover builder, click and hover
 * callbacks, shortcut options and an optional highlight id.
 */
using System.Collections.Generic;
using Infrastructure;
using UnityEngine;

namespace RalsaNo
{
    public class HudButtonData
    {
        public Sprite sprite;

        public string hoverText;
        public System.Action onClick;
        public Sprite onTopSprite;

        public System.Func<IEnumerable<DisplayBuilderWidgetData>> complexHoverGetter;
        
        public System.Action<bool> onHover;
        public KeyId shortcutKey;
        /// <summary>
        /// -1 keeps the button out of number shortcuts. ButtonsPanelScript only renumbers entries
        /// whose value is 0 or more.
        /// </summary>
        public int shortcutAlphaNumeric = -1;
        public bool shortcutWhenDisabled;
        public bool shortcutTextOnly;
        public string highlightId;
    }
}

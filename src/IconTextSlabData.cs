/*
 * Mutable icon-and-text record for autolist slabs. The display text is CountText. The setters
 * change fields without raising any event, so a slab showing this data must be refreshed
 * separately to pick up changes.
 */
using UnityEngine;
using Infrastructure;

namespace RalsaNo
{
    /// <summary>
    /// This is the minimal class needed to display an icon with text in an autolist.
    /// </summary>

    public class IconTextSlabData : IIconTextSlabData, IHasLevelIcon
    {
        public Sprite Icon { get; protected set; }

        public string Key { get; protected set; }

        public string Hover { get; protected set; }
        public string CountText { get; protected set; }
        /// <summary>
        /// Null unless SetLevelIcon is called; neither constructor sets it.
        /// </summary>
        public Sprite LevelIcon { get; protected set; }

        public IconTextSlabData()
        {

        }

        /// <summary>
        /// countText and hover default to null, so GetDisplayText returns null unless text is
        /// supplied.
        /// </summary>
        public IconTextSlabData(Sprite icon, string key, string countText = null,string hover = null)
        {
            Icon = icon;
            Key = key;
            CountText = countText;
            Hover = hover;
        }
        public string GetDisplayText()
        {
            return CountText;
        }

        public void SetIcon(Sprite icon)
        {
            Icon = icon;
        }

        public void SetText(string text)
        {
            CountText = text;
        }

        public void SetHover(string text)
        {
            Hover = text;
        }

        public void SetLevelIcon(Sprite levelIcon)
        {
            LevelIcon = levelIcon;
        }
    }
}

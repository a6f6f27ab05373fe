/*
 * Icon-and-number slab data. AddCount and SetCount each raise onUpdated, so listeners can redraw.
 * The display text is the count, left blank when HideZero is on and the count is zero.
 */
using UnityEngine;
using System;
using Infrastructure;

namespace RalsaNo
{
    public class IconNumberSlabData : IIconTextSlabData, IUpdating
    {
        public Sprite Icon { get; protected set; }
        public string Key { get; protected set; }

        public string Hover { get; protected set; }
        /// <summary>
        /// Example: Count 0 with HideZero gives "", Count 0 without HideZero gives "0", and Count 5
        /// gives "5" either way.
        /// </summary>
        public string CountText { get { return (HideZero && Count == 0) ? "" : Count.ToString(); } }
        public int Count { get; protected set; }

        /// <summary>
        /// Both constructors set this to true, and nothing here changes it.
        /// </summary>
        public bool ShouldSum { get; protected set; }
        /// <summary>
        /// Changing HideZero does not raise onUpdated.
        /// </summary>
        public bool HideZero { get; set; }

        public event Action onUpdated;

        public IconNumberSlabData()
        {
            ShouldSum = true;
        }

        public IconNumberSlabData(Sprite icon, string key, int count, string hover)
        {
            Icon = icon;
            Key = key;
            Count = count;
            Hover = hover;
            ShouldSum = true;
        }

        public string GetDisplayText()
        {
            return CountText;
        }

        /// <summary>
        /// Negative values subtract, with no clamping; for example, 3 plus -5 gives -2.
        /// </summary>
        public void AddCount(int count)
        {
            Count += count;
            onUpdated?.Invoke();
        }

        public void SetCount(int count)
        {
            Count = count;
            onUpdated?.Invoke();
        }

    }
}

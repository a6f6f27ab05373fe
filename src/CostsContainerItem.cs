/*
 * Wraps an item type and a cost amount as icon-and-text slab data. Key, icons and hover text come
 * straight from the item type. The display text comes from the function passed in, which receives
 * this object. onUpdated fires only when DoUpdate is called.
 */
using System;
using Infrastructure;
using UnityEngine;

namespace RalsaNo
{
    public class CostsContainerItem : IIconTextSlabData
    {
        public string Key => itemType.Key;

        public Sprite Icon => itemType.Icon;

        public Sprite LevelIcon => itemType.LevelIcon;

        public string Hover => itemType.Hover;

        protected ItemType itemType;

        public ItemType ItemType => itemType;

        protected int costAmount;

        public int CostAmount => costAmount;

        protected IReadOnlyInventory have;

        protected Func<CostsContainerItem, string> textGetter;

        public event Action onUpdated;

        public CostsContainerItem(ItemType itemType, int costAmount, Func<CostsContainerItem, string> textGetter)
        {
            this.itemType = itemType;
            this.costAmount = costAmount;
            this.textGetter = textGetter;
        }

        public string GetDisplayText()
        {
            return textGetter(this);
        }

        /// <summary>
        /// Nothing here detects changes itself, so whoever owns this item must call DoUpdate.
        /// </summary>
        public void DoUpdate()
        {
            onUpdated?.Invoke();
        }
    }
}

/*
 * Reports when global storage holds more of one item type than its limit. On each check it asks
 * the storage whether that item's capacity is exceeded. If so, it reads the limit and current
 * count and rewrites icon, hover and text from the "exceeded" message before reporting active. The
 * key is built from the item type's key, so each item type maps to one warning of this kind.
 */
using Infrastructure;
using UnityEngine;

namespace RalsaNo
{
    public class GlobalCapacityWarningData : WarningDataBase
    {
        public GlobalCapacityWarningData(GlobalStorageSystem globalStorage, ItemType itemType, int maxAmount, string messageIdCapacityReached, string messageIdCapacityExceeded, string iconCapacityReached, string iconCapacityExceeded, string sound = "warning-normal")
            : base("capacity_" + itemType.Key, null, null, null, sound)
        {
            this.globalStorage = globalStorage;
            this.itemType = itemType;
            this.maxAmount = maxAmount;
            this.iconCapacityReached = Utils.GetSprite("Sprites/UI", iconCapacityReached);
            this.iconCapacityExceeded = Utils.GetSprite("Sprites/UI", iconCapacityExceeded);
            this.messageIdCapacityReached = messageIdCapacityReached;
            this.messageIdCapacityExceeded = messageIdCapacityExceeded;
        }

        public override bool IsWarningActive()
        {
            // When not exceeded, only false is returned and the last displayed content is kept.
            if (globalStorage.IsExceededCapacity(itemType))
            {
                int max = globalStorage.GetGlobalLimit(itemType);
                int have = ((IDemandInventory)globalStorage.GlobalInventory).GetItemCount(itemType);
                SetToExceeded(have, max);
                return true;
            }

            return false;
        }

        protected void SetToReached(int max, int have)
        {
            Icon = iconCapacityReached;
            // Both counts are passed as format arguments to the localized template chosen by the
            // message id.
            Hover = TextUtils.GetTextFromKeyAndId("hud.warnings.{0}.hover", messageIdCapacityReached, max, have);
            Text = TextUtils.GetTextFromKeyAndId("hud.warnings.{0}.text", messageIdCapacityReached, max, have);
            isSetToExceeded = false;
            first = false;
            TriggerOnUpdated();
        }

        /// <summary>
        /// Raises onUpdated on every call, so the display refreshes on every check while capacity
        /// is exceeded.
        /// </summary>
        protected void SetToExceeded(int max, int have)
        {
            Icon = iconCapacityExceeded;
            Hover = TextUtils.GetTextFromKeyAndId("hud.warnings.{0}.hover", messageIdCapacityExceeded, max, have);
            Text = TextUtils.GetTextFromKeyAndId("hud.warnings.{0}.text", messageIdCapacityExceeded, max, have);
            isSetToExceeded = true;
            first = false;
            TriggerOnUpdated();
        }


        protected GlobalStorageSystem globalStorage;
        protected ItemType itemType;
        protected bool isSetToExceeded;
        protected int maxAmount;
        protected string messageIdCapacityReached;
        protected string messageIdCapacityExceeded;
        public bool allowExceed = true;
        public bool allowReached = true;
        protected bool first = true;
        private Sprite iconCapacityReached;
        private Sprite iconCapacityExceeded;
    }
}

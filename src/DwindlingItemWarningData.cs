/*
 * Raises a warning when configured items are running out. Each check updates a moving average of
 * every item's economy balance. For items whose average is not positive, it estimates how long
 * global storage plus the given inventory will last. Items whose estimate falls inside their
 * configured window are listed in the hover text. IsWarningActive keeps the warning on for one
 * cycle after it turns on, even if the condition clears, and because averageDelta changes on every
 * check, the average advances only as often as it is polled.
 */
using System.Collections.Generic;
using Infrastructure;
using UnityEngine;

namespace RalsaNo
{
    public class DwindlingItemWarningData : WarningDataBase
    {
        public DwindlingItemWarningData(GlobalStorageSystem globalStorage, IReadOnlyInventory inventory, EconomyBalanceSystem balanceSystem, string key, List<DwindlingConfig> configs, string messageId, string icon, MissionType missionToLaunch)
            : base(key, Utils.GetSprite("Sprites/UI", icon), null, null)
        {
            this.globalStorage = globalStorage;
            this.inventory = inventory;
            this.balanceSystem = balanceSystem;
            MissionToLaunch = missionToLaunch;
            this.configs = configs;
            averageDelta = new Dictionary<ItemType, float>();
            // Each configured item starts at an average of zero, which already counts as not
            // rising, so the first checks produce an estimate.
            foreach (DwindlingConfig config in configs)
            {
                averageDelta[config.itemType] = 0;
            }

            this.messageId = messageId;
        }

        public override bool IsWarningActive()
        {
            bool curState = IsWarningActiveWithoutTimeout();
            // Counts down by one simulation frame per call; a negative value just means the hold
            // has expired.
            onTimeout -= SystemsManager.Instance.TimeManager.simulationFrameTime;
            if (curState && !wasOn)
            {
                // Only an off-to-on change restarts the hold, so a warning that stays on does not
                // extend it.
                onTimeout = GameConfig.CycleTimeInSeconds;
            }

            wasOn = curState;
            return onTimeout > 0 || curState;
        }

        protected bool IsWarningActiveWithoutTimeout()
        {
            Dictionary<ItemType, float> itemToRemainingTime = new Dictionary<ItemType, float>();
            // Fraction of a cycle that one frame represents, used as the smoothing weight; with a
            // 0.1 s frame and a 10 s cycle it is 0.01.
            float cycleFrames = SystemsManager.Instance.TimeManager.simulationFrameTime / GameConfig.CycleTimeInSeconds;
            foreach (DwindlingConfig config in configs)
            {
                float curBalance = balanceSystem.GetBalance(config.itemType);
                float curDelta = averageDelta[config.itemType];
                // Moves the average by that weight toward the current balance: with weight 0.01,
                // average -2 and balance -4, the result is -2 + 0.02 - 0.04 = -2.02.
                float newDelta = curDelta - curDelta * cycleFrames + cycleFrames * curBalance;
                averageDelta[config.itemType] = newDelta;
                // A rising average means the stock is not dwindling.
                if (newDelta > 0)
                    continue;

                int storageCount = ((IDemandInventory)globalStorage.GlobalInventory).GetItemCount(config.itemType);
                int inventoryCount = ((IDemandInventory)inventory).GetItemCount(config.itemType);
                // The average is per cycle, so stock divided by loss gives cycles, then scaled to
                // seconds: 40 items at an average of -2 with a 10 s cycle gives 20 cycles, or 200
                // s.
                float timeRemaining = (storageCount + inventoryCount) / -newDelta * GameConfig.CycleTimeInSeconds;
                // Max is inclusive and min is exclusive.
                if (timeRemaining <= config.maxTimeRemaining && timeRemaining > config.minTimeRemaining)
                {
                    itemToRemainingTime[config.itemType] = timeRemaining;
                }
            }

            if (itemToRemainingTime.Count > 0)
            {
                // Text is refreshed only while some item qualifies, so when none do, the previous
                // text is left in place.
                SetWarning(itemToRemainingTime);
            }

            return itemToRemainingTime.Count > 0;
        }

        protected void SetWarning(Dictionary<ItemType, float> itemToRemainingTime)
        {
            Hover = TextUtils.GetTextFromKeyAndId("hud.warnings.{0}.hover", messageId, GetItemsAndRemainingText(itemToRemainingTime));
            Text = TextUtils.GetTextFromKeyAndId("hud.warnings.{0}.text", messageId, itemToRemainingTime.Count);
            TriggerOnUpdated();
        }

        protected string GetItemsAndRemainingText(Dictionary<ItemType, float> itemToRemainingTime)
        {
            MyStringBuilder stringBuilder = new MyStringBuilder();
            foreach (var itemAndValue in itemToRemainingTime)
            {
                // One line per item: its name and the remaining seconds with two decimals.
                stringBuilder.AddTextNextLine(itemAndValue.Key.Name + ": " + itemAndValue.Value.ToString("0.00"));
            }

            return stringBuilder.ToString();
        }


        /// <summary>
        /// Per-item thresholds on the estimated remaining time, in seconds.
        /// </summary>
        public class DwindlingConfig
        {
            public ItemType itemType;
            public float maxTimeRemaining;
            public float minTimeRemaining;
        }

        protected GlobalStorageSystem globalStorage;
        protected IReadOnlyInventory inventory;
        protected EconomyBalanceSystem balanceSystem;
        protected List<DwindlingConfig> configs;
        protected Dictionary<ItemType, float> averageDelta;
        /// <summary>
        /// Seconds left in the hold that starts when the warning turns on.
        /// </summary>
        protected float onTimeout;
        protected bool wasOn;
        protected string messageId;
    }
}

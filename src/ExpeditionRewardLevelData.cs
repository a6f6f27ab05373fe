/*
 * Describes one level of an expedition reward type and rolls the item options it offers. The
 * constructor builds random-generation settings from config and derives a key, title and hover
 * text from the reward type and level. GenerateRandomRewardOptions draws one item at a time. Each
 * draw avoids repeats and single items already used, and an unmet prerequisite is swapped in where
 * one exists.
 */
using System.Collections.Generic;
using System.Linq;
using Infrastructure;
using UnityEngine;

namespace RalsaNo
{
    public class ExpeditionRewardLevelData : IIconTextSlabData
    {
        private ChancesAmountGenSettings<ItemType> genSettings;

        private ExpeditionRewardType rewardType;

        public string Key { get; private set; }

        public string Hover { get; private set; }
    
        public string Title { get; private set; }
        

        private int level;

        public ExpeditionRewardType RewardType => rewardType;

        public ExpeditionRewardLevelData(ConfigEntity config,
            ExpeditionRewardType rewardType, int level)
        {
            genSettings = new ChancesAmountGenSettings<ItemType>(config);
            this.rewardType = rewardType;
            this.level = level;
            
            // Joins the type key and the level, so key K at level 2 gives K2.
            Key = rewardType.Key + level;
            Title = rewardType.Name + " " + level;
            Hover = Title + "\n\n" + rewardType.Description;
            
        }
        
        public Dictionary<ItemType, int> GenerateRandomRewardOptions(int optionsCount)
        {
            Dictionary<ItemType, int> options = new Dictionary<ItemType, int>();

            HashSet<ItemType> dontSelect = new HashSet<ItemType>();
            // Each pass draws one item. The exclusion set only grows, so retries end once a draw
            // comes back empty, which can leave fewer than optionsCount options.
            for (int i = 0; i < optionsCount; i++)
            {
                var gainedResearch = genSettings.GetRandomAmountsNonRecurring(1, x =>
                    !SystemsManager.Instance.CraftingManager.IsSingleAndUsedItem(x) && !dontSelect.Contains(x));

                if (gainedResearch == null || gainedResearch.IsEmpty())
                {
                    break;
                }

                var resourcePair = gainedResearch.First();
                
                // Replace option with unmet pre-req
                ItemType prereq = SystemsManager.Instance.CraftingManager.GetUnmetPrereq(resourcePair.Key);
                // An item with an unmet prerequisite is excluded and replaced by that
                // prerequisite, with a fresh random amount for it.
                if (prereq != null)
                {
                    // Don't select these options later
                    dontSelect.Add(resourcePair.Key);

                    // It's possible all options has met prereqs/next research so we just give up.
                    if (dontSelect.Contains(prereq))
                    {
                        // If the prerequisite was already excluded, this pass does not count and
                        // another item is drawn.
                        i--; // don't count this turn.
                        continue;
                    }

                    resourcePair = new KeyValuePair<ItemType, int>(prereq,
                        genSettings.GetRandomAmountForItem(prereq));
                }
                
                options[resourcePair.Key] = resourcePair.Value;
                dontSelect.Add(resourcePair.Key);
            }

            return options;
        }

        public string GetDisplayText()
        {
            return "";
        }

        public Sprite Icon => rewardType.Icon;

        public Sprite LevelIcon => GameUtils.GetLevelSprite(level);

        // This should be used to get actual reward resources.
        public ExpeditionRewardLevelData GetFallbackRewards()
        {
            // Returns the fallback type's data at the same level, or null when the type has no
            // fallback.
            if (rewardType.FallbackReward == null)
            {
                return null;
            }

            return rewardType.FallbackReward.GetRewardData(level);
        }
    }
}

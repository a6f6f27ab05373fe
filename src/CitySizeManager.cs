/*
 * Tracks the highest population milestone reached, where population is the count of worker items
 * in the global inventory. Milestones load from config sorted by threshold, and each check moves
 * forward through every one now met, applying its rewards. Milestones met at construction are
 * applied without a splash or analytics event.
 */
using System.Collections.Generic;
using Infrastructure;

namespace RalsaNo {
    public class CitySizeManager {
        /// <summary>
        /// Index -1 means no milestone has been reached, so this is null.
        /// </summary>
        public CitySizeConfig CurrentSizeConfig => this.currentSizeIndex < 0 ? null : this.sizes[this.currentSizeIndex];
        /// <summary>
        /// Null once the last milestone has been reached.
        /// </summary>
        public CitySizeConfig NextSizeConfig => this.currentSizeIndex + 1 >= this.sizes.Count ? null : this.sizes[this.currentSizeIndex+1];
        public IEnumerable<CitySizeConfig> AllSizeConfigs => this.sizes;

        public int CurrentSizeIndex => currentSizeIndex;

        private List<CitySizeConfig> sizes;
        private ItemType workerItem;
        private int currentSizeIndex = -1;
        
        private bool caching = false;
        
        public CitySizeManager() {
            var sizeConfig = GameConfig.Config.GetChild("city.size-milestones", false);
            this.workerItem = TypesManager.GetByKeyWithNull<ItemType>("worker");
            this.sizes = new List<CitySizeConfig>();
            foreach (var key in sizeConfig.ChildNames) {
                this.sizes.Add(sizeConfig.GetValue<CitySizeConfig>(key));
            }
            // Sorts in ascending order of threshold so the forward scan can stop at the first one
            // not met; List.Sort is unstable, so milestones with equal thresholds have no fixed
            // order.
            this.sizes.Sort((x, y) => {
                return x.MinPopulation.CompareTo(y.MinPopulation);
            });

            // The constructor's check may apply rewards for milestones already met, but it shows
            // no splash and logs no analytics.
            this.caching = true;
            this.CheckAndCacheSizes();
            this.caching = false;
        }

        public void Simulate(float deltaTime, float unscaledTime) {
            CheckAndCacheSizes();
        }

        public int GetCurrentPopulation() {
            return ((IDemandInventory)SystemsManager.Instance.globalStorageSystem.GlobalInventory).GetItemCount(this.workerItem);
        }

        public int GetCurrentCapacity() {
            return SystemsManager.Instance.globalStorageSystem.GetGlobalLimit(this.workerItem);
        }
        
        protected void CheckAndCacheSizes() {
            var currPop = GetCurrentPopulation();
            // Can move several steps in one call: with thresholds 0, 50 and 200 and a population
            // of 120, the index goes from -1 to 1 and rewards for both milestones are applied. The
            // index never moves back when population drops.
            while (this.currentSizeIndex + 1 < this.sizes.Count && this.sizes[this.currentSizeIndex + 1].MinPopulation <= currPop) {
                this.currentSizeIndex++;
                this.CacheRewards(this.sizes[this.currentSizeIndex]);

                if (!caching) {
                    SplashMessageSystem.Instance.ShowUnlockSplash(TextUtils.GetText("unlocks.city-size-achieved"),
                        this.sizes[this.currentSizeIndex].Name, this.sizes[this.currentSizeIndex].Modifiers);
                    AnalyticsManager.LogGenericEvent("MileStone:CitySize:Size-" + currentSizeIndex);
                }
            }
        }

        protected void CacheRewards(CitySizeConfig sizeConfig) {
            if (sizeConfig.Modifiers != null) {
                // Modifiers are applied to the player unit.
                ModifiersManager.Instance.SetModifiers(PlayerCharacter.Instance.PlayerUnit, sizeConfig.Modifiers, true, true);
            }

            if (sizeConfig.ActivateElections) {
                SystemsManager.Instance.CouncilManager.SetElectionsActive();
            }

            if (!string.IsNullOrEmpty(sizeConfig.Achievement)) {
                SystemsManager.Instance.AchievementsManager.SetAchievement(sizeConfig.Achievement);
            }
        }
    }
}

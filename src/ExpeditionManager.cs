/*
 * Runs the single active expedition of the current map and the pool of options to pick from. The
 * manager and its ExpeditionOption wrappers share the serializable State objects, so every change
 * is made in both the wrapper collections and the state. Selecting an option moves it out of the
 * pool, pre-rolls reward choices and puts upkeep on the expedition center building. Simulate then
 * advances progress through Preparation and Ongoing to Complete. At Complete it waits until every
 * pre-rolled reward choice has been consumed through ExpeditionRewardSelected, then returns to
 * NotSelected. Losing the center, or the map taking off, cancels a running expedition.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Infrastructure;
using UnityEngine;

namespace RalsaNo
{
    public class ExpeditionManager
    {
        /// <summary>
        /// Resolves through the current map, so it is null when no map is loaded.
        /// </summary>
        public static ExpeditionManager Instance { get { return MapInstance.CurrentMap?.ExpeditionManager; } }
        public HashSet<ExpeditionOption> Options { get; private set; }
        public ExpeditionOption SelectedExpedition { get; private set; }

        public ExpeditionStage Stage => state.stage;
        public float ProgressPercent => state.progress;

        protected State state;
        /// <summary>
        /// Starts true so the first Simulate reapplies upkeep for a loaded in-progress expedition;
        /// it is set again whenever a center is registered.
        /// </summary>
        protected bool needResetUpkeep = true;

        private MapInstance map;
        private MapObjectComponentExpedition expeditionCenter;

        /// <summary>
        /// Wraps each saved option state, so each wrapper edits the same object that gets saved.
        /// </summary>
        public ExpeditionManager(MapInstance map, State state)
        {
            this.state = state;
            this.map = map;
            Options = state.options.Select(x => new ExpeditionOption(x)).ToHashSet();
            SelectedExpedition = state.selectedExpedition == null ? null : new ExpeditionOption(state.selectedExpedition);
            // Older state without this list gets an empty one, since Simulate and ClearExpedition
            // dereference it.
            if (state.allRewardOptions == null)
                state.allRewardOptions = new List<List<RalsaNo.State.ItemInstanceState>>();

            // Registers for the added and removed callbacks of the center component; BeforeDestroy
            // must unregister the same pair.
            map.ObjectsManager.RegisterComponentHandler<MapObjectComponentExpedition>(OnExpeditionCenterAdded, OnExpeditionCenterRemoved);
        }

        public void BeforeDestroy()
        {
            map?.ObjectsManager?.RemoveComponentHandler<MapObjectComponentExpedition>(OnExpeditionCenterAdded, OnExpeditionCenterRemoved);
        }

        /// <summary>
        /// The option leaves both the state set and the wrapper set before becoming the selected
        /// one, and progress restarts at 0.
        /// </summary>
        public void SelectExpedition(ExpeditionOption option)
        {
            state.options.Remove(option.GetState());
            state.selectedExpedition = option.GetState();
            SelectedExpedition = option;
            Options.Remove(option);
            state.stage = ExpeditionStage.Preparation;
            state.progress = 0f;
            // One list of item choices is rolled per reward slot, in the same order as
            // option.Rewards, so later index-0 removals stay aligned.
            state.allRewardOptions = GenerateRewards(option);
            SetExpeditionCenterUpkeep(option.PreparationOngoingCosts, option.Workers);
        }

        /// <summary>
        /// Called every frame; deltaTime is in seconds of game time, and the unscaled time is not
        /// used.
        /// </summary>
        public void Simulate(float deltaTime, float unscaledTime)
        {
            // Upkeep is rebuilt from the stage: preparation costs plus workers while preparing,
            // workers only while ongoing.
            if (needResetUpkeep)
            {
                if (SelectedExpedition != null)
                {
                    if (Stage == ExpeditionStage.Preparation)
                        SetExpeditionCenterUpkeep(SelectedExpedition.PreparationOngoingCosts, SelectedExpedition.Workers);
                    else if (Stage == ExpeditionStage.Ongoing)
                        SetExpeditionCenterUpkeep(null, SelectedExpedition.Workers);
                }
                needResetUpkeep = false;
            }

            if (SelectedExpedition == null || Stage == ExpeditionStage.NotSelected)
                return;
            // Completion holds the expedition until every reward slot has been chosen, then clears
            // it on a later tick.
            if (Stage == ExpeditionStage.Complete)
            {
                if (state.allRewardOptions.Count == 0)
                    ClearExpedition();
                return;
            }

            // Taking off mid-expedition cancels it as a loss, which costs the workers if the
            // Ongoing stage had started.
            if (MapInstance.CurrentMap?.TakeoffManager?.IsInAir == true)
            {
                CancelExpedition(true);
                return;
            }

            var expeditionCenter = GetExpeditionCenter();
            if (expeditionCenter == null)
            {
                CancelExpedition(true);
                return;
            }

            // Debug setting that runs expeditions 100 times faster.
            if (DebugSettings.Instance.fastExpeditions)
                deltaTime *= 100;

            // A disabled center pauses progress without cancelling.
            if (expeditionCenter.IsEnabledAndNotNull())
            {
                if (Stage == ExpeditionStage.Preparation)
                {
                    // Progress is a 0..1 fraction, e.g. a modified time of 60 and a deltaTime of
                    // 0.5 adds about 0.0083 per tick, so 120 ticks finish the stage. A modified
                    // time that rounds to 0 gives infinity and finishes the stage at once.
                    state.progress += deltaTime / SelectedExpedition.ModifiedPreparationTime;
                    if (state.progress >= 1f)
                        PreparationStageComplete();
                }
                else if (Stage == ExpeditionStage.Ongoing)
                {
                    state.progress += deltaTime / SelectedExpedition.ModifiedExpeditionTime;
                    if (state.progress >= 1f)
                        OngoingStageComplete();
                }
            }
        }

        /// <summary>
        /// Does nothing unless the expedition is preparing or ongoing, so a completed expedition
        /// with unclaimed rewards cannot be cancelled.
        /// </summary>
        public void CancelExpedition(bool loseWorkers)
        {
            if (SelectedExpedition == null)
                return;

            if (state.stage == ExpeditionStage.Preparation || state.stage == ExpeditionStage.Ongoing)
            {
                // Workers are only lost once the expedition is underway; cancelling during
                // preparation keeps them.
                if (loseWorkers && state.stage == ExpeditionStage.Ongoing)
                {
                    Inventory workers = new Inventory();
                    workers.AddItem("worker", SelectedExpedition.Workers);
                    GameUtils.RemoveSharedCosts(workers, true);
                }
                // The same option goes back into the pool, with its original number and any
                // rewards it had.
                state.options.Add(state.selectedExpedition);
                Options.Add(SelectedExpedition);
                ClearExpedition();
            }
        }

        /// <summary>
        /// Asks for optionsCount choices. If too few come back, it recursively fills the gap from
        /// the fallback reward data, and each fallback may have its own fallback. The list can
        /// still come back short if the chain ends in null.
        /// </summary>
        public static List<ItemInstance> GetRewardOptions(ExpeditionRewardLevelData rewardData, int optionsCount)
        {
            var options = rewardData.GenerateRandomRewardOptions(optionsCount).Select(x => new ItemInstance(x.Key, x.Value)).ToList();
            if (options.Count < optionsCount)
            {
                var fallback = rewardData.GetFallbackRewards(); 
                if (fallback != null)
                {
                    foreach (var reward in GetRewardOptions(fallback, optionsCount - options.Count))
                        options.Add(reward);
                }
            }
            return options;
        }

        /// <summary>
        /// Static so rewards from other sources can use the same grant-and-mark-acquired path.
        /// </summary>
        public static void NonExpeditionRewardSelected(ItemInstance item)
        {
            GameUtils.GivePlayerItemsWithAutoUse(item.ItemType, item.Amount, showNotification: true);
            SystemsManager.Instance.CraftingManager.SetAcquiredItem(item.ItemType);
        }

        /// <summary>
        /// Consumes the first pending reward slot from both the state and the option. Both lists
        /// must stay the same length, and Simulate clears the expedition once they are empty.
        /// </summary>
        public void ExpeditionRewardSelected(ItemInstance item)
        {
            NonExpeditionRewardSelected(item);
            state.allRewardOptions.RemoveAt(0);
            SelectedExpedition.RemoveFirstReward();
        }

        /// <summary>
        /// Prep and ongoing stages show a percent; Complete and NotSelected use fixed texts.
        /// </summary>
        public string GetProgressText()
        {
            if (Stage == ExpeditionStage.Complete)
                return TextUtils.GetText($"widgets.expedition.stage-complete");
            if (Stage == ExpeditionStage.NotSelected)
                return TextUtils.GetText($"widgets.expedition.stage-not-selected");
            return TextUtils.GetText($"widgets.expedition.{(Stage == ExpeditionStage.Preparation ? "stage-prep" : "stage-ongoing")}", TextUtils.GetPercentValueText(ProgressPercent));
        }

        /// <summary>
        /// Only valid at Complete with pending slots; otherwise it logs an exception and returns
        /// without opening anything.
        /// </summary>
        public void ActivateSelectReward()
        {
            if (state.stage != ExpeditionStage.Complete)
            {
                Utils.LogException("Select reward selected but expedition not complete");
                return;
            }
            if (state.allRewardOptions.Count == 0)
            {
                Utils.LogException("Reward selection activated but no rewards found in state.");
                return;
            }

            // Rebuilds ItemInstance lists from the saved states so the window sees every pending
            // slot, in order.
            var allRewardOptions = state.allRewardOptions.Select(lst => lst.Select(state => new ItemInstance(state)).ToList()).ToList();
            DoPlayerRewardSelection(SelectedExpedition.Rewards, allRewardOptions);
        }

        /// <summary>
        /// A newly placed center replaces the tracked one and triggers an upkeep reapply on the
        /// next Simulate.
        /// </summary>
        public void OnExpeditionCenterAdded(MapObjectComponentExpedition expeditionCenter)
        {
            this.expeditionCenter = expeditionCenter;
            needResetUpkeep = true;
        }

        public void OnExpeditionCenterRemoved(MapObjectComponentExpedition expeditionCenter)
        {
            // Removals while ObjectsManager.IsMoving is true are ignored, so moving the building
            // keeps the expedition.
            if (map.ObjectsManager.IsMoving)
                return;
            // Only the tracked center clears the expedition; removing any other center has no
            // effect.
            if (this.expeditionCenter == expeditionCenter)
            {
                ClearExpedition();
                this.expeditionCenter = null;
            }
        }

        public MapObjectComponentExpedition GetExpeditionCenter()
        {
            return expeditionCenter;
        }

        /// <summary>
        /// The getter receives the next free option number and must build the state for it. The
        /// state is then added to the saved set and wrapped.
        /// </summary>
        public ExpeditionOption AddExpeditionOption(Func<int, ExpeditionOption.State> optionGetter)
        {
            ExpeditionOption.State optionState = optionGetter(GetNextOptionNum());

            state.options.Add(optionState);
            ExpeditionOption option = new ExpeditionOption(optionState);
            Options.Add(option);
            return option;
        }

        /// <summary>
        /// Each reward slot asks for the configured number of choices, then stores them as item
        /// states so they survive saving.
        /// </summary>
        private List<List<RalsaNo.State.ItemInstanceState>> GenerateRewards(ExpeditionOption option)
        {
            List<List<RalsaNo.State.ItemInstanceState>> result = new List<List<RalsaNo.State.ItemInstanceState>>();
            foreach (var rewardLevel in option.Rewards)
            {
                var rewardOptions = GetRewardOptions(rewardLevel, GameConfig.Config.GetValue<int>("config.expeditions.reward-options"));
                result.Add(rewardOptions.Select(x => x.GetState()).ToList());
            }
            return result;
        }

        /// <summary>
        /// Preparation costs stop here; only the workers stay as upkeep while the expedition is
        /// out.
        /// </summary>
        private void PreparationStageComplete()
        {
            state.stage = ExpeditionStage.Ongoing;
            state.progress = 0f;
            SetExpeditionCenterUpkeep(null, SelectedExpedition.Workers);
        }

        /// <summary>
        /// Progress is left at or above 1, and the stage stays Complete until all rewards are
        /// chosen.
        /// </summary>
        private void OngoingStageComplete()
        {
            SplashMessageSystem.Instance.ShowUnlockSplash(TextUtils.GetText("widgets.expedition.stage-complete"), SelectedExpedition.Name, null);
            state.stage = ExpeditionStage.Complete;
            SetExpeditionCenterUpkeep(null, 0);

            // Completion counts are kept per expedition type key in the global game stats.
            var completed = SystemsManager.Instance.GameState.gameStats.completedExpeditions;
            completed[SelectedExpedition.Type.Key] = completed.GetOrDefault(SelectedExpedition.Type.Key, 0) + 1;
            var explorerTribe = TypesManager.GetByKeyWithNull<TribeType>("explorers");
            // The explorers tribe unlocks once completions across all types add up to 5 or more.
            if (!explorerTribe.IsUnlocked)
            {
                var total = completed.Select(x => x.Value).Sum();
                if (total >= 5)
                    explorerTribe.UnlockTribe();
            }
            ScoreManager.Instance.ExpeditionComplete(SelectedExpedition);

            SystemsManager.Instance.AchievementsManager.AddAchievementProgress("expedition", 1, true);
        }

        /// <summary>
        /// Resets the expedition to NotSelected and strips all expedition upkeep from the center;
        /// the option is not returned to the pool here.
        /// </summary>
        private void ClearExpedition()
        {
            state.selectedExpedition = null;
            state.stage = ExpeditionStage.NotSelected;
            SelectedExpedition = null;
            state.progress = 0f;
            SetExpeditionCenterUpkeep(null, 0);
            state.allRewardOptions.Clear();
        }

        private void DoPlayerRewardSelection(List<ExpeditionRewardLevelData> rewardData, List<List<ItemInstance>> allRewardOptions)
        {
            PanelManagerScript.OpenExpeditionRewardsWindow(rewardData, allRewardOptions, this);
        }

        /// <summary>
        /// Replaces the center's costs with the given resources and workers; a count of 0 sends an
        /// empty worker inventory. It does nothing if no center is tracked.
        /// </summary>
        private void SetExpeditionCenterUpkeep(AccurateInventory upkeep, int workers)
        {
            var center = GetExpeditionCenter();
            if (center == null)
                return;
            if (upkeep == null)
                upkeep = new AccurateInventory();
            var workerInventory = new Inventory();
            if (workers > 0)
                workerInventory.AddItem("worker", workers);
            center.MapObject.GetComponentOfType<MapObjectComponentUpkeep>().SetNewCosts(upkeep, workerInventory);
        }

        /// <summary>
        /// Unity's Mathf.Max returns 0 for an empty array, so the first number is 1. Only options
        /// still in the pool are counted.
        /// </summary>
        private int GetNextOptionNum()
        {
            return Mathf.Max(state.options.Select(x => x.num).ToArray()) + 1;
        }

        [Serializable]
        public class State
        {
            public HashSet<ExpeditionOption.State> options = new HashSet<ExpeditionOption.State>();

            public ExpeditionStage stage;
            public float progress;

            public ExpeditionOption.State selectedExpedition;
            /// <summary>
            /// One inner list per reward slot of the selected expedition, each holding the choices
            /// offered for that slot.
            /// </summary>
            public List<List<RalsaNo.State.ItemInstanceState>> allRewardOptions = new List<List<RalsaNo.State.ItemInstanceState>>();

            /// <summary>
            /// Rolls a fresh pool of options from config and map difficulty. The first
            /// low-level-options entries get a weighted random level, and the rest use the highest
            /// level.
            /// </summary>
            public static State GenerateNewStateRandom(MapGenParams mapGenParams)
            {
                int optionsCount = GameConfig.Config.GetValue<int>("config.expeditions.options");
                int deltaLevel = GameConfig.Config.GetValue<int>("config.expeditions.max-low-level-delta");
                if (StatModifiersManager.Instance != null)
                    optionsCount = Mathf.RoundToInt(StatModifiersManager.Instance.ApplyModifiers(optionsCount, null, "expedition-options"));
                int lowLevelOptions = GameConfig.Config.GetValue<int>("config.expeditions.low-level-options");
                var state = new State();
                state.options = new HashSet<ExpeditionOption.State>();

                var allExpeditionTypes = TypesManager.Instance.GetAllEntities<ExpeditionType>().ToList();
                var levelChances = new Dictionary<int, float>();
                // Example: difficulty 5, max-level 10 and delta 2 give maxLevel 5 and minLevel 3.
                // That yields weights 1:1, 3:1.5 and 4:1.75, so maxLevel itself is never drawn for
                // low-level options.
                var maxLevel = Mathf.Min(Mathf.Max(1, mapGenParams.mapDifficulty), GameConfig.Config.GetValue<int>("config.expeditions.max-level"));
                var minLevel = Mathf.Max(1, maxLevel - deltaLevel);
                // Level 1 is always possible, even when minLevel is higher.
                levelChances[1] = 1f;
                for (int i = minLevel; i < maxLevel; i++)
                    levelChances[i] = 1f + (i - 1) * 0.25f; //Increase chance for higher values
                var levelPicker = new RandomSelectionWithMemory<int>(levelChances, 0.5f);

                var options = new List<ExpeditionOption.State>();
                for (int i = 1; i <= optionsCount; i++)
                {
                    var rewardLevel = i <= lowLevelOptions ? levelPicker.GetRandomKey() : Mathf.Max(1, maxLevel);
                    var type = Utils.GetRandomElement(allExpeditionTypes);
                    var name = type.Name + " - " + rewardLevel;
                    options.Add(type.GetGenSettings(rewardLevel).GenerateExpeditionOption(type, name, i, rewardLevel));
                }
                // Options are ordered by level before being put into the HashSet.
                state.options = options.OrderBy(x => x.level).ToHashSet();
                return state;
            }
        }

        /// <summary>
        /// Stages run in declared order; Complete goes back to NotSelected through ClearExpedition.
        /// </summary>
        public enum ExpeditionStage
        {
            NotSelected,
            Preparation,
            Ongoing,
            Complete
        }
    }

    /// <summary>
    /// Wrapper around a saved option State; its setters write straight into that state, so changes
    /// are saved.
    /// </summary>
    public class ExpeditionOption : Infrastructure.IIdentifiable, IIconTextSlabData, IHasIcon
    {
        public string Key { get { return state.num.ToString(); } }
        public int ExpeditionNum { get { return state.num; } }

        public string Name { get { return state.name; } set { state.name = value; } }
        public int PreparationTime { get { return state.preparationTime; } set { state.preparationTime = value; } }
        /// <summary>
        /// Base time divided by the expedition-speed modifier applied to 1, then rounded, e.g. 120
        /// with a modifier of 1.5 gives 80. The modifier manager instance must exist when this is
        /// read.
        /// </summary>
        public int ModifiedPreparationTime { get { return Mathf.RoundToInt(PreparationTime / StatModifiersManager.Instance.ApplyModifiers(1, null, "expedition-speed")); } }
        public int ExpeditionTime { get { return state.expeditionTime; } set { state.expeditionTime = value; } }
        public int ModifiedExpeditionTime { get { return Mathf.RoundToInt(ExpeditionTime / StatModifiersManager.Instance.ApplyModifiers(1, null, "expedition-speed")); } }
        public AccurateInventory PreparationOngoingCosts { get; protected set; }
        public int Workers { get { return state.workerCosts; } set { state.workerCosts = value; } }
        public List<ExpeditionRewardLevelData> Rewards { get; private set; }
        public ExpeditionType Type { get; private set; }

        public string Hover => null;
        public Sprite Icon => Type.Icon;

        protected State state;
        protected Inventory upfrontCosts;

        public ExpeditionOption(State state)
        {
            this.state = state;
            upfrontCosts = new Inventory(state.upfrontCosts);
            PreparationOngoingCosts = AccurateInventory.FromDict(state.preparationOngoingCosts);
            // Each saved (reward type key, level) pair resolves to that type's reward data for the
            // level.
            Rewards = state.rewards.Select(x => TypesManager.GetByKeyWithNull<ExpeditionRewardType>(x.first).GetRewardData(x.second)).ToList();
            Type = TypesManager.GetByKeyWithNull<ExpeditionType>(state.expeditionType);
        }

        public State GetState()
        {
            return state;
        }

        public string GetDisplayText()
        {
            return Name;
        }

        /// <summary>
        /// Drops index 0 from both the resolved list and the saved list so the two stay aligned.
        /// </summary>
        public void RemoveFirstReward()
        {
            Rewards.RemoveAt(0);
            state.rewards.RemoveAt(0);
        }

        /// <summary>
        /// The expedition-costs modifier is applied on each call, so the stored upfront costs keep
        /// their base values.
        /// </summary>
        public Inventory GetUpfrontCosts()
        {
            var result = upfrontCosts.MakeCopy();
            float costMod = StatModifiersManager.Instance.ApplyModifiers(1, null, "expedition-costs");
            return result.Multiply(costMod);
        }

        [Serializable]
        public class State
        {
            public int num;
            public string expeditionType;
            public string name;
            public int preparationTime;
            public int expeditionTime;
            public RalsaNo.State.InventoryState upfrontCosts;
            public Dictionary<string, float> preparationOngoingCosts;
            public int workerCosts;
            /// <summary>
            /// first is the reward type key and second the reward level; each entry is one reward
            /// slot.
            /// </summary>
            public List<Pair<string, int>> rewards;
            public int level;
        }
    }
}

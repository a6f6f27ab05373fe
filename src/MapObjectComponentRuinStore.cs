/*
 * Gives a ruin's store, for each configured store set, a randomly generated list of crafting type
 * ids and a number of charges, generated once when the saved state has none. For each set,
 * generation groups eligible crafts by loot category and preferred type, with chances weighted by
 * difficulty. It first fills each category's minimum, then draws further crafts up to a rolled
 * count. When a drawn craft has an unmet prerequisite whose ruins craft is not yet in the set,
 * that prerequisite craft is added instead. DecreaseCharge or ReduceCharge spend charges one at a
 * time, and CanScrap holds only until DecreaseCharge has spent one.
 */
using System.Collections.Generic;
using System.Linq;
using Infrastructure;
using RalsaNo.State;
using UnityEngine;

namespace RalsaNo {

	public class MapObjectComponentRuinStore : MapObjectComponentWithWindow, ISelectedWidget, IChargesManager {

		protected ComponentConfigData configData;
		public float OrderValue => 0;

		public LootSetBase LootSet => this.configData.lootSet;

		private State.MapObjectComponentRuinStoreState State {
			get { return (State.MapObjectComponentRuinStoreState)state; }
		}


		public MapObjectComponentRuinStore(State.MapObjectComponentRuinStoreState state, MapObject obj) : base(state, obj) {

			this.configData = new ComponentConfigData (ComponentConfig);
		}

		public override void InitAfterCaching ()
		{
			base.InitAfterCaching ();
			// A null entries map means a fresh state; loaded states keep their generated sets.
			if (State.entriesPerSet is null)
				InitializeState (Map.GenParams.mapDifficulty);
		}

		public void ReduceCharge (string set)
		{
			// Unlike DecreaseCharge, this neither raises spentCharges nor drains the resource
			// component.
			State.chargesPerSet [set] -= 1;
		}

		public UiWidgetBase CreateWidget() {
			return UiWidgetRuinsStoreScript.Create(this);
		}

		public int GetSetCharges (string set)
		{
			return State.chargesPerSet.GetOrDefault(set, 0);
		}

		public IEnumerable<string> GetSets ()
		{
			return State.entriesPerSet.Keys;
		}

		public List<CraftingType> GetSetEntries (string set)
		{
			// An unknown set yields an empty list.
			return State.entriesPerSet.GetOrDefaultFunc(set, ()=> new List<int> ()).Select (x => TypesManager.GetByIdWithNull<CraftingType> (x)).ToList ();
		}

		public int GetCharges ()
		{
			return State.chargesPerSet.Values.Sum();
		}

		public bool CanScrap ()
		{
			return State.spentCharges == 0;
		}

		public bool DecreaseCharge ()
		{
			// Spends from the first set, in dictionary enumeration order, that still has charges,
			// and returns false only when every set is at zero.
			foreach (var set in State.chargesPerSet) {
				if (set.Value > 0) {
					State.chargesPerSet [set.Key] -= 1;
					if (State.chargesPerSet [set.Key] == 0) {
						var resource = MapObject.GetComponentOfType<MapObjectComponentResource> ();
						if (resource != null) {
							// When this set reaches zero, the resource component on the same
							// object is reduced to zero one unit at a time.
							while (resource.Remaining > 0) {
								resource.ReduceCount ();
							}
						}
					}
					// Counted for each charge spent here, so CanScrap becomes false after the
					// first.
					State.spentCharges++;
					return true;
				}
			}
			return false;
		}

		private void InitializeState(int mapDifficulty) {
			State.entriesPerSet = new Dictionary<string, List<int>> ();
			foreach (var option in configData.storeSetOptionAmountsPerDifficulty.Keys) {
				var setEntries = State.entriesPerSet [option] = new List<int> ();
				var setConfig = GameConfig.Config.GetChild ($"ruins-store.store-sets.{option}");
				var chancePerCategory = new Dictionary<string, float> ();
				var itemChancesPerCategoryPerPrefType = new Dictionary<string, Dictionary<string, Dictionary<CraftingType, float>>> ();
				// This is the number of crafts to add for this set, rolled from the range for the
				// map difficulty; each craft added during the category-minimum pass lowers it.
				int craftsToAdd = configData.storeSetOptionAmountsPerDifficulty[option].GetValue(mapDifficulty).GetRandomInt();
				var baseReductionForDifficultyStep = setConfig.GetValue<float>("difficulty-reduction-mul");
				var cmanager = SystemsManager.Instance.CraftingManager;

				// Adds the craft, or recursively the ruins craft of its unmet prerequisite, and
				// returns what was added. It returns null, adding nothing, when that prerequisite
				// craft is missing or already in the set. A prerequisite equal to the item itself
				// is logged and ignored, so the recursion does not call itself on the same craft.
				CraftingType AddItemToSet (CraftingType craft)
				{
					var preReq = cmanager.GetUnmetPrereq (craft.CraftedItem.ItemType);
					if (preReq == craft.CraftedItem.ItemType) {
						Utils.LogException ($"prereq of {craft.Key} is itself");
						preReq = null;
					}
					if (preReq != null) {
						var preReqCraft = cmanager.GetRuinsCraftingForItem (preReq);
						if (preReqCraft != null && setEntries.IndexOf (preReqCraft.Id) < 0) {
							Debug.Log ($"Switching to preset of {craft.Key}: {preReqCraft.Key}");
							return AddItemToSet (preReqCraft);
						} else {
							Debug.Log ($"Trying to select a preset of {craft.Key}: {preReqCraft?.Key}, but it was already added");
							return null;
						}
					}
					setEntries.Add (craft.Id);
					return craft;
				}

				foreach (var lootCat in setConfig.GetChild ("loot-categories").GetChildEntities ()) {
					// A category's draw weight defaults to 1; min is how many crafts it gets
					// before the general draw.
					chancePerCategory [lootCat.Key] = lootCat.GetValueOrDefault<float> ("chance", 1);
					int minCountForCat = lootCat.GetValueOrDefault<int> ("min", 0);
					var itemChancesPerPrefType = new Dictionary<string, Dictionary<CraftingType, float>> ();
					// Candidates are crafts of this category at or below map difficulty, grouped
					// by preferred type, each starting at weight 1; single crafts already used are
					// skipped.
					foreach (var craftingType in TypesManager.Instance.GetAllEntities<CraftingType>().Where(x => x.LootCategory == lootCat.Key && x.LootDifficulty <= mapDifficulty)) {
						if (cmanager.IsSingleAndUsed (craftingType))
							continue;
						itemChancesPerPrefType.GetOrAddNew (craftingType.PreferredType) [craftingType] = 1;
					}
					foreach (var itemChancesForPrefType in itemChancesPerPrefType) {
						var maxDifficultyForPrefType = 0;
						foreach (var craft in itemChancesForPrefType.Value.Keys) {
							maxDifficultyForPrefType = Mathf.Max (maxDifficultyForPrefType, craft.LootDifficulty);
						}
						foreach (var craft in itemChancesForPrefType.Value.Keys.ToArray ()) {
							if (craft.IgnoreDifficultyInChances)
								continue;
							//reduce chance to be added depending on difficulty compared to other entities of type
							var diffMul = Mathf.Pow (baseReductionForDifficultyStep, maxDifficultyForPrefType - craft.LootDifficulty);
							// For example, with multiplier 0.5 and a group maximum of 3, a
							// difficulty-1 craft gets 0.5^2 = 0.25 while difficulty-3 crafts keep
							// 1.
							itemChancesForPrefType.Value [craft] *= diffMul;
						}
					}
					// Preferred-type weights come from the store type config with default 1; only
					// non-empty groups are eligible.
					var prefTypeChances = new Dictionary<string, float> ();
					foreach (var itemChancesForPreftype in itemChancesPerPrefType) {
						if (itemChancesForPreftype.Value.Count > 0)
							prefTypeChances [itemChancesForPreftype.Key] = configData.preferredTypes.GetOrDefault (itemChancesForPreftype.Key, 1);
					}
					for (int i = 0; i < minCountForCat; i++) {
						if (prefTypeChances.Count == 0)
							break;

						var randomPrefType = Utils.GetRandomByChances (prefTypeChances);
						var randomDict = itemChancesPerPrefType [randomPrefType];

						var selectedCraft = Utils.GetRandomByChances (randomDict);
						if (selectedCraft == null)
							break;

						var preReqCraft = AddItemToSet (selectedCraft);
						// The drawn craft leaves the pool even if nothing was added, so it cannot
						// be drawn again.
						randomDict.Remove (selectedCraft);
						if (randomDict.Count == 0)
							prefTypeChances.Remove (randomPrefType);
						// A successful add counts against craftsToAdd, and the added craft, which
						// may be the prerequisite, also leaves this group's pool.
						if (preReqCraft != null) {
							craftsToAdd--;
							randomDict.Remove (preReqCraft);
							if (randomDict.Count == 0)
								prefTypeChances.Remove (randomPrefType);
						}
					}
					// A category with no candidates left stays out of the general draw; its chance
					// entry is pruned when drawn.
					if (prefTypeChances.Count > 0)
						itemChancesPerCategoryPerPrefType [lootCat.Key] = itemChancesPerPrefType;
				}

				// An iteration that adds nothing is retried through i--. Each retry removes a
				// craft, a preferred type or a category, so the pools shrink until the count is
				// met or a pool empties.
				for (int i = 0; i < craftsToAdd; i++) {
					if (itemChancesPerCategoryPerPrefType.Count == 0) {
						Debug.Log ("itemChancesPerCategoryPerPrefType is empty");
						break;
					}
					if (chancePerCategory.Count == 0) {
						Debug.Log ("chancePerCategory is empty");
						break;
					}
					var catName = Utils.GetRandomByChances (chancePerCategory);
					//if the category is empty, we will try to get another category from chancePerCategory
					if (!itemChancesPerCategoryPerPrefType.ContainsKey (catName)) {
						chancePerCategory.Remove (catName);
						i--;
						continue;
					}

					var prefTypeChances = new Dictionary<string, float> ();
					foreach (var itemChancesForPrefType in itemChancesPerCategoryPerPrefType [catName]) {
						if (itemChancesForPrefType.Value.Count > 0)
							prefTypeChances [itemChancesForPrefType.Key] = configData.preferredTypes.GetOrDefault (itemChancesForPrefType.Key, 1);
					}
					if (prefTypeChances.Count == 0) {
						itemChancesPerCategoryPerPrefType.Remove (catName);
						chancePerCategory.Remove (catName);
						i--;
						continue;
					}
					var prefType = Utils.GetRandomByChances (prefTypeChances);
					var craftChances = itemChancesPerCategoryPerPrefType [catName] [prefType];
					var selectedCraft = Utils.GetRandomByChances (craftChances);
					if (selectedCraft == null) {
						Utils.LogException ($"selectedCraft == null - this shouldn't happen");
						break;
					}
					var preReqCraft = AddItemToSet (selectedCraft);

					craftChances.Remove (selectedCraft);
					if (craftChances.Count == 0)
						itemChancesPerCategoryPerPrefType [catName].Remove (prefType);
					// Nothing was added because the prerequisite was missing or already present,
					// so this draw does not count toward craftsToAdd.
					if (preReqCraft == null) {
						if (itemChancesPerCategoryPerPrefType [catName].Count == 0) {
							itemChancesPerCategoryPerPrefType.Remove (catName);
							chancePerCategory.Remove (catName);
						}
						i--;
						continue;
					} else {
						craftChances.Remove (preReqCraft);
						if (craftChances.Count == 0)
							itemChancesPerCategoryPerPrefType [catName].Remove (prefType);
						if (itemChancesPerCategoryPerPrefType [catName].Count == 0) {
							itemChancesPerCategoryPerPrefType.Remove (catName);
							chancePerCategory.Remove (catName);
						}
					}
				}
				// Charges are rolled from the set's range for the map difficulty.
				State.chargesPerSet [option] = configData.storeSetChargesPerDifficulty [option].GetValue (mapDifficulty).GetRandomInt ();
			}
		}

		/// <summary>
		/// Holds, per store set, the option-count and charge ranges by difficulty from the shared
		/// store type config. preferredTypes is read from the type as a whole and assigned again on
		/// each pass.
		/// </summary>
		public class ComponentConfigData : ComponentConfigDataBase {
			public string storeType;
			public Dictionary<string, RangeDefintions<RangeValue>> storeSetOptionAmountsPerDifficulty;
			public Dictionary<string, RangeDefintions<RangeValue>> storeSetChargesPerDifficulty;
			public Dictionary<string, float> preferredTypes;
			public LootSetBase lootSet;

			public ComponentConfigData(ConfigEntity config) {
				this.storeType = config.GetValue<string>("store-type");
				var typeConfig = GameConfig.Config.GetChild ($"ruins-store.store-types.{storeType}");
				this.storeSetOptionAmountsPerDifficulty = new Dictionary<string, RangeDefintions<RangeValue>> ();
				this.storeSetChargesPerDifficulty = new Dictionary<string, RangeDefintions<RangeValue>> ();
				foreach (var setConfig in typeConfig.GetChild("store-sets").GetChildEntities()) {
					string setKey = setConfig.Key;
					var amount = new RangeDefintions<RangeValue> (setConfig.GetChild ("options"));
					var charges = new RangeDefintions<RangeValue> (setConfig.GetChild ("charges"));
					this.storeSetOptionAmountsPerDifficulty [setKey] = amount;
					this.storeSetChargesPerDifficulty [setKey] = charges;
					this.preferredTypes = ConfigUtils.ParseDictionary<float> (typeConfig, "preferred-types");
				}
				var lootSetKey = config.GetValue<string> ("loot-set");
				// lootSet is null when the key matches no loot set type.
				this.lootSet = TypesManager.Instance.GetByKey<LootSetType>(lootSetKey)?.LootSet;
			}
		}
	}
}

/*
 * Tracks the crafting recipes, how many times each one was crafted, which item keys the player has
 * acquired, and a power-cost multiplier for power-crafting recipes, all kept in a serializable
 * State. PerformCraft checks affordability through CanPerformCraft, which uses GetCraftingCosts,
 * then pays, gives the item, raises the count and the multiplier, and records the item as
 * acquired. Simulate lets the multiplier decay back toward 1 over time while each power craft
 * raises it, both clamped between 1 and a configured maximum. The acquired-key set drives the
 * prerequisite checks and the single-item checks.
 */
using System;
using System.Linq;
using System.Collections.Generic;
using Infrastructure;
using UnityEngine;

namespace RalsaNo {
public class CraftingManager {
  /// <summary>
  /// Persisted state; all counts, the multiplier and the acquired keys live here so they are saved
  /// with it.
  /// </summary>
  protected CraftingManager.State state;
  protected MyContainer<CraftingType> allCrafting;
  protected SystemsManager systemsManager;
  protected float teslacratsIncreasePerCraft;
  protected float teslacratsDecreasePerCycle;
  protected float teslacratsMaxMul;

  public IContainer<CraftingType> AllCrafting { get { return this.allCrafting; } }

  /// <summary>
  /// Starts at 1, which is also the lower bound of every clamp applied to it.
  /// </summary>
  public float TeslacratsPowerMul { get { return this.state.powerCostsMul; } }

  public CraftingManager(CraftingManager.State state, SystemsManager systemsManager) {
    this.systemsManager = systemsManager;
    this.state = state;

    // When the state has no acquired set, it is rebuilt from the crafted recipe ids by adding the
    // key of each recipe's crafted item.
    if (state.acquiredItems == null) {
      this.state.acquiredItems = new HashSet<string>();
      foreach (KeyValuePair<int, int> pair in state.craftedItems) {
        CraftingType craft = TypesManager.GetByIdWithNull<CraftingType>(pair.Key);
        this.state.acquiredItems.Add(craft.CraftedItem.ItemType.Key);
      }
    }
    // A multiplier of zero or less is treated as unset and is reset to 1.
    if (state.powerCostsMul <= 0f) {
      this.state.powerCostsMul = 1f;
    }
    this.allCrafting = new MyContainer<CraftingType>(
        TypesManager.Instance.GetAllEntities<CraftingType>());

    this.teslacratsIncreasePerCraft = GameConfig.Config.GetValue<float>(
        "config.economy.teslacrats-increase-per-craft");
    this.teslacratsDecreasePerCycle = GameConfig.Config.GetValue<float>(
        "config.economy.teslacrats-decrease-per-cycle");
    this.teslacratsMaxMul = GameConfig.Config.GetValue<float>(
        "config.economy.teslacrats-max-increase");
  }

  /// <summary>
  /// Linear decay of teslacratsDecreasePerCycle per full game cycle. For example, with a decrease
  /// of 0.5 and a deltaTime of a quarter cycle, 1.6 becomes 1.475, and the result is kept between 1
  /// and the max.
  /// </summary>
  public void Simulate(float deltaTime, float unscaledTime) {
    this.state.powerCostsMul = Mathf.Clamp(
        this.state.powerCostsMul - this.teslacratsDecreasePerCycle * deltaTime / GameConfig.CycleTimeInSeconds,
        1f, this.teslacratsMaxMul);
  }

  public void ClearPowerCostsMul() {
    this.state.powerCostsMul = 1f;
  }

  /// <summary>
  /// For upgrade recipes, the amount GetOneIfEquipped reports for the upgraded item is subtracted
  /// from the costs before the shared-cost check.
  /// </summary>
  public bool CanPerformCraft(CraftingType craftingType) {
    Inventory costs = this.GetCraftingCosts(craftingType);
    if (craftingType.UpgradedItem != null) {
      // The copy is needed because GetCraftingCosts can return the recipe's own Costs object, and
      // editing that would change the recipe.
      costs = costs.MakeCopy();
      costs.RemoveItem(craftingType.UpgradedItem,
          PlayerCharacter.Instance.GetOneIfEquipped(craftingType.UpgradedItem));
    }
    return GameUtils.HasSharedCosts((IReadOnlyInventory)costs);
  }

  /// <summary>
  /// Crafts up to GetTransferAmount(50) times, but only once when single, for power crafting, or
  /// when costs grow per craft. Stops at the first pass the player can't pay for, and returns true
  /// if at least one craft happened.
  /// </summary>
  public bool PerformCraft(CraftingType craftingType, bool single) {
    int times = GameUtils.GetTransferAmount(50);
    if (single || craftingType.IsTeslacratsPowerCrafting || craftingType.IncreasingCostsMul > 1f) {
      times = 1;
    }

    bool crafted = false;
    for (int i = 0; i < times; i++) {
      if (!this.CanPerformCraft(craftingType)) {
        break;
      }
      // Costs are recomputed on each pass because the count and the multiplier change after every
      // craft.
      Inventory costs = this.GetCraftingCosts(craftingType);
      int upgradedOneAmount = 0;
      if (craftingType.UpgradedItem != null) {
        costs = costs.MakeCopy();
        upgradedOneAmount = PlayerCharacter.Instance.GetOneIfEquipped(craftingType.UpgradedItem);
        costs.RemoveItem(craftingType.UpgradedItem, upgradedOneAmount);
      }
      // This follows a successful CanPerformCraft, so failing here is logged as an exception and
      // ends the loop.
      if (!GameUtils.RemoveSharedCosts((IReadOnlyInventory)costs, false)) {
        Utils.LogException("Tried to craft but not enough materials");
        break;
      }
      GameUtils.GivePlayerItems(craftingType.CraftedItem.ItemType, 
          craftingType.CraftedItem.Amount, true, (WorldPosition) null);
      // This count is the exponent in GetCraftingCosts and is also read by IsSingleAndUsed.
      this.state.craftedItems[craftingType.Id] = this.state.craftedItems.GetOrDefault(craftingType.Id, 0) + 1;
      if (craftingType.IsTeslacratsPowerCrafting) {
        // For example, a step of 0.1 takes 1.2 to 1.3, capped at teslacratsMaxMul.
        this.state.powerCostsMul = Mathf.Clamp(this.state.powerCostsMul + this.teslacratsIncreasePerCraft,
            1f, this.teslacratsMaxMul);
      }
      // When the equipped item was counted toward the cost, its equipment slot is switched to the
      // crafted type, and then one of the upgraded item is removed through RemovePlayerCosts.
      if (upgradedOneAmount > 0) {
        PlayerCharacter.Instance.PlayerEquipment.ReplaceItem(craftingType.UpgradedItem, craftingType.CraftedItem.ItemType);
        GameUtils.RemovePlayerCosts(craftingType.UpgradedItem, 1, false);
      }
      if (!craftingType.NoAnaltics) {
        AnalyticsManager.LogCraftingComplete(craftingType);
      }
      PubsubManager.Instance.DispatchOnItemCrafted(craftingType, 1);

      crafted = true;
      ItemType item = craftingType.CraftedItem.ItemType;
      this.SetAcquiredItem(item);

      // Auto-use consumables are used at once by passing the crafted stack to the panel manager as
      // a right click, once for each auto-use component.
      IEnumerable<ItemComponentConsumable> comps = item.TypeComponents.GetComponentsOfType<ItemComponentConsumable>();
      if (!comps.IsEmpty<ItemComponentConsumable>()) {
          foreach (ItemComponentConsumable component in comps) {
            if (component.IsAutoUse) {
              this.systemsManager.PanelManager.ItemRightClicked(
                  PlayerCharacter.Instance.Inventory.GetItem(item));
            }
          }
      }
    }
    // The achievement is set at most once per call, and only if something was crafted.
    if (crafted && !string.IsNullOrEmpty(craftingType.AchievementOnBuild)) {
      SystemsManager.Instance.AchievementsManager.SetAchievement(craftingType.AchievementOnBuild);
    }
    return crafted;
  }

  /// <summary>
  /// Returns the recipe's own Costs object when no adjustment applies, so callers must copy it
  /// before editing. Otherwise it returns a copy scaled by IncreasingCostsMul raised to the craft
  /// count; for example, 1.5 after 2 crafts gives ×2.25. Power recipes then have their "power"
  /// count multiplied and rounded, so 40 × 1.3 gives 52.
  /// </summary>
  public Inventory GetCraftingCosts(CraftingType craft) {
    if (!craft.IsTeslacratsPowerCrafting 
        && (craft.IncreasingCostsMul == 1f || !this.state.craftedItems.ContainsKey(craft.Id))) {
      return craft.Costs;
    }

    Inventory costs = craft.Costs.MakeCopy();

    if (craft.IncreasingCostsMul != 1f && this.state.craftedItems.ContainsKey(craft.Id)) {
      float mul = Mathf.Pow(craft.IncreasingCostsMul, this.state.craftedItems[craft.Id]);
      costs.Multiply(mul, null);
    }
    if (craft.IsTeslacratsPowerCrafting) {
      float mul = this.state.powerCostsMul;
      ItemType powerItem = TypesManager.GetByKeyWithNull<ItemType>("power");
      int newAmount = Mathf.RoundToInt(costs.GetItemCount(powerItem) * mul);
      costs.SetItemCount(powerItem, newAmount);
    }
    return costs;
  }

  public int GetCraftedAmount(CraftingType craft) {
    return this.state.craftedItems.GetOrDefault(craft.Id, 0);
  }

  /// <summary>
  /// Returns the first expedition prerequisite whose key is not yet acquired, as its item type;
  /// returns null when all are met or the list is empty.
  /// </summary>
  public ItemType GetUnmetPrereq(ItemType item) {
    foreach (string key in item.ExpeditionPrereq) {
      if (!this.IsPrereqAvailable(key)) {
        return TypesManager.GetByKeyWithNull<ItemType>(key);
      }
    }
    return null;
  }

  public bool IsPrereqAvailable(string prereqKey) {
    return this.state.acquiredItems.Contains(prereqKey);
  }

  /// <summary>
  /// True when the crafted item is single and already acquired, or when the recipe is craft-once
  /// and has been crafted at least once.
  /// </summary>
  public bool IsSingleAndUsed(CraftingType craft) {
    return IsSingleAndUsedItem(craft.CraftedItem.ItemType) 
        || craft.OnlyCraftOnce && this.GetCraftedAmount(craft) > 0;
  }

  public bool IsSingleAndUsedItem(ItemType item) {
    return item.IsSingle && this.state.acquiredItems.Contains(item.Key);
  }

  public void SetAcquiredItem(ItemType item) {
    this.state.acquiredItems.Add(item.Key);
  }

  /// <summary>
  /// Returns the first recipe, in container order, that has a loot category and produces this item,
  /// or null if there is none.
  /// </summary>
  public CraftingType GetRuinsCraftingForItem(ItemType item) {
    foreach (CraftingType type in this.AllCrafting) {
      if (!string.IsNullOrEmpty(type.LootCategory) 
          && type.CraftedItem.ItemType == item) {
        return type;
      }
    }
    return null;
  }

  [Serializable]
  public class State {
    /// <summary>
    /// Maps a recipe id to the number of times it was crafted.
    /// </summary>
    public Dictionary<int, int> craftedItems;

    // Mul for the cost of power crafting.
    public float powerCostsMul;

    /// <summary>
    /// Keys of the item types marked acquired through crafting or SetAcquiredItem.
    /// </summary>
    public HashSet<string> acquiredItems;

    public State() {
      this.craftedItems = new Dictionary<int, int>();
      this.powerCostsMul = 1f;
      this.acquiredItems = new HashSet<string>();
    }
  }
}}

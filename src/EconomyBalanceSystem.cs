/*
 * Sums per-item required costs, production and assigned amounts from a set of balance affectors.
 * Totals are rebuilt in Simulate whenever the dirty flag is set, which happens on the
 * onBalanceDirty event, on a city map change, or after updateTime seconds of game time. Setting
 * the city map replaces the affectors with the map's upkeep and production systems plus passive
 * income. The text methods format these totals for the resource counters.
 */
using System.Collections.Generic;
using Infrastructure;
using UnityEngine;

namespace RalsaNo {
public class EconomyBalanceSystem {
  protected HashSet<IBalanceAffector> affectors;
  protected float timeSinceLastUpdate;

  /// <summary>
  /// These inventories are replaced, not cleared, on each recalculation, so references held
  /// elsewhere keep the old values.
  /// </summary>
  public AccurateInventory RequiredCosts { get; protected set; }
  public AccurateInventory Produced { get; protected set; }
  public Inventory Assigned { get; protected set; }

  /// <summary>
  /// Starts true so the first Simulate recalculates.
  /// </summary>
  protected bool dirty = true;
  protected float updateTime = 1.0f;

  public EconomyBalanceSystem(MapManager mapManager) {
    this.affectors = new HashSet<IBalanceAffector>();
    this.RequiredCosts = new AccurateInventory();
    this.Produced = new AccurateInventory();
    this.Assigned = new Inventory();

    if (mapManager.CityMap != null) {
      this.CityMapSet(mapManager.CityMap);
    }
    PubsubManager.Instance.cityMapSet += this.CityMapSet;
    PubsubManager.Instance.onBalanceDirty += this.Refresh;
  }

  /// <summary>
  /// Missing entries count as 0; for example, 5 produced and 7 required gives -2.
  /// </summary>
  public float GetBalance(ItemType item) {
    return this.Produced.values.GetOrDefault(item, 0) - this.RequiredCosts.values.GetOrDefault(item, 0);
  }

  public void AddAffector(IBalanceAffector affector) {
    this.affectors.Add(affector);
  }

  public void RemoveAffector(IBalanceAffector affector) {
    this.affectors.Remove(affector);
  }

  public int GetAssigned(ItemType item) {
    return this.Assigned.GetItemCount(item);
  }

  /// <summary>
  /// For Assigned slabs, shows only total minus assigned, checked against 0. Otherwise shows the
  /// total, an optional global limit and a signed delta; for example, 120 with limit 200 and delta
  /// 2.5 gives "120 / 200 +2.5".
  /// </summary>
  public string GetItemText(ItemType item, int total, ItemCountSlabScript.CountSlabType countType) {
    int assigned = GetAssigned(item);
    float required = this.RequiredCosts.values.GetOrDefault(item);
    float produced = this.Produced.values.GetOrDefault(item);
    if (countType == ItemCountSlabScript.CountSlabType.Assigned) {
      return GameUtils.GetTextRedIfNotENough(total - assigned, 0);
    }
    string globalLimitInline = "";
    if (item.IsGlobal) {
      int globalLimit = SystemsManager.Instance.globalStorageSystem.GetGlobalLimit(item);
      // A negative limit means no limit is shown.
      if (globalLimit >= 0) {
        globalLimitInline = string.Format(" / {0}", globalLimit);
      }
    }
    float delta = produced - required;
    // Deltas of 100 or more in size are rounded to whole numbers; smaller ones keep one decimal
    // through "0.#". A zero delta shows no text.
    if (delta >= 100 || delta <= -100) {
      delta = Mathf.RoundToInt(delta);
    }
    string deltaText = delta == 0 ? "" : (delta > 0 ? "+" : "") + GameUtils.GetTextRedIfNotENough(delta, 0, "0.#");
    return string.Format("{0}{1} {2}", total, globalLimitInline, deltaText);
  }

  public string GetItemHover(ItemType item, int total, ItemCountSlabScript.CountSlabType countType) {
    int assigned = GetAssigned(item);
    float required = this.RequiredCosts.values.GetOrDefault(item);
    float produced = this.Produced.values.GetOrDefault(item);

    string text;
    if (countType == ItemCountSlabScript.CountSlabType.Assigned) {
      text = TextUtils.GetText("hud.resource-counter.assigned-hover", 
          total, assigned, GameUtils.GetTextRedIfNotENough(total - assigned, 0));
    }
    else { 
      text = TextUtils.GetText("hud.resource-counter.normal-hover",
          total, GameUtils.GetTextRedIfNotENough(produced, required, "0.#"), required);
    }
    return item.GenerateHoverText(text);
  }

  /// <summary>
  /// The timer restarts only when a recalculation runs, so a Refresh forces an immediate rebuild
  /// and starts a new one-second period.
  /// </summary>
  public void Simulate(float deltaTime, float unscaledTime) {
    if (TakeoffManager.IsCityInAir) {
      return;
    }

    this.timeSinceLastUpdate += deltaTime;
    if (this.timeSinceLastUpdate >= this.updateTime) {
      this.dirty = true;
    }

    if (this.dirty) {
      this.timeSinceLastUpdate = 0f;
      this.RecalcData();
    }
  }

  public void Refresh() {
    this.dirty = true;
  }

  protected void CityMapSet(MapInstance cityMap) {
    this.affectors.Clear();
    this.AddAffector(cityMap.UpkeepSystem);
    this.AddAffector(cityMap.ProductionSystem);
    this.AddAffector(SystemsManager.Instance.PassiveIncomeSystem);

    this.dirty = true;
  }

  protected void RecalcData() {
    // With no affectors, the old totals and the dirty flag are kept, so a rebuild is tried again
    // on every tick.
    if (this.affectors.Count == 0) {
      return;
    }

    // Fresh inventories keep items from removed affectors from lingering.
    this.RequiredCosts = new AccurateInventory();
    this.Produced = new AccurateInventory();
    this.Assigned = new Inventory();

    foreach (IBalanceAffector affector in this.affectors) {
      this.RequiredCosts.Add(affector.GetRequiredCosts());
      this.Produced.Add(affector.GetProduced());
      this.Assigned.AddInventory(affector.GetAssigned());
    }

    this.dirty = false;
  }
}}

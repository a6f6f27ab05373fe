/*
 * Makes a building a store for exported goods. It accepts every non-global item type that its
 * allow and exclude tags permit, and it can hand the goods out again for transport, sending or
 * cost payment. storageInventory holds the goods and is loaded from saved state. requiredItems
 * tracks demand, and each add or remove path updates both so they stay in step.
 */
using System.Collections.Generic;
using System.Linq;
using Infrastructure;
using RalsaNo.State;
using UnityEngine;

namespace RalsaNo
{
  public class MapObjectComponentExporter : MapObjectComponentWithWindow, IInputInventory, ITotalInventory,
    IStorageComponent, ISelectedWidget, IItemReceivingElement, ITransporterSendComponent
  {
    protected ComponentConfigData configData;
    private Inventory storageInventory;
    private StorageDemandInventory requiredItems;
    public IDemandInventory InputDemand => requiredItems;
    public IReadOnlyInventory InputInventory => null;
    public int InputPriority => 0;
    public IReadOnlyInventory TotalInventory => storageInventory;
    public bool IsConstructionStorage => false;
    public IReadOnlyInventory InventoryToSend => storageInventory;
    public float OrderValue => -1;
    protected MapObjectComponentExporterState State => (MapObjectComponentExporterState) state;

    public MapObjectComponentExporter(MapObjectComponentExporterState state, MapObject obj) : base(state, obj)
    {
      configData = new ComponentConfigData(ComponentConfig);
      // Demand covers every non-global item type that passes the allow and exclude filters.
      // configData has to be built first, because IsPossibleItem reads it.
      requiredItems = new StorageDemandInventory(
        TypesManager.Instance.GetAllEntities<ItemType>().Where(x => !x.IsGlobal && IsPossibleItem(x)));
      // The stored goods are rebuilt from the inventory saved in the state.
      storageInventory = new Inventory(this.State.inventory);
    }

    /// <summary>
    /// Each arrival passes its amount to the demand tracker and adds the items to storage. Every
    /// incoming path goes through here.
    /// </summary>
    public void InputItemsArrived(ItemType item, int amount)
    {
      requiredItems.ItemStored(amount);
      storageInventory.AddItem(item, amount);
    }

    public void AddItemToStorage(ItemType item, int amount)
    {
      InputItemsArrived(item, amount);
    }

    /// <summary>
    /// Rather than reducing by amounts, this sets the demand tracker from a full recount of
    /// storage.
    /// </summary>
    public void RemoveItems(Inventory items)
    {
      storageInventory.RemoveInventory(items);
      requiredItems.SetItemsStored(storageInventory.CountAllItems());
    }

    public bool IsPossibleItem(ItemType item)
    {
      return configData.possibleItems.Contains(item);
    }

    public UiWidgetBase CreateWidget()
    {
      return UiWidgetStorageScript.Create(this);
    }

    /// <summary>
    /// Always accepts the full amount; no capacity or item filter is checked here.
    /// </summary>
    public int TryRecieveItem(ItemType item, int amount)
    {
      InputItemsArrived(item, amount);
      return amount;
    }

    public int TrySendItem(ItemType item, int amount)
    {
      return SendFromOutput(item, amount);
    }

    /// <summary>
    /// Given a list of remaining items, remove the items it can and remove it from the list
    /// </summary>
    public void ReduceCostsPartial(Inventory remainingCosts)
    {
      // The unchanged cost list is kept, because remainingCosts is reduced by what storage holds
      // before storage itself is charged with the original costs. GameUtils.RemoveCosts is called
      // with its final flag set to true.
      var originalCosts = remainingCosts.MakeCopy();
      remainingCosts.RemoveInventory(storageInventory);
      GameUtils.RemoveCosts(storageInventory, originalCosts, true);
    }

    public int RemoveForTransport(ItemType item, int amount)
    {
      return SendFromOutput(item, amount);
    }

    /// <summary>
    /// Storage may hold less than was asked for, so the demand tracker is reduced by the amount
    /// actually removed, and that amount is returned.
    /// </summary>
    private int SendFromOutput(ItemType item, int amount)
    {
      var removedAmount = storageInventory.RemoveItem(item, amount);
      requiredItems.ItemRemoved(removedAmount);
      return removedAmount;
    }

    public class ComponentConfigData : ComponentConfigDataBase
    {
      public HashSet<ItemType> possibleItems;

      /// <summary>
      /// An empty allow set permits all tags, and an empty exclude set excludes none. An item needs
      /// at least one allow tag and no exclude tag; an item tagged with both is dropped.
      /// </summary>
      public ComponentConfigData(ConfigEntity config)
      {
        possibleItems = new HashSet<ItemType>();
        var allow = ConfigUtils.ParseSet(config, ConfigConstants.PropertyAllow);
        var exclude = ConfigUtils.ParseSet(config, ConfigConstants.PropertyExclude);
        foreach (var itemType in TypesManager.Instance.GetAllEntities<ItemType>())
        {
          //Global items cannot be stored
          if (itemType.IsGlobal)
          {
            continue;
          }

          if (allow.Count != 0 && !itemType.HasAnyTag(allow))
          {
            continue;
          }

          if (exclude.Count != 0 && itemType.HasAnyTag(exclude))
          {
            continue;
          }

          possibleItems.Add(itemType);
        }
      }
    }
  }
}

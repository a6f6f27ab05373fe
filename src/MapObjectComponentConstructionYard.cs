/*
 * Lets a construction site take in items as an input inventory. Its demand and its arrival
 * handling are both supplied later by Initialize. Until then it demands nothing, and any items
 * that arrive are logged as an error.
 */
using System;
using Infrastructure;
using RalsaNo.State;
using UnityEngine;

namespace RalsaNo
{
  public class MapObjectComponentConstructionYard : MapObjectComponent, IInputInventory
  {
    public event Action<ItemType, int> onItemsArrived;
    private MapObjectComponentConstructionYardState State => (MapObjectComponentConstructionYardState) state;
    private Inventory demandInventory;
    /// <summary>
    /// While the disable system reports this object as disabled, it demands nothing, whatever
    /// Initialize set.
    /// </summary>
    public IDemandInventory InputDemand => Map.DisableSystem.IsObjectEnabled(MapObject) ? demandInventory : Inventory.EmptyInventory;
    public IReadOnlyInventory InputInventory => null;
    public int InputPriority => 1;

    public MapObjectComponentConstructionYard(MapObjectComponentConstructionYardState state, MapObject obj) :
      base(state, obj)
    {
      // Starts with the empty inventory so that InputDemand is usable before Initialize runs.
      demandInventory = Inventory.EmptyInventory;
    }

    /// <summary>
    /// Calling this again replaces both the demand and the callback, rather than adding to them.
    /// </summary>
    public void Initialize(Inventory demandInventory, Action<ItemType, int> onItemsArrived)
    {
      this.demandInventory = demandInventory;
      this.onItemsArrived = onItemsArrived;
    }

    /// <summary>
    /// Arrivals are forwarded to the callback unchanged. Without a callback, the items are logged
    /// and then dropped.
    /// </summary>
    public void InputItemsArrived(ItemType item, int amount)
    {
      if (onItemsArrived == null)
      {
        Debug.LogException(new LoggedException("Construction yard received items but has no callback"));
        return;
      }
      
      onItemsArrived(item, amount);
    }
  }
}

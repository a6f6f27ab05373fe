/*
 * A map object component that takes items in: it exposes what it demands, what it holds and its
 * input priority, lists its input grid positions, and is told when an amount of an item arrives.
 */
using System.Collections.Generic;
using Infrastructure;

namespace RalsaNo
{
    public interface IInputInventory:IMapObjectComponent
    {
        IDemandInventory InputDemand { get; }
        IReadOnlyInventory InputInventory { get;}
        int InputPriority { get; }
        void InputItemsArrived(ItemType item, int amount);
        IEnumerable<GridPosition> GetInputPositions();
    }
}

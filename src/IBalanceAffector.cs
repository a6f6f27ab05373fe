/*
 * Reports required costs and produced amounts as accurate inventories, and assigned amounts as a
 * plain inventory.
 */
using UnityEngine;

namespace RalsaNo
{
    public interface IBalanceAffector
    {
        AccurateInventory GetRequiredCosts();
        AccurateInventory GetProduced();
        Inventory GetAssigned();
    }
}

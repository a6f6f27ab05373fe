/*
 * Exposes the item type of an object.
 */
using UnityEngine;

namespace RalsaNo
{
    public interface IHasItemType
    {
        ItemType ItemType { get; }
    }
}

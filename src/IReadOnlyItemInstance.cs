/*
 * A read-only item instance with an item type and an amount, plus text slab, icon, update and
 * level icon roles.
 */
using Infrastructure;

namespace RalsaNo
{
    public interface IReadOnlyItemInstance : ITextSlabContent, IIconTextSlabData, IUpdating, IHasItemType, IHasLevelIcon
    {
        int Amount { get; }
    }
}

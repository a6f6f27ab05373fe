/*
 * Tries to receive an amount of an item, returning an int.
 */
namespace RalsaNo
{
    public interface IItemReceivingElement
    {
        int TryRecieveItem(ItemType item, int amount);
    }
}

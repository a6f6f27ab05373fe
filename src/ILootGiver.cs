/*
 * Gives loot from a map entity and exposes a drop chance along with an object tied to that chance.
 */
namespace RalsaNo
{
    public interface ILootGiver
    {
        void GiveLoot(MapEntity mapEntity);
        float DropChance { get; }
        object DropChanceEntity { get; }
    }
}

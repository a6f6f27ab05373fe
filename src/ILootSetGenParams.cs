/*
 * Exposes the loot difficulty used for loot set generation.
 */
namespace RalsaNo
{
    public interface ILootSetGenParams
    {
        int LootDifficulty { get; }
    }
}

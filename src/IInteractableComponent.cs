/*
 * Something the player can act on, with action and performing texts, a perform time, an
 * availability check and the action call itself.
 */
namespace RalsaNo
{
    public interface IInteractableComponent
    {
        string ActionText { get; }
        string PerformingText { get; }
        float PerformTime { get; }

        void PerformAction(MapEntity mapEntity, PlayerCharacter player);
        bool HasInteractionAvailable();
    }
}

/*
 * Exposes a single parameterless DoUpdate call.
 */
namespace RalsaNo
{
    public interface IRequiresUpdate
    {
        void DoUpdate();
    }
}

/*
 * An action performed against the systems manager.
 */
namespace RalsaNo
{
    public interface IScriptPlayAction
    {
        void PerformAction(SystemsManager systemsManager);
    }
}

/*
 * Receives hover enter and hover exit calls.
 */
namespace RalsaNo
{
    public interface IHoverIgnoreBlocking
    {
        void OnHoverEnter();
        void OnHoverExit();
    }
}

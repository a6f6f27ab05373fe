/*
 * Content that can be opened and closed.
 */
namespace RalsaNo
{
    public interface ITwoWindowsContent
    {
        void Open();
        void Close();
    }
}

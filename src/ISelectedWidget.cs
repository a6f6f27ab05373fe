/*
 * Creates a UI widget and gives a float value used to order it.
 */
namespace RalsaNo
{
    public interface ISelectedWidget
    {
        float OrderValue { get; }
        UiWidgetBase CreateWidget();
    }

}

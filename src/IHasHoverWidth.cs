/*
 * Gives the width to use for a hover display.
 */
namespace RalsaNo
{
    public interface IHasHoverWidth
    {
        float HoverWidth { get; }
    }
}

/*
 * Gives a float range value to display.
 */
namespace RalsaNo
{
    public interface IHasRangeDisplay
    {
        float RangeDisplay { get; }
    }
}

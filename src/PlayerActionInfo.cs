/*
 * Carries the cursor world position recorded when an action was activated.
 */
namespace RalsaNo
{
    public class PlayerActionInfo
    {
        public Infrastructure.WorldPosition mousePositionWhenActivated;
    }
}

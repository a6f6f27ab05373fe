/*
 * Three button kinds; Pause is zero, hence the default value.
 */
namespace RalsaNo
{
    public enum SpeedButtonType
    {
        Pause,
        Play,
        Speedup
    }
}

/*
 * A modifier instance that reports whether it is global.
 */
namespace RalsaNo
{
    public interface IModifierInstance
    {
        bool IsGlobal { get; }
    }
}

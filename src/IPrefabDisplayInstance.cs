/*
 * A display instance that also names the prefab it uses.
 */
namespace RalsaNo
{
    public interface IPrefabDisplayInstance:IDisplayInstance
    {
        string PrefabName { get; }
    }
}

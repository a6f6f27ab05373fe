/*
 * Exposes the map entity linked to a clickable map script.
 */
namespace RalsaNo
{
    public interface IClickableMapScript
    {
        IMapEntity MapEntity { get; }
    }
}

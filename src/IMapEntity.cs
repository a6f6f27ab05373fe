using Infrastructure;

namespace RalsaNo
{
    /// <summary>
    /// Exposes the concrete entity behind the interface.
    /// </summary>
    public interface IMapEntity: IGameEntity
    {
        MapEntity ThisMapEntity { get; }
    }
}

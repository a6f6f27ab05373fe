/*
 * A game entity with world and grid positions and distance calculation that exposes its concrete
 * MapEntity.
 */
using Infrastructure;

namespace RalsaNo
{
    public interface IMapEntity: IGameEntity, IHasWorldPosition, IHasGridPosition, IHasDistanceCalc
    {
        MapEntity ThisMapEntity { get; }
    }
}

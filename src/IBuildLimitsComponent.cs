/*
 * Checks whether something may be built at a position and rotation, giving a failure message, and
 * which tiles to show as valid build tiles.
 */
using Infrastructure;

namespace RalsaNo
{
    public interface IBuildLimitsComponent
    {
        bool CanBuild(MapInstance map, WorldPosition position, int rotation, out string failMessage);
        bool IsValidBuildtileForDisplay(MapInstance map, GridPosition pos);
    }
}

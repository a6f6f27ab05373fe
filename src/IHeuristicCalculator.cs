/*
 * Computes an integer heuristic from a source grid position to a destination grid position.
 */
using Infrastructure;

namespace RalsaNo
{
    public interface IHeuristicCalculator
    {
        int GetHeuristic(GridPosStruct source, GridPosStruct dest);
    }
}

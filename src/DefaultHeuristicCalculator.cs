/*
 * Estimates the remaining path cost between two cells with the same diagonal weight the path
 * calculators use for step costs.
 */
using Infrastructure;

namespace RalsaNo
{
    public class DefaultHeuristicCalculator : IHeuristicCalculator
    {
        public int GetHeuristic(GridPosStruct source, GridPosStruct dest)
        {
            return MapUtils.GetDistanceMultiplied(source, dest, DijkstraPathCalculator.DiagonalCost);
        }
    }
}

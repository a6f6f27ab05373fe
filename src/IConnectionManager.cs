/*
 * Gives every connected grid position and the connection directions at each one, and raises events
 * when a position's directions change or a position's connection is removed.
 */
using System;
using System.Collections.Generic;
using Infrastructure;

namespace RalsaNo
{
    public interface IConnectionManager
    {
        IEnumerable<GridPosition> GetAllConnectedPositions();
        ConnectionDirections GetConnectedDirections(GridPosition comp);
        event Action<GridPosition, ConnectionDirections> onConnectionChanged;
        event Action<GridPosition> onConnectionRemoved;
    }
}

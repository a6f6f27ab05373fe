/*
 * A unit component for movement with a maximum velocity, a settable current velocity, a filter for
 * blocked tiles and a move direction.
 */
using Infrastructure;
using UnityEngine;

namespace RalsaNo
{
    public interface IMoveTask: IUnitComponent
    {
        float MaxVelocity { get; }
        Vector2 CurrentVelocity { get; set; }
        EntityFilterType BlockedTilesFilter { get; }
        WorldPosition GetMoveDirection();
    }
}

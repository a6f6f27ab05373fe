/*
 * Exposes the next grid position stored in a map object's construction-direction state. The
 * component holds no other data.
 */
using Infrastructure;
using RalsaNo.State;

namespace RalsaNo
{
  public class MapObjectComponentConstructionDirection : MapObjectComponent, IRemoveAfterInit
  {
    /// <summary>
    /// The value comes from the state on each read, so changes to the state show up here.
    /// </summary>
    public GridPosition NextGrid => State.nextGrid;
    private MapObjComponentConstructionDirectionState State => (MapObjComponentConstructionDirectionState) state;

    public MapObjectComponentConstructionDirection(MapObjComponentConstructionDirectionState state, MapObject obj) :
      base(state, obj)
    {
    }
  }
}

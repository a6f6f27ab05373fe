/*
 * Gives a map object a floor with a configured height, laid over the object's grid positions.
 */
using System.Collections.Generic;
using Infrastructure;
using RalsaNo.State;

namespace RalsaNo
{
  public class MapObjectComponentFloor : MapObjectComponent
  {
    public float FloorHeight { get; protected set; }
    public IEnumerable<GridPosition> GridPositions { get; protected set; }

    private MapObjectComponentFloorState State => (MapObjectComponentFloorState) state;

    public MapObjectComponentFloor(MapObjectComponentFloorState state, MapObject obj) : base(state, obj)
    {
      FloorHeight = ComponentConfig.GetValue<float>(ConfigConstants.PropertyHeight);
      // This stores the object's Positions sequence as it is at construction.
      GridPositions = MapObject.Positions;
    }
  }
}

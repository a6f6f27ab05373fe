/*
 * Provides the base for map-object components that act as conveyor graph nodes. Each subclass
 * gives the grid position of its node.
 */
using Infrastructure;
using RalsaNo.State;

namespace RalsaNo
{
  public abstract class MapObjectComponentGraphNodeBase : MapObjectComponent, IConveyorMoveNode
  {
    public abstract GridPosition NodePosition { get; }

    public MapObjectComponentGraphNodeBase(MapObjectComponentState state, MapObject obj) : base(state, obj)
    {
    }

    /// <summary>
    /// Adds the node position to the base text, which makes nodes easier to tell apart in logs.
    /// </summary>
    public override string ToString()
    {
      return base.ToString() + " : " + (string) NodePosition;
    }
  }
}

/*
 * A conveyor move node tied to a map object and a source or destination grid position.
 */
using Infrastructure;

namespace RalsaNo
{
    public interface IInputOutputGraphNode:IConveyorMoveNode
    {
        GridPosition SrcDstPosition { get; }
        MapObject MapObject { get; }
    }
}

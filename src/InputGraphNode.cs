/*
 * Graph node for an input inventory at a grid position; its node position is the owning object's
 * tile closest to that position.
 */
using Infrastructure;

namespace RalsaNo
{
    public class InputGraphNode : IInputOutputGraphNode, IConveyorMoveNode
    {
        public GridPosition position;
        public IInputInventory input;

        public GridPosition SrcDstPosition => position;
        public MapObject MapObject => input.MapObject;
        public GridPosition NodePosition => MapObject.GetClosestPosition(position);

        public override string ToString()
        {
            return "InputPos " + (string)position;
        }
    }
}

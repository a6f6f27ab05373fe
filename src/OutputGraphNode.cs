/*
 * Graph node for a single output position of an output inventory component.
 */
using Infrastructure;
using UnityEngine;
using UnityEngine.Assertions;

namespace RalsaNo {
    public class OutputGraphNode : IInputOutputGraphNode {
        public GridPosition position;
        public IOutputInventory output;

        public GridPosition SrcDstPosition => position;
        public MapObject MapObject => output.MapObject;
        /// <summary>
        /// The graph position is the owner's cell closest to the output position.
        /// </summary>
        public GridPosition NodePosition => MapObject.GetClosestPosition(position);

        public override string ToString() {
            return "OutputPos " + (string)position;
        }
    }
}

/*
 * Marks a rail tile as a one-way graph node: from the object's rotation plus a configured offset,
 * it derives the tile entered from and the tile exited to.
 */
using Infrastructure;
using RalsaNo.State;

namespace RalsaNo
{
public class MapObjectComponentRailCrossing : MapObjectComponentGraphNodeBase
{
        protected ComponentConfigData config;
        private GridPosition gridPosition;

        public override GridPosition NodePosition { get { return gridPosition; } }
        public GridPosition EnterFromPosition { get; private set; }
        public GridPosition ExitToPosition { get; private set; }
        private MapObjectComponentRailCrossingState State { get { return (MapObjectComponentRailCrossingState) state; } }
        public MapObjectComponentRailCrossing(MapObjectComponentRailCrossingState state, MapObject obj) : base(state, obj)
        {
            config = new ComponentConfigData(ComponentConfig);
        }
 
        public override void InitAfterCaching()
        {
            base.InitAfterCaching();
            gridPosition = MapObject.CenterPosition.ToGridPosition();
            // Adding 4 keeps the sum non-negative for offsets down to -4 before the modulo. For
            // example, rotation 0 with offset -1 gives (0 - 1 + 4) % 4 = 3.
            var direction = ((MapObject.Rotation + config.directionDelta + 4) % 4).RotationToDirection();
            ExitToPosition = gridPosition + direction;
            // The entry tile lies opposite the exit tile, one step back along the same direction.
            EnterFromPosition = gridPosition - direction;
        }

        public class ComponentConfigData : ComponentConfigDataBase
        {
            public int directionDelta;

            public ComponentConfigData(ConfigEntity config)
            {
                directionDelta = config.GetValue<int>("direction");
            }
        }
    }
}

/*
 * Routes items at a rail junction with one entry and three exits (forward, right, left). Per-item
 * rules and a catch-all rule are stored twice: in persisted state as rotations relative to the
 * object, and at runtime as absolute grid directions. Setters update both forms together, and
 * DoesWantToMove checks a destination against the runtime sets.
 */
using System.Collections.Generic;
using System.Linq;
using Infrastructure;
using RalsaNo.State;

namespace RalsaNo
{
    public class MapObjectComponentRailSplitter : MapObjectComponentGraphNodeBase, ISelectedWidget
    {
        protected ComponentConfigData config;
        private GridPosition gridPosition;
        private GridPosition forwardDirection;
        private Dictionary<ItemType, HashSet<GridPosition>> itemDirections;
        private HashSet<GridPosition> catchAllDirections;
        
        public override GridPosition NodePosition { get { return gridPosition; } }
        public GridPosition EnterFromPosition { get; private set; }
        public GridPosition ForwardPosition { get; private set; }
        public GridPosition LeftPosition { get; private set; }
        public GridPosition RightPosition { get; private set; }
        public float OrderValue { get { return 3f; } }

        
        private MapObjectComponentRailSplitterState State { get { return (MapObjectComponentRailSplitterState) state; } }
        
        public MapObjectComponentRailSplitter(MapObjectComponentRailSplitterState state, MapObject obj) : base(state, obj)
        {
            config = new ComponentConfigData(ComponentConfig);

            // Persisted item ids that no longer resolve to an ItemType are dropped, and relative
            // rotations are turned into absolute directions.
            itemDirections = state.itemDirections
                .Where(x => TypesManager.GetByIdWithNull<ItemType>(x.Key) != null)
                .ToDictionary(x => TypesManager.GetByIdWithNull<ItemType>(x.Key), x => x.Value.Select(y=>RotationToDirection(y)).ToHashSet());
            catchAllDirections = state.catchAllDirections.Select(y=>RotationToDirection(y))
                .ToHashSet();
        }

        public override void InitAfterCaching()
        {
            base.InitAfterCaching();
            gridPosition = MapObject.CenterPosition.ToGridPosition();
            // Relative rotation 0 is forward, 1 is right and 3 is left; 2 points back to the
            // entry.
            forwardDirection = RotationToDirection(0);
            ForwardPosition = gridPosition + forwardDirection;
            EnterFromPosition = gridPosition - forwardDirection;
            RightPosition = gridPosition + RotationToDirection(1);
            LeftPosition = gridPosition + RotationToDirection(3);
        }

        public bool DoesWantToMove(ItemType itemType, GridPosition dst)
        {
            // A null item type is always allowed in any direction.
            if (itemType == null)
                return true;
            var dir = dst - NodePosition;
            // An item with its own rule uses only that rule, even if it excludes this direction,
            // and never falls back to the catch-all.
            if (itemDirections.ContainsKey(itemType))
            {
                return itemDirections[itemType].Contains(dir);
            }
            
            return catchAllDirections.Contains(dir);
        }

        public void SetAllowedItem(ItemType item, int rotation, bool val)
        {
            if (val)
            {
                State.itemDirections.GetOrAddNew(item.Id).Add(rotation);
                itemDirections.GetOrAddNew(item).Add(RotationToDirection(rotation));
            }
            else
            {
                // Assumes the runtime dictionary holds the item whenever the persisted one does,
                // since the indexer on the next lines is unguarded.
                var rotSet = State.itemDirections.GetOrDefault(item.Id);
                if (rotSet != null)
                {
                    rotSet.Remove(rotation);
                    itemDirections[item].Remove(RotationToDirection(rotation));
                    // Once an item has no rotations left, its rule is removed in both forms, so
                    // the item falls back to the catch-all.
                    if (rotSet.Count == 0)
                    {
                        State.itemDirections.Remove(item.Id);
                        itemDirections.Remove(item);
                    }
                }
            }
        }

        public void SetCatchAll(int rotation, bool val)
        {
            if (val)
            {
                State.catchAllDirections.Add(rotation);
                catchAllDirections.Add(RotationToDirection(rotation));
            }
            else
            {
                State.catchAllDirections.Remove(rotation);
                catchAllDirections.Remove(RotationToDirection(rotation));
            }
        }
        
        public IEnumerable<ItemType> GetAllowedItems(int rotation)
        {
            var direction = RotationToDirection(rotation);
            return itemDirections.Where(x => x.Value.Contains(direction)).Select(x => x.Key);
        }

        public bool IsCatchAll(int rotation)
        {
            var direction = RotationToDirection(rotation);
            return catchAllDirections.Contains(direction);
        }

        public UiWidgetBase CreateWidget()
        {
            return UiWidgetSplitterScript.Create(this);
        }

        private GridPosition RotationToDirection(int rotation)
        {
            // Adds the relative rotation to the object's rotation, wrapping at 4. For example,
            // object rotation 3 with relative 1 gives 0.
            return ((MapObject.Rotation + rotation) % 4).RotationToDirection();
        }
        
        public class ComponentConfigData : ComponentConfigDataBase
        {
            public ComponentConfigData(ConfigEntity config)
            {
            }
        }
    }
}

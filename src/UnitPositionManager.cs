/*
 * Splits units into player and enemy spatial partitions by their type's IsEnemy flag, so range and
 * grid queries search only one side. The partitions are seeded with the units present at
 * construction. They are kept current through the units manager's add and remove events and each
 * unit's grid-change event.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Infrastructure;


namespace RalsaNo
{
    public class UnitPositionManager
    {
        /// <summary>
        /// The enum value indexes partitionManagers: Player is 0 and Enemy is 1.
        /// </summary>
        public enum UnitOwner { Player, Enemy }
        protected GridSpacePartitionManager<Unit>[] partitionManagers;

        public UnitPositionManager(GridPosition size, UnitsManager unitsManager, int quadSize)
        {
            partitionManagers = new GridSpacePartitionManager<Unit>[2];
            partitionManagers[(int) UnitOwner.Player] = new GridSpacePartitionManager<Unit>(size, quadSize, unitsManager.Objects.Where(x => !x.Type.IsEnemy));
            partitionManagers[(int) UnitOwner.Enemy] = new GridSpacePartitionManager<Unit>(size, quadSize, unitsManager.Objects.Where(x => x.Type.IsEnemy));

            foreach (Unit unit in unitsManager.Units)
                RegisterUnit(unit);

            unitsManager.onObjectAdded += UnitAdded;
            unitsManager.onObjectRemoved += UnitRemoved;
        }

        /// <summary>
        /// When a filter is given, it is passed on to the partition query.
        /// </summary>
        public IEnumerable<Unit> GetUnitsInRange(WorldPosition source, float range, UnitOwner unitOwner, Func<Unit, bool> filter = null) { return partitionManagers[(int) unitOwner].GetObjectsInRange(source, range, filter); }
        public IEnumerable<Unit> GetUnitsInGrid(GridPosStruct gridPos, UnitOwner unitOwner) { return partitionManagers[(int) unitOwner].GetObjectsInPos(gridPos); }
        public IEnumerable<Unit> GetUnitsInGrids(HashSet<GridPosition> gridPositions, UnitOwner unitOwner) { return partitionManagers[(int) unitOwner].GetObjectsInPositions(gridPositions);}
        public void DebugPrint() { partitionManagers[(int) UnitOwner.Player].DebugPrint(); }

        protected void UnitAdded(Unit unit)
        {
            // Added units are inserted into their side's partition and subscribed for moves.
            partitionManagers[unit.Type.IsEnemy ? (int) UnitOwner.Enemy : (int) UnitOwner.Player].AddObject(unit);
            RegisterUnit(unit);
        }

        protected void UnitRemoved(Unit unit) { partitionManagers[unit.Type.IsEnemy ? (int) UnitOwner.Enemy : (int) UnitOwner.Player].RemoveObject(unit); }

        protected void RegisterUnit(Unit unit)
        {
            var pm = partitionManagers[unit.Type.IsEnemy ? (int) UnitOwner.Enemy : (int) UnitOwner.Player];
            // The closure captures the partition chosen here, so moves update the side the unit
            // had when it was registered.
            unit.onGridChanged += x => pm.ObjectMoved(unit);
        }
    }
}

/*
 * Manages the map's units: it builds them from saved unit states and keeps a separate set that
 * mirrors every cached unit. Its UnitPositionManager, with a quad size of 2, is created after the
 * base constructor and reads the units present at that time.
 */
using System.Collections.Generic;
using System.Linq;


namespace RalsaNo
{
    public class UnitsManager : MapEntityManager<Unit>
    {
        public IEnumerable<Unit> Units { get { return Objects.Cast<Unit>(); } }
        public UnitPositionManager UnitPositionManager { get; protected set; }

        protected State.UnitsManagerState State { get { return (State.UnitsManagerState)state; } }
        protected HashSet<Unit> allUnits = new HashSet<Unit>();

        public UnitsManager(State.UnitsManagerState state, MapInstance map) : base(state, map)
        {
            UnitPositionManager = new UnitPositionManager(map.Size, this, 2);
        }

        protected override Unit CreateNewEntity(Infrastructure.GameEntityState objState) { return new Unit((State.UnitState)objState, map); }

        protected override void CacheObjInternal(Unit obj)
        {
            // Base caching runs first, then the unit joins allUnits; uncaching mirrors this order.
            base.CacheObjInternal(obj);
            allUnits.Add(obj);
        }

        protected override void UncacheObjInternal(Unit obj)
        {
            base.UncacheObjInternal(obj);
            allUnits.Remove(obj);
        }
    }
}

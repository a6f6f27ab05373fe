/*
 * Unit component that holds a storage inventory built from its saved state and exposes it
 * read-only as the unit's total inventory.
 */
using Infrastructure;

namespace RalsaNo
{
    public class UnitComponentTransporter : UnitComponent, ITotalInventory
    {
        private Inventory storageInventory;
        public IReadOnlyInventory TotalInventory => this.storageInventory;

        private State.UnitComponentTransporterState State => (State.UnitComponentTransporterState)this.state;

        public UnitComponentTransporter(State.UnitComponentTransporterState state, Unit obj) : base(state, obj)
        {
            // The inventory is built from the state's storage data once, when the component is
            // created.
            this.storageInventory = new Inventory(state.storageInventory);
        }

        uint IMapEntityComponent.EntityId => this.EntityId;
    }
}

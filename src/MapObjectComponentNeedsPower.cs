/*
 * Holds a power-connected flag for an object. The flag starts as true on creation, is not read
 * from the passed state, and changes only through SetConnectedToPower.
 */
using Infrastructure;

namespace RalsaNo
{
    public class MapObjectComponentNeedsPower : MapObjectComponent
    {
        private bool connectedToPower;

        public bool IsConnectedToPower => this.connectedToPower;

        public MapObjectComponentNeedsPower(State.MapObjectComponentNeedsPowerState state, MapObject obj) : base(state, obj)
        {
            this.connectedToPower = true;
        }

        public void SetConnectedToPower(bool connected)
        {
            this.connectedToPower = connected;
        }
    }
}

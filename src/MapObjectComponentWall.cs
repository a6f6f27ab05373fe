/*
 * Marks a map object as a wall and adds no behaviour beyond its base component.
 */
using RalsaNo.State;

namespace RalsaNo
{
    public class MapObjectComponentWall : MapObjectComponent
    {
        public MapObjectComponentWall(MapObjectComponentWallState state, MapObject obj) : base(state, obj)
        {
        }
    }
}

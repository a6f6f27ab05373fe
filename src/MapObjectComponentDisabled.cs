/*
 * A map-object component with no state, used to mark an object as disabled.
 */
namespace RalsaNo
{
  public class MapObjectComponentDisabled : MapObjectComponent
  {
    public MapObjectComponentDisabled(MapObject obj) : base(null, obj)
    {
    }
  }
}

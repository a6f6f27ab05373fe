/*
 * Attaches warning data to a map object. The component is created without a saved state and only
 * stores the data it is given.
 */
namespace RalsaNo
{
    public class MapObjectComponentWarning : MapObjectComponent
    {
        public MapObjectWarningData WarningData { get; protected set; }

        public MapObjectComponentWarning(MapObject obj, MapObjectWarningData warningData) : base(null, obj)
        {
            this.WarningData = warningData;
        }
    }
}

/*
 * Makes a map object hide one configured tag over its grid positions. The tag is read from the
 * component config, and the positions are taken from the object at construction.
 */
using System.Collections.Generic;
using Infrastructure;
using RalsaNo.State;

namespace RalsaNo
{
    public class MapObjectComponentHidesTags : MapObjectComponent
    {
        protected ComponentConfigData configData;
        public IEnumerable<GridPosition> GridPositions { get; protected set; }
        public string Tag => configData.tag;
        private MapObjectComponentHidesTagsState State => (MapObjectComponentHidesTagsState)state;

        public MapObjectComponentHidesTags(MapObjectComponentHidesTagsState state, MapObject obj) : base(state, obj)
        {
            // Positions are captured once here; later changes to the object are not read again.
            GridPositions = MapObject.Positions;
            configData = new ComponentConfigData(ComponentConfig);
        }

        public class ComponentConfigData : ComponentConfigDataBase
        {
            public string tag;

            public ComponentConfigData(ConfigEntity config)
            {
                // The tag is read with GetValue rather than with a default, so the config is
                // expected to supply it.
                tag = config.GetValue<string>(ConfigConstants.PropertyTag);
            }
        }
    }
}

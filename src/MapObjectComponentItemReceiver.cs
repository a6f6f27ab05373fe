/*
 * Reads a set of receiver tags from the component config at construction and exposes it through
 * ReceiverTags. The component keeps no other data and takes nothing from its saved state.
 */
using System.Collections.Generic;
using Infrastructure;

namespace RalsaNo
{
    public class MapObjectComponentItemReceiver : MapObjectComponent
    {
        protected ComponentConfigData configData;

        public HashSet<string> ReceiverTags => this.configData.receiverTags;

        private State.MapObjectComponentItemReceiverState State => (State.MapObjectComponentItemReceiverState) state;

        public MapObjectComponentItemReceiver(State.MapObjectComponentItemReceiverState state, MapObject obj) : base(state, obj)
        {
            configData = new ComponentConfigData(ComponentConfig);
        }

        #region ComponentConfigData

        public class ComponentConfigData : ComponentConfigDataBase
        {
            public HashSet<string> receiverTags;

            public ComponentConfigData(ConfigEntity config)
            {
                this.receiverTags = config.ParseSet(ConfigConstants.PropertyReceiverTags);
            }
        }

        #endregion
    }
}

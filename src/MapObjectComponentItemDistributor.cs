/*
 * Input component that passes arriving items and demand queries on to callbacks supplied by
 * another system. Initialize must be called before use, because it stores the demand function and
 * the arrival handler. Until then, demand reads as empty and arriving items are discarded with a
 * logged exception. Range and receiver tags are read from config once, at construction.
 */
using System;
using System.Collections.Generic;
using Infrastructure;
using UnityEngine;

namespace RalsaNo
{
    public class MapObjectComponentItemDistributor : MapObjectComponent, IInputInventory
    {

        public event Action<MapObjectComponentItemDistributor, ItemType, int> onItemsArrived;

        protected ComponentConfigData configData;
        
        private Func<MapObjectComponentItemDistributor, IDemandInventory> getDemandInventory;


        public float Range => this.configData.range;
        public HashSet<string> ReceiverTags => this.configData.receiverTags;
        public IDemandInventory InputDemand
        {
            get
            {
                // A disabled object reports empty demand, so nothing is requested for it. This
                // check runs before the missing-getter check, so a disabled distributor never logs
                // that error.
                if (!Map.DisableSystem.IsObjectEnabled(MapObject))
                {
                    return Inventory.EmptyInventory;
                }

                if (getDemandInventory == null)
                {
                    Debug.LogException(new LoggedException("Distributor has no demand inventory getter"));
                    return Inventory.EmptyInventory;
                }
                return getDemandInventory(this);}
        }

        public IReadOnlyInventory InputInventory => null;
        public int InputPriority => 1;


        private State.MapObjectComponentItemDistributorState State => (State.MapObjectComponentItemDistributorState) state;

        public MapObjectComponentItemDistributor(State.MapObjectComponentItemDistributorState state, MapObject obj) : base(state, obj)
        {
            configData = new ComponentConfigData(ComponentConfig);
        }

        public void Initialize(Func<MapObjectComponentItemDistributor, IDemandInventory> getDemandInventory, Action<MapObjectComponentItemDistributor, ItemType, int> onItemsArrived)
        {
            this.getDemandInventory = getDemandInventory;
            // Assigning the event field directly replaces any handlers added earlier, leaving only
            // the one passed here.
            this.onItemsArrived = onItemsArrived;
        }

        public void InputItemsArrived(ItemType item, int amount)
        {
            // Items arriving before Initialize are not stored anywhere; they are only logged and
            // dropped.
            if (this.onItemsArrived == null)
            {
                Debug.LogException(new LoggedException("Distributor received items but has no callback"));
                return;
            }
            this.onItemsArrived(this, item, amount);
        }

        #region ComponentConfigData

        public class ComponentConfigData : ComponentConfigDataBase
        {
            public float range;
            public HashSet<string> receiverTags;

            public ComponentConfigData(ConfigEntity config)
            {
                range = config.GetValue<float>(ConfigConstants.PropertyRange);
                this.receiverTags = config.ParseSet(ConfigConstants.PropertyReceiverTags);
            }
        }

        #endregion

    }
}

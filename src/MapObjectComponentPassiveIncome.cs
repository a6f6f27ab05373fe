/*
 * Passive-income component that tracks which item types the object accepts and keeps a running
 * progress total per item in saved state. When the same object has an importer, InitAfterCaching
 * copies the importer's allowed items and subscribes to its changes, so the accepted set follows
 * the importer from then on. Every change to the accepted set is passed on through
 * onAcceptedItemChanged.
 */
using System;
using System.Collections.Generic;
using Infrastructure;
using RalsaNo.State;

namespace RalsaNo
{
    public class MapObjectComponentPassiveIncome : MapObjectComponentWithWindow, ISelectedWidget
    {
        public event Action<MapObjectComponentPassiveIncome, ItemType, bool> onAcceptedItemChanged;

        protected ComponentConfigData configData;
        public HashSet<ItemType> AcceptedItems { get; private set; }
        public float OrderValue => 3f;
        public int IncomePriority => configData.IncomePriority;
        public bool IsFallback => configData.IsFallback;

        protected new State.MapObjectComponentPassiveIncomeState State => (State.MapObjectComponentPassiveIncomeState) state;

        public MapObjectComponentPassiveIncome(State.MapObjectComponentPassiveIncomeState state, MapObject obj) : base(state, obj)
        {
            this.configData = new ComponentConfigData(this.ComponentConfig);
            this.AcceptedItems = new HashSet<ItemType>();
        }
        
        public override void InitAfterCaching()
        {
            var importer = MapObject.GetComponentOfType<MapObjectComponentImporter>();
            if (importer != null)
            {
                foreach (var item in importer.AllowedItems)
                {
                    SetAcceptedItem(item, true);
                }
                // The subscription is added after the initial copy, so items already allowed are
                // taken over once and later changes arrive through AllowedItemChanged.
                importer.onAllowedItemChanged += AllowedItemChanged;
            }

            base.InitAfterCaching();
        }

        public UiWidgetBase CreateWidget()
        {
            // No widget is shown, and callers get null, when the passive-income system lists
            // nothing produced by this component.
            if (SystemsManager.Instance.PassiveIncomeSystem.GetProducedByObj(this).values.Count == 0)
            {
                return null;
            }

            return UiWidgetPassiveIncome.Create(this);
        }

        public float AddItemProgress(ItemType item, float progress)
        {
            // Adds to the stored total and returns the new total. A missing entry starts at 0, so
            // adding 0.4 and then 0.3 returns 0.4 and then 0.7.
            return this.State.itemProgress[item.Id] = this.State.itemProgress.GetOrDefault(item.Id, 0.0f) + progress;
        }
        
        public void SetAcceptedItem(ItemType item, bool accept)
        {
            if (accept)
            {
                AcceptedItems.Add(item);
            }
            else
            {
                AcceptedItems.Remove(item);
                // Progress is discarded together with the item, so accepting it again later starts
                // from 0.
                State.itemProgress.Remove(item.Id);
            }
            onAcceptedItemChanged?.Invoke(this, item, accept);
        }

        private void AllowedItemChanged(MapObjectComponentImporter importer, ItemType item, bool allow)
        {
            SetAcceptedItem(item, allow);
        }
        
       
        #region ComponentConfigData

        public class ComponentConfigData : ComponentConfigDataBase
        {
            public int IncomePriority { get; private set; }
            public bool IsFallback { get; private set; }

            public ComponentConfigData(ConfigEntity config)
            {
                IncomePriority = config.GetValueOrDefault("income-priority", 0);
                IsFallback = config.GetValueOrDefault<bool>("is-fallback", false);
            }

        }
        #endregion
    }
}

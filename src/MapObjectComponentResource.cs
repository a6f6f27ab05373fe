/*
 * Holds a finite deposit of one resource item on a map object, with an amount rolled once and then
 * kept in state. The count is reduced one at a time or raised by AddResources, while the start
 * amount is kept as the maximum for display. It also lists "gathering" constructions that fit this
 * object's position and rotation, which decides whether an interaction is offered.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Infrastructure;
using RalsaNo.State;
using UnityEngine;

namespace RalsaNo
{
public class MapObjectComponentResource : MapObjectComponentWithWindow, ISelectedWidget
    {
        protected ComponentConfigData configData;
        public ItemType Resource { get { return configData.resourceType; } }
        public MapObjectType Gatherable { get { return configData.gatherableType; } }
        public int Remaining { get { return State.count; } }
        public int Max { get { return State.startAmount; } }
        public bool ShowResourceWidget { get { return configData.showResourceWidget; } }
        public string DepletedIcon { get { return configData.depletedIcon; } }
        public float OrderValue { get { return 3f; } }

        private MapObjectComponentResourceState State { get { return (MapObjectComponentResourceState) state; } }

        public MapObjectComponentResource(MapObjectComponentResourceState state, MapObject obj) : base(state, obj)
        {
            configData = new ComponentConfigData(ComponentConfig);
            // A negative count means no amount has been rolled yet. Random.Range with ints
            // excludes its upper bound, so the +1 makes maxAmount reachable, and the
            // "resourceamount" modifiers are applied before random rounding.
            if (State.count < 0)
            {
                State.count = (StatModifiersManager.Instance.ApplyModifiers(UnityEngine.Random.Range(configData.minAmount, configData.maxAmount + 1), obj,
                    "resourceamount", obj.Type.ModifierSpecifiers)).RoundToRandomInt();
            }

            // The start amount is set once from the rolled count and is reported as Max;
            // AddResources can push Remaining above it.
            if (this.State.startAmount <= 0)
            {
                this.State.startAmount = this.State.count;
            }
        }

        public void ReduceCount()
        {
            // The count stops at zero.
            if (State.count > 0)
            {
                State.count--;
            }
        }
        
        public UiWidgetBase CreateWidget()
        {
            // Returns null instead of a widget when the config hides it.
            if (!ShowResourceWidget)
            {
                return null;
            }
            return UiWidgetResourceScript.Create(this);
        }

        public IEnumerable<ConstructionType> GetBuildOptions()
        {
            // Only gathering constructions that meet build limits at this object's position and
            // rotation are listed.
            return TypesManager.GetByKeyWithNull<ConstructionCategoryType>("gathering").GetAllOptions()
                .Where(x => SystemsManager.Instance.BuildManager.IsMatchBuildLimits(x, MapObject.MapInstance, MapObject.CenterPosition, MapObject.Rotation, false, out _));
        }

        public override bool HasInteractionAvailable()
        {
            return !GetBuildOptions().Where(x => SystemsManager.Instance.BuildManager.IsConstructionAvailable(x)).IsEmpty();
        }

        public void AddResources(int amount)
        {
            State.count += amount;
        }

        public class ComponentConfigData : ComponentConfigDataBase
        {
            public ItemType resourceType;
            public int minAmount;
            public int maxAmount;
            public bool showResourceWidget;
            public string depletedIcon;

            public MapObjectType gatherableType;

            public RangeValue gatherableAmount;
            
            public ComponentConfigData(ConfigEntity config)
            {
                resourceType = config.GetValue<ItemType>(ConfigConstants.PropertyMapResource);
                minAmount = config.GetValue<int>(ConfigConstants.PropertyMinimum);
                maxAmount = config.GetValue<int>(ConfigConstants.PropertyMaximum);
                // Defaults: the widget is shown, the depleted icon has its own default key, the
                // gatherable type is null and the gatherable amount is a RangeValue of 1.
                showResourceWidget = config.GetValueOrDefault("show-widget", true);
                depletedIcon = config.GetValueOrDefault("depleted-icon", "minimap_resource-depleted");

                gatherableType = config.GetValueOrDefault<MapObjectType>("gatherable", null);
                gatherableAmount = config.GetValueOrDefault<RangeValue>("gatherableamount", new RangeValue(1));
            }
        }
    }
}

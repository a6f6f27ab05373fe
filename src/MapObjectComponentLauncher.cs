/*
 * Launch component whose carry weight and fuel cost are read once from config and exposed as
 * CarryWeightBase and TakeoffCosts. Selecting the object opens the launch widget. The config data
 * also adds a hover section showing both values.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using Infrastructure;
using RalsaNo.State;

namespace RalsaNo
{
    public class MapObjectComponentLauncher : MapObjectComponentWithWindow, ISelectedWidget
    {

        protected ComponentConfigData configData;
        public float OrderValue => 14f;

        public float CarryWeightBase => configData.carryWeight;
        public int TakeoffCosts => configData.costs;

        private State.MapObjectComponentLauncherState State => (State.MapObjectComponentLauncherState) state;

        public MapObjectComponentLauncher(State.MapObjectComponentLauncherState state, MapObject obj) : base(state, obj)
        {
            configData = new ComponentConfigData(ComponentConfig);
        }

        public UiWidgetBase CreateWidget()
        {
            return UiWidgetLaunchCityScript.Create(this);
        }

        #region ComponentConfigData

        public class ComponentConfigData : ComponentConfigDataBase
        {
            public int costs;
            public float carryWeight;

            public ComponentConfigData(ConfigEntity config)
            {
                // Both values use GetValue with no fallback, unlike the optional settings read
                // with GetValueOrDefault elsewhere.
                costs = config.GetValue<int>("fuel-costs");
                carryWeight = config.GetValue<float>("carry-weight");
            }

            public override void AddDisplayBuilderData(List<DisplayBuilderWidgetData> displayData)
            {
                displayData.AddSubtitle(TextUtils.GetText("widgets.launch.hover-title"));

                // Weight and fuel cost each go on their own line of a single text block, which
                // sits under the subtitle added just above.
                var flavorStringBuilder = new MyStringBuilder();
                flavorStringBuilder.AddTextNextLine(TextUtils.GetText("widgets.launch.weight", carryWeight));
                flavorStringBuilder.AddTextNextLine(TextUtils.GetText("widgets.launch.fuel-cost", costs));

                displayData.AddText(flavorStringBuilder.ToString());
            }
        }

        #endregion
    }
}

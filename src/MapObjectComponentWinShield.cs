/*
 * Tracks a win shield's charge progress, which runs from 0 up to 1, and exposes raid intervals
 * read from config. AdvanceProgress adds each time step scaled by the configured charge time, and
 * the widget created by CreateWidget presents the shield.
 */
using Infrastructure;

namespace RalsaNo
{
    public class MapObjectComponentWinShield : MapObjectComponent, ISelectedWidget
    {
        public class ComponentConfigData : ComponentConfigDataBase
        {
            public float chargeTime;
            public Infrastructure.RangeValue raidInterval;
            public Infrastructure.RangeValue firstRaidInterval;

            public ComponentConfigData(Infrastructure.ConfigEntity config)
            {
                // charge-time is required. raid-interval defaults to null, and first-raid-interval
                // falls back to raid-interval when it is absent.
                this.chargeTime = config.GetValue<float>("charge-time");
                this.raidInterval = config.GetValueOrDefault<RangeValue>("raid-interval", null);
                this.firstRaidInterval = config.GetValueOrDefault<RangeValue>("first-raid-interval", this.raidInterval);
            }
        }

        protected ComponentConfigData configData;

        public float OrderValue => 13f;

        public float Progress => State.progress;

        public RangeValue RaidInterval => configData.raidInterval;
        public RangeValue FirstRaidInterval => configData.firstRaidInterval;

        protected new RalsaNo.State.MapObjectComponentWinShieldState State
        {
            get { return (RalsaNo.State.MapObjectComponentWinShieldState)state; }
        }

        public MapObjectComponentWinShield(RalsaNo.State.MapObjectComponentWinShieldState state, MapObject obj) : base(state, obj)
        {
            this.configData = new ComponentConfigData(ComponentConfig);
        }

        public void AdvanceProgress(float deltaTime)
        {
            // chargeTime counts cycles, so it is multiplied by the cycle length. For example,
            // chargeTime 2 with 60-second cycles takes 120 seconds to fill, and a deltaTime of 30
            // adds 0.25.
            State.progress += deltaTime / (configData.chargeTime * GameConfig.CycleTimeInSeconds);
            // Progress is clamped so it never reports more than full charge.
            if (State.progress > 1f)
            {
                State.progress = 1f;
            }
        }

        public UiWidgetBase CreateWidget() => UiWidgetShieldWinScript.Create(this);
    }
}

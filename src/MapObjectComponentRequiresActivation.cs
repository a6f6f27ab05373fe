/*
 * Gates a map object behind an activation step: upfront costs are paid, then a countdown runs
 * while upkeep and workers are charged. The status moves from NotStarted to Ongoing to Activated,
 * or straight to Activated when there is no upkeep; no code in this class sets Failed or NA.
 * Upkeep is pushed to the object's MapObjectComponentUpkeep when activation starts, reapplied
 * after loading if still ongoing, and cleared when the countdown ends.
 */
using UnityEngine;
using Infrastructure;
using RalsaNo;
using RalsaNo.State;

namespace RalsaNo
{
    public class MapObjectComponentRequiresActivation : MapObjectComponentWithWindow, ISelectedWidget, IComponentWithSimulate
    {
        protected ComponentConfigData configData;

        public enum ActivationStatus
        {
            NotStarted,
            Ongoing,
            Activated,
            Failed,
            NA,
        }
        
        public float OrderValue => 0;

        public ActivationStatus Status => State.activationStatus;
        public Inventory UpfrontCosts { get; }
        public AccurateInventory ActivationProcessUpkeep { get; private set; }
        public int ActivationProcessWorkers { get; private set; }
        /// <summary>
        /// Progress is 1 minus remaining over original time. For example, 10 left of 40 gives 0.75.
        /// </summary>
        public float ActivationProgressPercent => Status != ActivationStatus.Ongoing ? 0 : 1 - State.timeToActivate / State.origTimeToActivate;
        public float RemainingTimeToActivate => Status != ActivationStatus.Ongoing ? 0 : State.timeToActivate;
        public float RemainingTimeToActivateOrig => State.origTimeToActivate;
        
        private MapObjectComponentRequiresActivationState State { get { return (MapObjectComponentRequiresActivationState) state; } }
        protected bool RequiresPower => State.requiresPower;

        public MapObjectComponentRequiresActivation(MapObjectComponentRequiresActivationState state, MapObject obj) : base(state, obj)
        {
            configData = new ComponentConfigData(ComponentConfig);
            UpfrontCosts = new Inventory(state.upfrontCosts);
            // With empty persisted upfront costs, the costs and upkeep are taken from the
            // config.test entries, along with 5 workers and a time of 40.
            if (UpfrontCosts.IsEmpty())
            {
                UpfrontCosts.AddInventory(GameUtils.ParseInventory(GameConfig.Config.GetValue<ConfigEntity>("config.test-upfront-costs")));
                State.upkeep = GameConfig.Config.GetValue<ConfigEntity>("config.test-ongoing-costs").ParseDictionary<float>();
                State.workers = 5;
                state.timeToActivate = 40;
                state.origTimeToActivate = 40;
            }
            ActivationProcessUpkeep = State.upkeep == null ? null : AccurateInventory.FromDict(state.upkeep);
            ActivationProcessWorkers = State.workers;
        }

        public override void InitAfterCaching()
        {
            base.InitAfterCaching();
            // Upkeep is not persisted in the upkeep component here, so an activation that was
            // already ongoing re-applies it after load.
            if (Status == ActivationStatus.Ongoing)
            {
                SetActivationUpkeep(ActivationProcessUpkeep, ActivationProcessWorkers);
            }
        }

        public void PayUpfrontCostsAndStartActivation()
        {
            // Nothing changes if the costs cannot be removed.
            if (!GameUtils.RemoveCostsOrShowError(UpfrontCosts, true))
            {
                return;
            }

            // With no upkeep defined, activation completes at once with no countdown.
            if (ActivationProcessUpkeep != null)
            {
                State.activationStatus = ActivationStatus.Ongoing;
                SetActivationUpkeep(ActivationProcessUpkeep, ActivationProcessWorkers);
            }
            else
            {
                State.activationStatus = ActivationStatus.Activated;
            }
        }
        
        public void Simulate(float deltaTime, float unscaledTime)
        {
            if (Status != ActivationStatus.Ongoing)
                return;

            // The countdown pauses while the object is disabled.
            if (Map.DisableSystem.IsObjectEnabled(MapObject))
            {
                State.timeToActivate -= deltaTime;
                if (State.timeToActivate <= 0)
                {
                    State.activationStatus = ActivationStatus.Activated;
                    // Finishing replaces the upkeep with empty costs and zero workers.
                    SetActivationUpkeep(new AccurateInventory(), 0);
                }
            }
        }

        public UiWidgetBase CreateWidget()
        {
            return UiWidgetRequiresActivation.Create(this);
        }
        
        public bool CanActivatePowerSupply()
        {
            return !RequiresPower || MapObject.IsConnectedToPower();
        }

        private void SetActivationUpkeep(AccurateInventory upkeep, int workers)
        {
            // Workers are charged as a "worker" item only when the count is positive; the object
            // must have an upkeep component.
            upkeep ??= new AccurateInventory();
            var workerInv = new Inventory();
            if (workers > 0)
                workerInv.AddItem("worker", workers);
            MapObject.GetComponentOfType<MapObjectComponentUpkeep>().SetNewCosts(upkeep, workerInv);
        }
        
        uint IMapEntityComponent.EntityId => EntityId;

        public class ComponentConfigData : ComponentConfigDataBase
        {
            public ComponentConfigData(ConfigEntity config)
            {
            }
        }
    }
}

/*
 * Central event hub on a lazily created Unity object. Each event has a Dispatch method that
 * publishers call and that does nothing when no handler is attached. Handlers run synchronously in
 * subscription order before Dispatch returns, and an exception from one stops the rest and reaches
 * the caller. The events hold references to their subscribers until they unsubscribe.
 */
using Infrastructure;
using System;
using UnityEngine;

namespace RalsaNo
{
    public class PubsubManager : MonoBehaviour
    {
        private static PubsubManager _instance;

        /// <summary>
        /// Returns null rather than creating an object, so code can check for the hub without
        /// spawning one.
        /// </summary>
        public static PubsubManager InstanceWithoutCreate
        {
            get { return _instance; }
        }

        public static PubsubManager Instance
        {
            get
            {
                // Unity's overloaded null check is also true for a destroyed instance, so in that
                // case a new object with no subscribers is created.
                if (_instance == null)
                {
                    Debug.Log("Instantiating Pubsub");
                    _instance = new GameObject("PubSub").AddComponent<PubsubManager>();
                }
                return _instance;
            }
        }

        public event Action<MapInstance> cityMapSet;
        /// <summary>
        /// MapManager passes this method as the callback when it builds the city map instance.
        /// </summary>
        public void DispatchCityMapSet(MapInstance cityMap)
        {
            if (cityMapSet != null)
                cityMapSet(cityMap);
        }

        public event Action<PlayerCharacter> playerCharacterSet;
        public void DispatchPlayerCharacterSet(PlayerCharacter playerCharacter)
        {
            playerCharacterSet?.Invoke(playerCharacter);
        }

        public event Action<Unit> onPlayerUnitSet;
        public void DispatchPlayerUnitSet(Unit playerUnit)
        {
            onPlayerUnitSet?.Invoke(playerUnit);
        }

        /// <summary>
        /// Carries the scaled delta first and the unscaled time second.
        /// </summary>
        public event Action<float, float> timePassed;
        public void DispatchTimePassed(float deltaTime, float unscaledTime)
        {
            if (timePassed != null)
                timePassed(deltaTime, unscaledTime);
        }

        public event Action<int> cycleChanged;
        public void DispatchCycleChanged(int newCycle)
        {
            cycleChanged?.Invoke(newCycle);
        }

        /// <summary>
        /// The array is passed on as given, so subscribers share it with the caller.
        /// </summary>
        public event Action<Unit[]> unitsSelected;
        public void DispatchUnitsSelected(Unit[] units)
        {
            if (unitsSelected != null)
                unitsSelected(units);
        }

        /// <summary>
        /// MapManager raises this only when it builds a new view, not when it destroys the view for
        /// a null map.
        /// </summary>
        public event Action<MapInstance> displayMapChanged;
        public void DispatchDisplayMapChanged(MapInstance map)
        {
            if (displayMapChanged != null)
                displayMapChanged(map);
        }

        /// <summary>
        /// MapManager subscribes in its constructor to forward this to the city map before a save.
        /// </summary>
        public event Action onBeforeSavingGame;
        public void DispatchBeforeSavingGame()
        {
            onBeforeSavingGame?.Invoke();
        }

        public event Action<ConstructionType, MapObject> onConstructionDone;
        public void DispatchConstructionDone(ConstructionType construction, MapObject obj)
        {
            onConstructionDone?.Invoke(construction, obj);
        }

        public event Action onConstructionTypeChanged;
        public void DispatchConstructionTypeChanged()
        {
            onConstructionTypeChanged?.Invoke();
        }

        public event Action onGameLoaded;
        public void DispatchOnGameLoaded()
        {
            onGameLoaded?.Invoke();
        }

        public event Action<CraftingType, int> onItemCrafted;
        public void DispatchOnItemCrafted(CraftingType craft, int amount)
        {
            onItemCrafted?.Invoke(craft, amount);
        }

        public event Action<int> onBlockerMapChanged;
        public void DispatchBlockerMapChanged(int mapId)
        {
            onBlockerMapChanged?.Invoke(mapId);
        }

        /// <summary>
        /// The bool tells whether the upgrade was added or removed, so both cases share one event.
        /// </summary>
        public event Action<MapObject, BuildingUpgradeType, bool> onBuildingUpgradeChanged;
        public void DispatchBuidlingUpgradeChanged(MapObject obj, BuildingUpgradeType upgrade, bool added)
        {
            onBuildingUpgradeChanged?.Invoke(obj, upgrade, added);
        }

        public event Action<MapObject, ItemComponentBuildingModule> onBuildingModuleChanged;
        public void DispatchBuildingModuleChanged(MapObject obj, ItemComponentBuildingModule module)
        {
            onBuildingModuleChanged?.Invoke(obj, module);
        }

        public event Action<MapObject, MapObjectComponentProduction> onProductionChanged;
        /// <summary>
        /// The component defaults to null, so subscribers must handle a missing production
        /// component.
        /// </summary>
        public void DispatchProductionChanged(MapObject obj, MapObjectComponentProduction prod = null)
        {
            onProductionChanged?.Invoke(obj, prod);
        }

        public event Action<MapObject, MapObjectComponentProduction> onAssignedChanged;
        public void DispatchAssignedChanged(MapObject obj, MapObjectComponentProduction prod)
        {
            onAssignedChanged?.Invoke(obj, prod);
        }

        public event Action onBalanceDirty;
        public void DispatchBalanceDirty()
        {
            onBalanceDirty?.Invoke();
        }

        public event Action<ResearchType> onResearchComplete;
        public void DispatchResearchComplete(ResearchType research)
        {
            onResearchComplete?.Invoke(research);
        }

        public event Action onKeyBindingChanged;
        public void DispatchKeyBindingChanged()
        {
            onKeyBindingChanged?.Invoke();
        }

        public event Action<MapEntityComponentAttackable> onTargetHit;
        public void DispatchTargetHit(MapEntityComponentAttackable target)
        {
            onTargetHit?.Invoke(target);
        }

        public event Action<ItemComponentWeapon> onPlayerAttack;
        public void DispatchOnPlayerAttack(ItemComponentWeapon wpn)
        {
            onPlayerAttack?.Invoke(wpn);
        }

        public event Action<Unit, bool> onUnitVisibleStatusChanged;
        public void DispatchUnitVisibleStatusChanged(Unit unit, bool isVisible)
        {
            onUnitVisibleStatusChanged?.Invoke(unit, isVisible);
        }

        /// <summary>
        /// Both the previous and the new grid positions are passed, so listeners can update
        /// per-tile data from the event alone.
        /// </summary>
        public event Action<Unit, GridPosition, GridPosition> onUnitGridChanged;
        public void DispatchUnitGridChanged(Unit unit, GridPosition oldPos, GridPosition newPos)
        {
            onUnitGridChanged?.Invoke(unit, oldPos, newPos);
        }

        public event Action onRaidStarted;
        /// <summary>
        /// Start and end are separate events, so listeners that track a raid need both.
        /// </summary>
        public event Action onRaidEnded;
        public void DispatchRaidStarted()
        {
            onRaidStarted?.Invoke();
        }
        public void DispatchRaidEnded()
        {
            onRaidEnded?.Invoke();
        }

        /// <summary>
        /// Takes no arguments, so listeners that need the unit must have kept it, for example from
        /// onPlayerUnitSet.
        /// </summary>
        public event Action onPlayerUnitDestroyed;
        public void DispatchPlayerUnitDestroyed()
        {
            onPlayerUnitDestroyed?.Invoke();
        }
    }
}

/*
 * Debris left on the map in place of a destroyed player building, remembering what is needed to
 * put that building back. CreateDebrisForDestroyedObject records the construction, owned upgrades,
 * current production recipe and transport slots into a new debris object. Rebuild later builds
 * that construction at the same position and rotation, removes the debris, and replays the saved
 * upgrades, recipe and slots onto the new object. GetModifiedCosts returns the total price of that
 * rebuild.
 */
using System.Collections.Generic;
using Infrastructure;
using RalsaNo.State;
using UnityEngine.UI;
using System.Linq;
using TMPro;

namespace RalsaNo
{
    public class MapObjectComponentPlayerDebris : MapObjectComponentWithWindow, ISelectedWidget
    {
        public ConstructionType Construction { get; private set; }

        protected ComponentConfigData config;
        public float OrderValue => 1f;

        private State.MapObjectComponentPlayerDebrisState State => (State.MapObjectComponentPlayerDebrisState) state;

        public MapObjectComponentPlayerDebris(State.MapObjectComponentPlayerDebrisState state, MapObject obj) : base(state,obj)
        {
            config = new ComponentConfigData(ComponentConfig);

            Construction = TypesManager.GetByIdWithNull<ConstructionType>(state.constructionId);
        }

        public UiWidgetBase CreateWidget()
        {
            return UiWidgetPlayerDebris.Create(this);
        }

        public Inventory GetModifiedCosts()
        {
            // Working on a copy leaves the construction's own cost inventory untouched while
            // upgrade costs are added. Each upgrade's cost is computed against the construction's
            // constructed object type.
            var costs = Construction.GetModifiedCosts().MakeCopy();
            foreach (var upgrade in State.upgradeIds.Select(x => TypesManager.GetByIdWithNull<BuildingUpgradeType>(x)))
            {
                costs.AddInventory(upgrade.GetModifiedCosts(Construction.ConstructedObject));
            }

            return costs;
        }

        public MapObject Rebuild()
        {
            // The building is placed at the debris' centre and rotation with build rules ignored.
            // If the result is null, the debris stays on the map and null is returned.
            MapObject obj = SystemsManager.Instance.BuildManager.BuildObject(
                Construction,
                MapObject.MapInstance,
                MapObject.CenterPosition,
                MapObject.Rotation, true, ignoreBuildRules: true);
            
            if (obj != null)
            {
                // The debris is removed only once the new object exists. From here on, the saved
                // upgrades, recipe and slots are applied to obj, not to this component's own
                // MapObject.
                MapObject.MapInstance.RemoveMapObject(MapObject);

                foreach (var upgradeId in State.upgradeIds)
                {
                    var upgrade = TypesManager.GetByIdWithNull<BuildingUpgradeType>(upgradeId);
                    MapObject.MapInstance.UpgradesManager.PurchaseUpgrade(upgrade, obj);
                }

                // Only non-negative recipe ids are restored, and only when the rebuilt object has
                // a production component.
                if (State.productionRecipeId >= 0)
                {
                    var prodComp = obj.GetComponentOfType<MapObjectComponentProduction>();
                    if (prodComp != null)
                    {
                        obj.MapInstance.ProductionSystem.SetNewProduction(prodComp,
                            TypesManager.GetByIdWithNull<ProductionType>(State.productionRecipeId));
                    }
                }

                if (State.inputOutputs.Count > 0)
                {
                    var slotManager = MapObject.MapInstance.TransportSystem.InputOutputManager;
                    foreach (var outputs in State.inputOutputs)
                    {
                        slotManager.AddSlot(obj, outputs);
                    }
                }
                
            }

            return obj;
        }

        public static MapObject CreateDebrisForDestroyedObject(MapObject mapobj)
        {
            var construction = mapobj.Type.GetConstruction();
            // The debris type is chosen by footprint, so a building of size 3 by 2 uses the key
            // player-debris-3x2. No debris is made when that type or the building's construction
            // is missing.
            var debrisType =
                TypesManager.GetByKeyWithNull<MapObjectType>(
                    $"player-debris-{mapobj.Type.Size.x}x{mapobj.Type.Size.y}");
            if (debrisType != null && construction != null)
            {
                MapObjectComponentPlayerDebrisState debrisState = null;
                // Transport slots, upgrades and the production recipe are captured now, while the
                // destroyed object is still registered with its managers.
                var inputOutputs = mapobj.MapInstance.TransportSystem.InputOutputManager
                    .GetObjSlots(mapobj)
                    .Select(x => x.GetState()).ToList();
                var upgrades = mapobj.MapInstance.UpgradesManager.GetOwnedUpgrades(mapobj).Select(x => x.Id).ToList();
                debrisState = new MapObjectComponentPlayerDebrisState(construction, upgrades, inputOutputs);
                var production = mapobj.GetComponentOfType<MapObjectComponentProduction>();
                // The recipe id is recorded only when the destroyed building was running a
                // production; otherwise the state keeps whatever value its constructor gave it.
                if (production?.CurrentProduction != null)
                    debrisState.productionRecipeId = production.CurrentProduction.Id;
                List<GameComponentState> gameComponentStates = new List<GameComponentState>();
                if (debrisState != null) gameComponentStates.Add(debrisState);
                // The debris object is created at the destroyed object's centre and rotation, with
                // the recorded debris state as its only component state.
                var state = debrisType.CreateObjectState(mapobj.CenterPosition, mapobj.Rotation, gameComponentStates);
                mapobj.MapInstance.AddMapObject(state);
                GameUtils.ActivateTutorial("rebuild-debris");
                // On success the method returns the destroyed object that was passed in, not the
                // new debris; null means no debris was created.
                return mapobj;
            }

            return null;
        }

        public string GetRebuildText()
        {
            return TextUtils.GetText("widgets.player-debris.title", Construction.Name);
        }

        #region ComponentConfigData

        public class ComponentConfigData : ComponentConfigDataBase
        {
            public ComponentConfigData(ConfigEntity config)
            {
            }
        }

        #endregion

    }
}

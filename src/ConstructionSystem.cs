/*
 * Tracks map objects that carry an under-construction component and turns each into its finished
 * object. The constructor registers add and remove handlers with the map's objects manager, so the
 * set follows the map, and Simulate advances every tracked component and finishes the complete
 * ones. AddConstruction pays costs or uses a free building, clears the footprint, places a
 * placeholder with an under-construction component and finishes it at once through
 * PerformConstruction. PerformConstruction swaps the placeholder for the constructed object and
 * fires rewards and notifications. Harvester builds and the first running frame also run a check
 * that may unlock the gatherers tribe and grant an achievement.
 */
using System.Collections.Generic;
using System.Linq;
using Infrastructure;
using RalsaNo;
using UnityEngine;

namespace RalsaNo {
    public class ConstructionSystem {
        protected MapInstance map;
        protected ConstructionStorageSystem constructionStorage;
        /// <summary>
        /// Filled and emptied only through the handlers registered in the constructor.
        /// </summary>
        protected HashSet<MapObjectComponentUnderConstruction> constructionObjects;
        /// <summary>
        /// Set by the one-time gatherer check in Simulate, so that check runs once per instance.
        /// </summary>
        bool checkedGatherersOnLoad;

        public ConstructionSystem(MapInstance map, ConstructionStorageSystem constructionStorage) {
            this.map = map;
            this.constructionStorage = constructionStorage;

            constructionObjects = new HashSet<MapObjectComponentUnderConstruction>();
            map.ObjectsManager.RegisterComponentHandler<MapObjectComponentUnderConstruction>(AddUnderConstruction, RemoveUnderConstruction);
        }

        public void AddUnderConstruction(MapObjectComponentUnderConstruction component) {
            constructionObjects.Add(component);
        }

        public void RemoveUnderConstruction(MapObjectComponentUnderConstruction component) {
            constructionObjects.Remove(component);
        }

        public void Simulate(float deltaTime, MapInstance map) {
            // Iterates a copy because PerformConstruction removes the placeholder from the map,
            // which can change the set through the registered remove handler during the loop.
            using (var e = new List<MapObjectComponentUnderConstruction>(constructionObjects).GetEnumerator()) {
                while (e.MoveNext()) {
                    var component = e.Current;

                    component.AdvanceConstruction(deltaTime);

                    if (component.Complete) {
                        PerformConstruction(component);
                    }
                }
            }

            // Uses Unity's frame Time.deltaTime rather than the parameter, so the check waits for
            // the first frame that actually advances time.
            if (!checkedGatherersOnLoad && Time.deltaTime > 0f) {
                checkedGatherersOnLoad = true;
                CheckUnlockGatherers();
            }
        }

        public MapObject AddConstruction(int constructionTypeId, WorldPosition center, int rotation, MapInstance map, List<GameComponentState> subComponents, bool showErrorMessages) {
            var constructionType = TypesManager.Instance.GetById<ConstructionType>(constructionTypeId);

            // A non-null result means the building is free; null falls through to paying costs,
            // and if that fails nothing is placed and null is returned.
            var upgrades = GetFreeBuildingUpgrades(constructionType);

            if (upgrades == null) {
                if (!GameUtils.RemoveCostsOrShowError(constructionType.GetModifiedCosts(), showErrorMessages)) {
                    return null;
                }
                upgrades = new HashSet<int>();
            }

            // The position calc yields the grid tiles under the footprint; objects there are
            // collected if their type has a destroy-on-build component or their tags overlap the
            // construction's destroy tags.
            var pc = new MapObjectPositionCalc(center, constructionType.ConstructedObject.Size, rotation, true);
            // A set, so an object spanning several tiles is removed once; removal waits until the
            // scan ends so tile contents are not changed while being read.
            var objsToRemove = new HashSet<MapObject>();
            var destroyTags = constructionType.TypeComponents.GetComponentOfType<ConstructionComponentDestroyOnBuild>()?.DestroyTags;
            foreach (var position in pc.gridPositions) {
                foreach (var obj in map.ObjectsManager.GetObjectsInTile(position)) {
                    if (!obj.Type.TypeComponents.GetComponentsOfType<MapObjectComponentDestroyOnBuild>().IsEmpty()) {
                        objsToRemove.Add(obj);
                        continue;
                    }
                    if (destroyTags != null && obj.Tags.ContainsAny(destroyTags)) {
                        objsToRemove.Add(obj);
                    }
                }
            }

            foreach (var obj in objsToRemove) {
                map.ObjectsManager.RemoveObject(obj);
            }

            // The placeholder key is formatted with a 1 by 1 size; it only hosts the
            // under-construction component until PerformConstruction replaces it.
            var constructionPlaceholderState = TypesManager.Instance.GetByKey<MapObjectType>(string.Format(ConfigConstants.ConstructionPlaceholderIdFormat, 1, 1)).CreateObjectState(center, rotation);
            MapObject constructionPlaceholderObj = map.AddMapObject(constructionPlaceholderState);
            if (!constructionType.NoAnaltics) {
                AnalyticsManager.LogBuildingBuilt(constructionType);
            }
            var underConstructionComponentState = new State.MapObjectComponentUnderConstructionState(subComponents, constructionType);
            var underConstructionComponent = (MapObjectComponentUnderConstruction)constructionPlaceholderObj.AddComponent(underConstructionComponentState);
            // Finishes immediately, so the caller gets the constructed object rather than the
            // placeholder, and the upgrades below attach to it.
            constructionPlaceholderObj = PerformConstruction(underConstructionComponent);

            foreach (var upgradeSelectedId in upgrades) {
                map.UpgradesManager.AddUpgrade(TypesManager.Instance.GetById<BuildingUpgradeType>(upgradeSelectedId), constructionPlaceholderObj);
            }
            PubsubManager.Instance.DispatchBalanceDirty();
            return constructionPlaceholderObj;
        }

        /// <summary>
        /// Returns the upgrade ids of a stored free building when one exists, consuming it. Returns
        /// an empty set when the debug free-buildings flag is on, and null when the build must be
        /// paid.
        /// </summary>
        protected HashSet<int> GetFreeBuildingUpgrades(ConstructionType constructionType) {
            var globalStorage = SystemsManager.Instance.GlobalStorageSystem;
            if (globalStorage.GetFreeBuildingsAmount(constructionType) > 0) {
                return globalStorage.PopFreeBuilding(constructionType);
            }
            if (DebugSettings.Instance.freeBuildings) {
                return new HashSet<int>();
            }
            return null;
        }

        /// <summary>
        /// Rebuilds the finished object at the placeholder's center and rotation, carrying state
        /// from every IConstructionInfo component over as sub-components; the placeholder is
        /// removed before the new object is added.
        /// </summary>
        protected MapObject PerformConstruction(MapObjectComponentUnderConstruction component) {
            var constructionType = component.ConstructionType;
            var subComponents = new List<GameComponentState>();
            var info = component.GetComponentsOfType<IConstructionInfo>();
            subComponents.AddRange(info.Select(x => x.GetInfoState()));
            var constructedObject = constructionType.ConstructedObject.CreateObjectState(component.ConstructionObject.CenterPosition, component.ConstructionObject.Rotation, subComponents);

            map.RemoveMapObject(component.ConstructionObject);
            var o = map.AddMapObject(constructedObject);

            SystemsManager.Instance.BuildManager.MarkObjectBuilt(constructionType.ConstructedObject);
            var expValue = constructionType.ExpValue;
            PlayerCharacter.Instance.PlayerExperience.AddExperience(expValue);
            // The appear effect spawns only when the type names a prefab that loads, at the floor
            // height of the object's center tile.
            var placementPrefab = o.Type.AppearPrefab;
            var go = string.IsNullOrEmpty(placementPrefab) ? null : ResourceLoader<GameObject>.GetResource("Prefabs/Effects", placementPrefab, false);
            if (go != null) {
                Object.Instantiate(go, o.CenterPosition.ToVector3(o.MapInstance.FloorHeightManager.GetHeight(o.CenterPosition.ToGridPosition())), Quaternion.identity);
            }

            SystemsManager.Instance?.PubsubManager.DispatchConstructionDone(constructionType, o);
            GameUtils.ActivateTutorial(constructionType.MissionsOnBuild);
            if (!string.IsNullOrEmpty(constructionType.AchievementOnBuild)) {
                SystemsManager.Instance.AchievementsManager.SetAchievement(constructionType.AchievementOnBuild);
            }
            // Only harvester-tagged objects rerun the gatherer check.
            if (!o.Type.HasTag("harvester")) {
                return o;
            }

            CheckUnlockGatherers();

            return o;
        }

        /// <summary>
        /// Proceeds only if the exploiter achievement is not yet gained this session and map
        /// difficulty meets its required value, or if the gatherers tribe is locked and difficulty
        /// is at least 2.
        /// </summary>
        void CheckUnlockGatherers() {
            
            const string exploiterAch = "exploiter";
            bool needsExploiterAchievement = !SystemsManager.Instance.AchievementsManager.IsGainedAchievementThisSession(exploiterAch) && !(map.GenParams.mapDifficulty < SystemsManager.Instance.AchievementsManager.GetAchievmentReqInt(exploiterAch));
            var gatherersTribe = TypesManager.GetByKeyWithNull<TribeType>("gatherers");
            bool shouldUnlockGatherers = !gatherersTribe.IsUnlocked && !(map.GenParams.mapDifficulty < 2);
            if (!needsExploiterAchievement && !shouldUnlockGatherers) {
                return;
            }

            //Also, let's check all likely harvested resources on map to check if we should show gatherers tribe
            //If there is at least one hidden node without a harvester on it, nothing is unlocked yet
            var resources = map.ObjectsManager.GetAllComponentsOfType<MapObjectComponentResource>();
            // Any hidden-by-harvester resource whose tile holds no object with a harvester
            // component ends the check. With three such nodes and two covered, nothing happens;
            // with none on the map, the rewards apply at once.
            foreach (var resource in resources.Where(x => x.MapObject.Type.HasTag("hidden-by-harvester"))) {
                if (map.ObjectsManager.GetObjectsInTile(resource.MapObject.CenterPosition.ToGridPosition()).Where(x => x.GetComponentOfType<MapObjectComponentResourceHarvester>() != null).IsEmpty()) {
                    return;
                }
            }

            if (shouldUnlockGatherers) {
                gatherersTribe.UnlockTribe();
            }

            if (needsExploiterAchievement) {
                SystemsManager.Instance.AchievementsManager.SetAchievement(exploiterAch);
            }
        }

    }
}

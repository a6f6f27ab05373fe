/*
 * Tracks which building upgrades each map object owns, by entity id, and applies their modifiers
 * through the modifiers manager. Global and non-global modifiers are handled separately. A
 * disabled object keeps its non-global modifiers but has its global ones withheld, and
 * disabledObjects records which objects are in that state. ObjectsCached must run after the map's
 * objects exist: it reapplies saved upgrades and only then subscribes to object add, remove,
 * enable and disable events. Purchases check cancel rules and costs before spending resources and
 * recording the upgrade.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Infrastructure;


namespace RalsaNo
{
    public class UpgradesManager
    {
        [Serializable]
        public class State
        {
            /// <summary>
            /// Maps an object's entity id to the ids of its purchased upgrades; RemoveUpgrade drops
            /// the entry when its set becomes empty.
            /// </summary>
            public Dictionary<uint, HashSet<int>> purchasedUpgrades;
            public State() { purchasedUpgrades = new Dictionary<uint, HashSet<int>>(); }
        }

        protected State state;
        protected MapInstance map;

        private CancelsManager<BuildingUpgradeType> cancels;
        protected DisabledObjectsSystem disabledSystem;
        /// <summary>
        /// Objects whose global upgrade modifiers are currently withheld because the object was
        /// disabled.
        /// </summary>
        protected HashSet<MapObject> disabledObjects = new HashSet<MapObject>();
        
        public UpgradesManager(MapInstance map, State state)
        {
            this.state = state;
            this.map = map;
            disabledSystem = map.DisableSystem;

            cancels = CancelsManager<BuildingUpgradeType>.FromConfig(GameConfig.Config.GetChild("upgrades.cancels"));
        }

        public void ObjectsCached()
        {
            foreach (var objPair in state.purchasedUpgrades)
            {
                MapObject obj = map.ObjectsManager.GetObjectById(objPair.Key);
                if (obj == null)
                {
                    // A saved entry with no matching object is logged and skipped, and its entry
                    // stays in state.
                    Utils.LogException("Couldn't find object with Id " + objPair.Key + " that had an entry in upgrades manager");
                    continue;
                }

                bool isEnabled = disabledSystem.IsObjectEnabled(obj);
                // An enabled object gets all its modifiers. A disabled one gets only non-global
                // ones and is put in disabledObjects.
                HandleObjCacheAndDisableStatus(obj, true, isEnabled, true, !isEnabled);
            }

            Register();
        }

        public bool IsUpgradeOwned(BuildingUpgradeType upgrade, MapObject obj)
        { return state.purchasedUpgrades.GetOrDefault(obj.EntityId)?.Contains(upgrade.Id) ?? false; }

        public bool IsAvailable(BuildingUpgradeType upgrade, MapObject obj)
        {
            // An upgrade is available only if it is unlocked and every prerequisite is already
            // owned on this object.
            return upgrade.IsUnlocked && !upgrade.Prereq.Any(x => !IsUpgradeOwned(x, obj));
        }

        public bool CanPurchaseUpgrade(BuildingUpgradeType upgrade, MapObject obj, out string failMessage)
        {
            // An owned upgrade that this one cancels blocks the purchase, and its name goes into
            // the message.
            foreach (var owned in cancels.GetCancels(upgrade))
            {
                if (!IsUpgradeOwned(owned, obj)) continue;
                failMessage = TextUtils.GetText("messages.build.cantbuild.upgrade-cancels", owned.Name);
                return false;
            }

            // The cost check is skipped entirely when the debug free-buildings option is on.
            if (!DebugSettings.Instance.freeBuildings && !GameUtils.HasSharedCosts(upgrade.GetModifiedCosts(obj)))
            {
                failMessage = TextUtils.GetText("messages.build.cantbuild.nocosts");
                return false;
            }

            failMessage = null;
            return true;
        }

        public bool PurchaseUpgrade(BuildingUpgradeType upgrade, MapObject obj)
        {
            string failMessage;
            if (!CanPurchaseUpgrade(upgrade, obj, out failMessage))
            {
                GameUtils.ShowErrorMessageWithSound(failMessage);
                return false;
            }

            // If spending fails here, nothing is recorded.
            if (!GameUtils.RemoveCostsOrShowError(upgrade.GetModifiedCosts(obj))) return false;

            AddUpgrade(upgrade, obj);
            AudioManager.PlayClipAtCamera("building_upgrade");
            SystemsManager.Instance.GameState.gameStats.buildingsUpgraded++;
            return true;
        }

        public void AddUpgrade(BuildingUpgradeType upgrade, MapObject obj)
        {
            bool isEnabled = disabledSystem.IsObjectEnabled(obj);
            // An object is marked disabled only when its first upgrade is recorded while it is
            // disabled; later upgrades rely on the existing marking.
            if (!state.purchasedUpgrades.ContainsKey(obj.EntityId))
            {
                state.purchasedUpgrades[obj.EntityId] = new HashSet<int>();
                if (!isEnabled) disabledObjects.Add(obj);
            }

            state.purchasedUpgrades[obj.EntityId].Add(upgrade.Id);
            // Global modifiers are applied only if the object is enabled.
            CacheUpgrade(upgrade, obj, isEnabled, true);

            PubsubManager.Instance.DispatchBuidlingUpgradeChanged(obj, upgrade, true);
        }

        public void RemoveUpgrade(BuildingUpgradeType upgrade, MapObject obj)
        {
            state.purchasedUpgrades[obj.EntityId].Remove(upgrade.Id);
            // Global modifiers are removed only if they were applied, that is, if the object is
            // not marked disabled.
            UncacheUpgrade(upgrade, obj, !IsObjMarkedDisabled(obj), true);

            // Removing the last upgrade drops the object's entry and its disabled marking.
            if (state.purchasedUpgrades[obj.EntityId].Count == 0)
            {
                state.purchasedUpgrades.Remove(obj.EntityId);
                disabledObjects.Remove(obj);
            }

            PubsubManager.Instance.DispatchBuidlingUpgradeChanged(obj, upgrade, false);
        }

        public IEnumerable<BuildingUpgradeType> GetAvailableUpgrades(MapObject obj)
        { return TypesManager.Instance.GetAllEntities<BuildingUpgradeType>().Where(x => !IsUpgradeOwned(x, obj) && IsAvailable(x, obj)); }

        /// <summary>
        /// Returns an empty array for an object with no upgrades.
        /// </summary>
        public IEnumerable<BuildingUpgradeType> GetOwnedUpgrades(MapObject obj)
        { return state.purchasedUpgrades.GetOrDefault(obj.EntityId)?.Select(x => TypesManager.GetByIdWithNull<BuildingUpgradeType>(x)) ?? new BuildingUpgradeType[0]; }

        public string GetCancelsText(BuildingUpgradeType upgrade)
        {
            var cancelsSet = cancels.GetCancels(upgrade);
            // A null result means there is no cancels text to show.
            if (cancelsSet == null || cancelsSet.Count == 0) return null;

            return TextUtils.GetText("widgets.upgrades.cancels-desc", string.Join(", ", cancelsSet.Select(x => GameUtils.GetTextWithColor(x.Name, "#E27D7F")).ToArray()));
        }

        protected void Register()
        {
            map.ObjectsManager.onObjectRemoved += OnObjectRemoved;
            map.ObjectsManager.onObjectAdded += OnObjectAdded;
            map.DisableSystem.onObjectEnabled += OnObjectEnabled;
            map.DisableSystem.onObjectDisabled += OnObjectDisabled;
        }

        protected void CacheUpgrade(BuildingUpgradeType upgrade, MapObject obj, bool handleGlobal, bool handleNonGlobal)
        {
            if (upgrade.Modifiers != null)
                ModifiersManager.Instance.SetModifiers(obj, upgrade.GetModifiersWithAddedPrefix(obj.EntityId.ToString()), handleGlobal, handleNonGlobal);

            if (!string.IsNullOrEmpty(upgrade.AchievementOnBuild))
                SystemsManager.Instance.AchievementsManager.SetAchievement(upgrade.AchievementOnBuild);
        }

        protected void UncacheUpgrade(BuildingUpgradeType upgrade, MapObject obj, bool handleGlobal, bool handleNonGlobal)
        {
            if (upgrade.Modifiers != null)
                ModifiersManager.Instance.RemoveModifiers(obj, upgrade.GetModifiersWithAddedPrefix(obj.EntityId.ToString()), handleGlobal, handleNonGlobal);
        }

        protected void OnObjectRemoved(MapObject obj)
        {
            // Removal withdraws every modifier still applied and clears the disabled marking.
            HandleObjCacheAndDisableStatus(obj, false, !IsObjMarkedDisabled(obj), true, false);

            // During a move the upgrade record is kept, so OnObjectAdded reapplies it when the
            // object is placed again.
            if (map.ObjectsManager.IsMoving) return;

            state.purchasedUpgrades.Remove(obj.EntityId);
        }

        protected void OnObjectAdded(MapObject obj)
        {
            if (!DoesObjHaveUpgrades(obj)) return;

            bool isEnabled = disabledSystem.IsObjectEnabled(obj);
            HandleObjCacheAndDisableStatus(obj, true, isEnabled, true, !isEnabled);
        }

        /// <summary>
        /// On enable only global modifiers are touched: they are applied if they had been withheld,
        /// and the marking is cleared.
        /// </summary>
        protected void OnObjectEnabled(MapObject obj) { HandleObjCacheAndDisableStatus(obj, true, IsObjMarkedDisabled(obj), false, false); }

        /// <summary>
        /// On disable only global modifiers are removed, and only if they are not already withheld;
        /// the object is then marked.
        /// </summary>
        protected void OnObjectDisabled(MapObject obj) { HandleObjCacheAndDisableStatus(obj, false, !IsObjMarkedDisabled(obj), false, true); }

        protected bool DoesObjHaveUpgrades(MapObject obj) { return state.purchasedUpgrades.ContainsKey(obj.EntityId); }

        protected bool IsObjMarkedDisabled(MapObject obj) { return disabledObjects.Contains(obj); }

        protected void HandleObjCacheAndDisableStatus(MapObject obj, bool isCache, bool handleGlobal, bool handleNonGlobal, bool shouldBeInDisabledList)
        {
            if (DoesObjHaveUpgrades(obj))
            {
                foreach (var upgrade in state.purchasedUpgrades[obj.EntityId].Select(x => TypesManager.GetByIdWithNull<BuildingUpgradeType>(x)))
                {
                    if (isCache) CacheUpgrade(upgrade, obj, handleGlobal, handleNonGlobal);
                    else UncacheUpgrade(upgrade, obj, handleGlobal, handleNonGlobal);
                }
            }

            // The disabled marking is updated even for an object with no upgrades.
            if (shouldBeInDisabledList) disabledObjects.Add(obj);
            else disabledObjects.Remove(obj);
        }
    }
}

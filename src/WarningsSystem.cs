/*
 * Defines shared warning display data and the system that decides which warnings are shown.
 * WarningDataBase holds icon, text, hover, sound, color and priority, and raises onUpdated when a
 * changing setter is called. WarningsSystem builds a fixed list of candidates at construction.
 * Each Simulate polls every candidate, adds newly active ones to a display container and a lookup
 * set, and removes ones gone inactive. Attack and missing-research flags are set from outside and
 * read by candidate predicates on the next Simulate, and nothing is polled until a city map is
 * set.
 */
using System.Collections.Generic;
using System.Linq;
using Infrastructure;
using UnityEngine;

namespace RalsaNo
{
    public abstract class WarningDataBase : IWarningData
    {
        /// <summary>
        /// Defaults are: splash shown, priority 10, transparent background, no blinking and not a
        /// notification; callers override these after construction.
        /// </summary>
        public WarningDataBase(string key, Sprite icon, string text, string hover, string sound = "warning-normal")
        {
            Key = key;
            Icon = icon;
            Hover = hover;
            Text = text;
            WarningSound = sound;
            ShowSplash = true;
            Priority = 10;
            BgColor = new Color(0, 0, 0, 0);
            IsBlinking = false;
            IsNotification = false;
        }

        public abstract bool IsWarningActive();
        /// <summary>
        /// Unlike the sprite, hover and text setters, these two do not raise onUpdated.
        /// </summary>
        public void SetBgColor(Color color) => BgColor = color;
        public void SetBlinking(bool val) => IsBlinking = val;
        public string GetDisplayText() => Text;

        public void SetSprite(Sprite icon)
        {
            // Equal values are ignored, so listeners hear only about real changes.
            if (Icon == icon)
                return;

            Icon = icon;
            TriggerOnUpdated();
        }

        public void SetHover(string hover)
        {
            if (Hover == hover)
                return;
            
            Hover = hover;
            TriggerOnUpdated();
        }

        public void SetText(string text)
        {
            if (Text == text)
                return;
            
            Text = text;
            TriggerOnUpdated();
        }

        public void SetShowSplash(bool showSplash) => ShowSplash = showSplash;

        /// <summary>
        /// With no subscribers, the null-conditional call does nothing.
        /// </summary>
        protected void TriggerOnUpdated() => onUpdated?.Invoke();

        public string Key { get; protected set; }

        public event System.Action onUpdated;
        public Sprite Icon { get; protected set; }
        public string Hover { get; protected set; }
        public string Text { get; protected set; }
        public MissionType MissionToLaunch { get; set; }
        public bool ShowSplash { get; protected set; }
        public string WarningSound { get; protected set; }
        public Color BgColor { get; protected set; }
        public bool IsBlinking { get; protected set; }
        public bool IsNotification { get; set; }
        /// <summary>
        /// Critical warnings built by WarningsSystem use 20, against the default of 10.
        /// </summary>
        public int Priority { get; set; }
    }

    public class WarningsSystem
    {
        public WarningsSystem(SystemsManager systemsManager)
        {
            this.systemsManager = systemsManager;
            // The map may already exist when the system is created, and the subscription below
            // covers maps set later.
            if (systemsManager.MapManager.CityMap != null)
            {
                CityMapSet(systemsManager.MapManager.CityMap);
            }

            systemsManager.PubsubManager.cityMapSet += CityMapSet;
            globalStorage = systemsManager.GlobalStorageSystem;
            balanceSystem = systemsManager.EconomyBalanceSystem;
            activeWarningsContainer = new MyContainer<IIconTextSlabData>();
            activeWarnings = new HashSet<IWarningData>();
            warnOnAttackCooldown = GameConfig.Config.GetValue<float>("config.warnings.buildings-attacked.cooldown");
            // The timer starts at a full cooldown, so the already-false attack flag is simply
            // cleared again once it first runs out.
            warnOnAttackCurrentTimer = warnOnAttackCooldown;
            redBgColor = GameConfig.Config.GetValue<Color>("display.warnings.critical-bg-color");
            // Built last because candidates read globalStorage, balanceSystem and redBgColor,
            // which are assigned above.
            warningCandidates = GetWarningCandidates();
        }

        public MyContainer<IIconTextSlabData> ActiveWarnings => activeWarningsContainer;

        public void Simulate(float deltaTime, float unscaledTime)
        {
            if (cityMap == null)
                return;

            // The attack flag clears once a full cooldown passes without another DoWarnOnAttack,
            // since each call restarts the timer.
            if (warnOnAttackCurrentTimer > 0)
            {
                warnOnAttackCurrentTimer -= deltaTime;
                if (warnOnAttackCurrentTimer <= 0)
                {
                    isBeingAttacked = false;
                }
            }

            // The tiny-attack flag uses its own timer and, on expiry, also stops the manager's
            // tiny-attack warning.
            if (tinyAttackedTimer > 0)
            {
                tinyAttackedTimer -= deltaTime;
                if (tinyAttackedTimer <= 0)
                {
                    isTinyAttacked = false;
                    SystemsManager.Instance.BuildingAttackedWarningManager.StopTinyAttackWarning();
                }
            }

            foreach (IWarningData warning in warningCandidates)
            {
                bool warnActive = warning.IsWarningActive();
                // The HashSet mirrors the display container for fast membership checks.
                bool alreadyInList = activeWarnings.Contains(warning);

                if (warnActive && !alreadyInList)
                {
                    activeWarningsContainer.Add(warning);
                    activeWarnings.Add(warning);

                    if (warning.MissionToLaunch != null)
                    {
                        // Tutorial activation happens on every activation, including the first
                        // run.
                        GameUtils.ActivateTutorial(warning.MissionToLaunch.Key);
                    }

                    // On the first Simulate, warnings that are already active are listed silently,
                    // with no splash or sound.
                    if (!firstRun)
                    {
                        if (warning.ShowSplash)
                        {
                            // Notifications get a shorter splash, while warnings also pass a check
                            // bound to whether the warning is still in activeWarnings.
                            if (warning.IsNotification)
                                SplashMessageSystem.Instance.ShowNotificationSplash(warning.GetDisplayText(), TextUtils.GetText("hud.warnings.subtitle"), warning.WarningSound, 5);
                            else
                                SplashMessageSystem.Instance.ShowWarningSplash(warning.GetDisplayText(), TextUtils.GetText("hud.warnings.subtitle"), warning.WarningSound, 10,
                                    () => activeWarnings.Contains(warning));
                        }
                        else
                        {
                            // Warnings with splash turned off still play their sound.
                            AudioManager.PlayClipAtCamera(warning.WarningSound);
                        }
                    }
                }

                if (!warnActive && alreadyInList)
                {
                    activeWarningsContainer.Remove(warning);
                    activeWarnings.Remove(warning);
                }
            }

            firstRun = false;
            // Missing research is a one-poll flag: SetMissingResearch must be called again before
            // each Simulate to keep that warning active.
            isMissingResearch = false;
        }

        public void DoWarnOnAttack(MapEntityComponentAttackable target)
        {
            // Each hit restarts the cooldown, and only MapObject targets get a building-specific
            // warning.
            isBeingAttacked = true;
            warnOnAttackCurrentTimer = warnOnAttackCooldown;
            MapObject mapObject = target.MapEntity as MapObject;
            if (mapObject != null)
            {
                SystemsManager.Instance.BuildingAttackedWarningManager.StartAttackWarning(mapObject, warnOnAttackCooldown);
            }  
        }

        public void DoTinyAttackedWarning()
        {
            isTinyAttacked = true;
            // The tiny warning reuses the same cooldown length.
            tinyAttackedTimer = warnOnAttackCooldown;
            SystemsManager.Instance.BuildingAttackedWarningManager.StartTinyAttackWarning();
        }

        public void SetMissingResearch()
        {
            isMissingResearch = true;
        }

        protected void CityMapSet(MapInstance cityMap) => this.cityMap = cityMap;

        protected List<IWarningData> GetWarningCandidates()
        {
            List<IWarningData> result = new List<IWarningData>();
            // Worker overpopulation warning, with critical icons and sound and int.MaxValue passed
            // as the amount.
            var global = new GlobalCapacityWarningData(globalStorage, TypesManager.GetByKeyWithNull<ItemType>("worker"), int.MaxValue,
                "populationlimit", "overpopulation", "warningicon_warning", "warningicon_critical", "warning-critical");
            global.SetBlinking(true);
            global.SetBgColor(redBgColor);
            global.allowReached = false;
            global.Priority = 20;
            result.Add(global);

            // Dwindling stocks.
            if (GameConfig.Config.HasPath("config.warnings.dwindlingstock"))
            {
                // Each config child becomes one dwindling warning whose key doubles as its message
                // id. Its "items" children give per-item windows, defaulting to min -1 and max
                // float.MaxValue, so any finite non-negative estimate qualifies.
                foreach (ConfigEntity item in GameConfig.Config.GetChild("config.warnings.dwindlingstock").GetChildEntities())
                {
                    string messageKey = item.Key;
                    string sprite = item.GetValueOrDefault(ConfigConstants.PropertySprite, "warningicon_warning");
                    bool blink = item.GetValueOrDefault("blink", false);
                    Color bgColor = item.GetValueOrDefault("bg-color", new Color(0, 0, 0, 0));
                    MissionType mission = item.GetValueOrDefault("mission", (MissionType)null);

                    List<DwindlingItemWarningData.DwindlingConfig> configs = new List<DwindlingItemWarningData.DwindlingConfig>();
                    foreach (ConfigEntity itemPair in item.GetChild("items", false).GetChildEntities())
                    {
                        var config = new DwindlingItemWarningData.DwindlingConfig
                            {itemType = TypesManager.GetByKeyWithNull<ItemType>(itemPair.Key), minTimeRemaining = itemPair.GetValueOrDefault("min-time", -1f), maxTimeRemaining = itemPair.GetValueOrDefault("max-time", float.MaxValue)};
                        configs.Add(config);
                    }

                    var dwindling = new DwindlingItemWarningData(globalStorage, systemsManager.TotalInventory.TotalInventory, balanceSystem,
                        messageKey, configs, messageKey, sprite, mission);
                    dwindling.SetBgColor(bgColor);
                    dwindling.SetBlinking(blink);
                    result.Add(dwindling);
                }
            }

            // Overweight.
            var overweight = new GenericWarningData("overweight", Utils.GetSprite("Sprites/UI", "warningicon_warning"), TextUtils.GetText("hud.warnings.overweight.text"),
                TextUtils.GetText("hud.warnings.overweight.hover"), IsOverweightWarning, "warning-normal");
            overweight.SetBlinking(true);
            result.Add(overweight);

            // Missing research.
            var missingResearch = new GenericWarningData("no-research", Utils.GetSprite("Sprites/UI", "warningicon_warning"), TextUtils.GetText("hud.warnings.no-research.text"),
                TextUtils.GetText("hud.warnings.no-research.hover"), x => isMissingResearch);
            // Its predicate reads the flag that Simulate clears after each poll.
            result.Add(missingResearch);

            // Missing workers.
            var missingWorkers = new GenericWarningData("insufficient-workers", Utils.GetSprite("Sprites/UI", "warningicon_warning"), TextUtils.GetText("hud.warnings.insufficient-workers.text"),
                TextUtils.GetText("hud.warnings.insufficient-workers.hover"), IsMissingWorkers);
            result.Add(missingWorkers);

            // Upgrade available.
            GenericWarningData upgradeAvailable = new GenericWarningData("upgrade-available",
                Utils.GetSprite("Sprites/UI", "warningicon_upgradeavailable"),
                TextUtils.GetText("hud.warnings.upgrade-available.text"),
                TextUtils.GetText("hud.warnings.upgrade-available.hover"),
                IsUpgradeAvailable, "warning-upgrade");
            // Marked as a notification, so it appears with the notification splash instead of the
            // warning one.
            upgradeAvailable.IsNotification = true;
            result.Add(upgradeAvailable);

            // Building attacked warning.
            GenericWarningData buildingAttackedWarning =
                new GenericWarningData("building-attacked", Utils.GetSprite("Sprites/UI", "warningicon_critical"),
                    TextUtils.GetText("hud.warnings.building-attacked.text"),
                    TextUtils.GetText("hud.warnings.building-attacked.hover"),
                    x => isBeingAttacked, "warning-critical");
            // Blinks and uses the higher priority, like the capacity warning.
            buildingAttackedWarning.SetBlinking(true);
            buildingAttackedWarning.Priority = 20;
            result.Add(buildingAttackedWarning);

            // Small explosion attacked warning.
            GenericWarningData tinyAttackedWarning =
                new GenericWarningData("tiny-attacked", Utils.GetSprite("Sprites/UI", "warningicon_critical"),
                    TextUtils.GetText("hud.warnings.tiny-attacked.text"),
                    null,
                    x => isTinyAttacked, "warning-critical");
            tinyAttackedWarning.SetBlinking(true);
            tinyAttackedWarning.Priority = 20;
            result.Add(tinyAttackedWarning);

            return result;
        }

        protected bool IsTimeToEndWarning(GenericWarningData w)
        {
            return false;
        }

        protected bool IsOverweightWarning(GenericWarningData w)
        {
            // False when there is no city map or takeoff manager; otherwise active while total
            // weight exceeds carry weight.
            TakeoffManager takeoffMgr = systemsManager.MapManager?.CityMap?.TakeoffManager;
            return takeoffMgr != null && takeoffMgr.TotalWeight > takeoffMgr.CarryWeight;
        }

        protected bool IsUpgradeAvailable(GenericWarningData w)
        {
            SkillsWindowScript skillsWindow = systemsManager.PanelManager?.SkillsWindow;
            return skillsWindow != null && skillsWindow.CanPurchaseUpgrade();
        }

        protected bool IsMissingWorkers(GenericWarningData w)
        {
            var worker = TypesManager.GetByKeyWithNull<ItemType>("worker");
            var workersCount = ((IDemandInventory)SystemsManager.Instance.TotalInventory.TotalInventory).GetItemCount(worker);
            // Active when more workers are assigned than exist: for example, 12 assigned and 10 in
            // total inventory.
            return SystemsManager.Instance.EconomyBalanceSystem.GetAssigned(worker) > workersCount;
        }

        protected SystemsManager systemsManager;
        protected MyContainer<IIconTextSlabData> activeWarningsContainer;
        protected List<IWarningData> warningCandidates;
        protected HashSet<IWarningData> activeWarnings;
        protected ConstructionStorageSystem constructionStorage;
        protected GlobalStorageSystem globalStorage;
        protected EconomyBalanceSystem balanceSystem;
        protected MapInstance cityMap;
        protected Color redBgColor;
        protected float warnOnAttackCurrentTimer;
        protected readonly float warnOnAttackCooldown;
        protected bool isBeingAttacked;
        protected bool isMissingResearch;
        protected float tinyAttackedTimer;
        protected bool isTinyAttacked;
        protected bool firstRun = true;
    }
}

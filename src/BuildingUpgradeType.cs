/*
 * Defines a building upgrade from the "upgrades" config. LoadFromConfig treats a key of the form
 * <building>-<number>, whose building exists, as a numbered object upgrade and derives its level,
 * its single prerequisite and its name from the key; other keys take prerequisites and level from
 * config. The icon, the level icon and the list of buildings offering the upgrade are resolved
 * lazily on first access. GetModifiedCosts scales costs by the upgrade-costs stat modifier for
 * hover display.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Infrastructure;
using UnityEngine;
using Object = UnityEngine.Object;

namespace RalsaNo
{
    /// <summary>
    /// Type containg modifers etc required for upgrading a building
    /// </summary>
    public class BuildingUpgradeType : UnlockRequiringType, IGamepediaEntry, IHasComplexHover,
        IHasLevelIcon
    {
        /// <summary>
        /// Cache for ContainingBuildings, filled on first access.
        /// </summary>
        protected HashSet<MapObjectType> _containingBuilding;
        /// <summary>
        /// Does building upgrade have a corresponding MapObj
        /// </summary>
        protected bool isObjUpgrade;
        
        public Inventory Costs { get; protected set; }
        public ModifierSet Modifiers { get; protected set; }
        public HashSet<BuildingUpgradeType> Prereq { get; protected set; }
        public HashSet<MapObjectType> ContainingBuildings => _containingBuilding ?? (_containingBuilding = GetContainingBuildings());
        public Func<IEnumerable<DisplayBuilderWidgetData>>             HoverGenericGetter          => GetComplexHover;
        public int Level { get; protected set; }
        public Sprite LevelIcon { get; protected set; }

        public override Sprite Icon { get => GetIconSprite(); protected set => base.Icon = value; }

        protected override string TypeConfigKey => "upgrades";

        public override void LoadFromConfig()
        {
            base.LoadFromConfig();
            Costs = configEntity.ParseDictionary<int>(ConfigConstants.PropertyCosts).ParseInventory();
            Modifiers = ModifierSet.CreateFromParentConfig(configEntity, "upgrade-" + Key);
            
            // For "sawmill-3", LastIndexOf gives 7, so progressLength is 8, the parent is
            // "sawmill" and the level suffix is "3".
            var progressLength = Key.LastIndexOf("-") + 1;
            // With no dash in Key there is no parent building.
            var parentName = progressLength > 0 ? Key.Substring(0, progressLength - 1) : null;
            MapObjectType parentObj = parentName != null && TypesManager.Instance.HasEntity<MapObjectType>(parentName) ? TypesManager.GetByKeyWithNull<MapObjectType>(parentName) : null;
            if (parentObj != null && int.TryParse(Key.Substring(progressLength), out var upgradeLevel))
            {
                isObjUpgrade = true;
                // Levels 2 and below get no prerequisite; level 3 requires "<building>-2", and
                // each higher level requires the level one below it.
                Prereq = upgradeLevel <= 2 ? new HashSet<BuildingUpgradeType>() : Utils.MakeHashset(TypesManager.GetByKeyWithNull<BuildingUpgradeType>(parentName + "-" + (upgradeLevel - 1)));
                Level = upgradeLevel;
                // Replaces the configured name with the building's name plus a level text.
                Name = parentObj.Name + " " + TextUtils.GetText("widgets.upgrades.level", upgradeLevel);
            }
            else
            {
                Prereq = configEntity.ParseSetType<BuildingUpgradeType>("prereqs", true);
                Level = configEntity.GetValueOrDefault<int>("level");
                isObjUpgrade = false;
            }
            
            // Appends the modifier description to the loaded description as a new paragraph.
            Description = GetDesc();
        }

        private Sprite GetIconSprite()
        {
            // Once an icon is stored it is returned directly, and if the lookup below yields null
            // it is repeated on the next read. LevelIcon is set only here, so it stays null until
            // Icon has been read.
            if (base.Icon != null)  // Don't trigger caching
                return base.Icon;

            if (isObjUpgrade)
                Icon = ContainingBuildings.First()?.GetConstruction()?.Icon;
            else 
                Icon = Utils.GetSpriteWithFallback(
                    "Sprites/Construction",
                    configEntity.GetValueOrDefault<string>(ConfigConstants.PropertySprite, $"upgrade_{Key}"), "build_missingimage");

            if (Level > 0)
                LevelIcon = GameUtils.GetLevelSprite(Level);
            return base.Icon;
        }

        public ModifierSet GetModifiersWithAddedPrefix(string prefix)
        {
            return ModifierSet.CopyWithAddedPrefix(Modifiers, prefix);
        }

        public void DoDisplay(DisplayBuilderScript displayBuilder)
        {
            displayBuilder.Initialize(GetComplexHover());
        }

        public Inventory GetModifiedCosts(MapObject obj)
        {
            return GetModifiedCosts(obj.Type);
        }
        
        public Inventory GetModifiedCosts(MapObjectType objType)
        {
            if (StatModifiersManager.Instance == null)
                return Costs;
            // Applies cost modifiers to a base of 1 for this building's specifiers and never lets
            // the multiplier fall below 0.3; for a cost of 10 and a modifier result of 0.1, the
            // cost becomes 3.
            var multiplier = Mathf.Max(0.3f, StatModifiersManager.Instance.ApplyModifiers(1, null, "upgrade-costs", specifiers: objType.ModifierSpecifiers));
            // A multiplier within 0.0001 of 1 returns the Costs inventory itself rather than a
            // copy.
            if (Utils.FloatEqual(multiplier, 1, 0.0001f))
                return Costs;
            var newInv = Costs.MakeCopy();
            // Amounts are rounded up, so 7 at 0.5 becomes 4.
            newInv.Multiply(multiplier, Mathf.CeilToInt);
            return newInv;
        }

        /// <summary>
        /// This parameterless hover, used by HoverGenericGetter and DoDisplay, shows the base costs
        /// and the list of buildings.
        /// </summary>
        IEnumerable<DisplayBuilderWidgetData> GetComplexHover()=>
            GetComplexHover(null, true);
        
        public IEnumerable<DisplayBuilderWidgetData> GetComplexHover(MapObject obj, bool showAvailableAt = false)
        {
            var builder = new List<DisplayBuilderWidgetData>();
            
            builder.AddTitleWithIcon(TextUtils.GetText("general.building-addon"), Utils.GetSprite("Sprites/Ui", "icon-upgrade"));
            builder.AddSubtitle(Name);
            builder.AddText(Description);
            
            if (showAvailableAt)
            {
                builder.AddSeparator();
                builder.AddSubtitle(TextUtils.GetText("widgets.upgrades.buildings"));
                builder.AddText(string.Join("\n", ContainingBuildings.Select(x => x.Name).ToArray()));
            }

            var upgradeMananger = MapInstance.CurrentMap?.UpgradesManager;
            // Cancel text is added only when the current map has an upgrades manager.
            if (upgradeMananger != null)
                builder.AddText(upgradeMananger.GetCancelsText(this));
            
            // When an object is passed, costs are modified for its type; otherwise the unmodified
            // Costs are shown against the shared inventory.
            builder.AddCostsAndCreateCostsContainer((obj == null ? Costs : GetModifiedCosts(obj)), GameUtils.SharedInventory, false, "HoverWidgetBuildingCosts");
            return builder;
        }

        protected string GetDesc()
        {
            var stb = new MyStringBuilder();
            stb.AddTextNextParagraph(Description);
            if (Modifiers != null)
                stb.AddTextNextParagraph(Modifiers.Desc);
            return stb.ToString();
        }

        protected HashSet<MapObjectType> GetContainingBuildings()
        {
            var ret = new HashSet<MapObjectType>();
            foreach (var building in TypesManager.Instance.GetAllEntities<MapObjectType>())
            {
                // Checks every upgradable component and stops at the first one that lists this
                // upgrade.
                foreach (var compUpgr in building.TypeComponents.GetComponentsOfType<MapObjTypeComponentUpgradable>())
                {
                    if (compUpgr.AllUpgrades.Contains(this))
                    {
                        ret.Add(building);
                        break;
                    }
                }
            }

            return ret;
        }
    }
}

/*
 * Describes one production recipe read from the "productions" config section: what it consumes and
 * produces, its upkeep, its display name, icons and modifier tags. LoadFromConfig fills these
 * once. When the config and text tables give no name, description or icon, it falls back to the
 * first produced item. The buildings that run the recipe and the upgrades it needs are worked out
 * on first access and cached in fields. GetComplexHover builds the hover and gamepedia widget list
 * from this state, and both DoDisplay and HoverGenericGetter feed from it.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Infrastructure;
using UnityEngine;

namespace RalsaNo
{
    public class ProductionType : UnlockRequiringType, ITextSlabContent, IGamepediaEntry, IHasIcon, IHasLevelIcon,
        IHasComplexHover
    {
        /// <summary>
        /// Cache for ContainingBuildings; stays null until the property is first read.
        /// </summary>
        protected HashSet<MapObjectType> _containingBuilding;
        /// <summary>
        /// Cache for RequiredUpgrades; filled from config on first read.
        /// </summary>
        private HashSet<BuildingUpgradeType> _requiredUpgrades;

        public AccurateInventory ProducedItems { get; protected set; }
        public AccurateInventory Costs { get; protected set; }
        public Inventory AssignedCosts { get; protected set; }
        public AccurateInventory UpkeepCosts { get; protected set; }
        public HashSet<string> ModifierSpecifiers { get; protected set; }
        public bool IsSuppressOutputFullWarning { get; protected set; }
        public string AchievementOnProduce { get; protected set; }
        public bool HasAchievementOnProduce { get; protected set; }
        public bool IsResearch { get; protected set; }
        public bool IsHarvest { get; protected set; }
        public Sprite LevelIcon { get; protected set; }

        public Func<IEnumerable<DisplayBuilderWidgetData>> HoverGenericGetter => GetComplexHover;
        /// <summary>
        /// ParseSetType runs only on the first read; later reads return the cached set.
        /// </summary>
        public HashSet<BuildingUpgradeType> RequiredUpgrades => _requiredUpgrades ?? (_requiredUpgrades = GetRequiredUpgrades());
        /// <summary>
        /// The scan over all map object types runs on first access only. After that the cached set
        /// is returned, so map object types added later are not picked up.
        /// </summary>
        public HashSet<MapObjectType> ContainingBuildings => _containingBuilding ?? (_containingBuilding = GetContainingBuildings());

        /// <summary>
        /// Text slab hover is just the cost inventory rendered as a string.
        /// </summary>
        public override string TextSlabHover => Costs.ToString();

        protected override string TypeConfigKey => "productions";

        public override void LoadFromConfig()
        {
            base.LoadFromConfig();

            ProducedItems = AccurateInventory.FromDict(configEntity.ParseDictionary<float>(ConfigConstants.PropertyProducedItems));
            Costs = AccurateInventory.FromDict(configEntity.ParseDictionary<float>(ConfigConstants.PropertyCosts));
            // Assigned costs are parsed as whole numbers into a plain Inventory, unlike the
            // float-based AccurateInventory of produced items, costs and upkeep.
            AssignedCosts = GameUtils.ParseInventory(configEntity.ParseDictionary<int>(ConfigConstants.PropertyAssigned));
            UpkeepCosts = AccurateInventory.FromDict(configEntity.ParseDictionary<float>("upkeep"));
            IsSuppressOutputFullWarning = configEntity.GetValueOrDefault("suppress-full-warning", false);
            IsResearch = configEntity.GetValueOrDefault("is-research", false);
            UnlockTypeIcon = Utils.GetSprite("Sprites/Ui", "unlock-type-production");
            IsHarvest = configEntity.GetValueOrDefault("is-harvest", false);
            AchievementOnProduce = configEntity.GetValueOrDefault("achievement-on-produce", default(string));
            // Both a null and an empty achievement string count as having no achievement.
            HasAchievementOnProduce = !string.IsNullOrEmpty(AchievementOnProduce);

            // The name key defaults to "productions.<Key>". When the text tables have no name or
            // description under it, the first produced item's name or description is used, and
            // that is null when nothing is produced.
            var nameKey = configEntity.GetValueOrDefault(ConfigConstants.PropertyName, $"productions.{Key}");
            Name = TextUtils.HasName(nameKey) ? TextUtils.GetName(nameKey) : ProducedItems.values.Keys.FirstOrDefault()?.Name;
            Description = TextUtils.HasDesc(nameKey) ? TextUtils.GetDesc(nameKey) : ProducedItems.values.Keys.FirstOrDefault()?.Description;

            // An empty output list only logs a warning; loading goes on with an empty recipe.
            if (ProducedItems.values.Count == 0)
                Debug.LogWarning("Nothing to produce: " + Key);

            var spriteString = configEntity.GetValueOrDefault(ConfigConstants.PropertySprite,
                "production_" + Key);
            // An explicit sprite or "production_<Key>" wins; otherwise the first produced item's
            // icon is used, which is null when there are no outputs.
            Icon = Utils.GetSpriteWithFallback("Sprites/Items", spriteString) ??
                    ProducedItems.values.Keys.FirstOrDefault()?.Icon;
            LevelIcon = ProducedItems.values.Keys.FirstOrDefault()?.LevelIcon;

            ModifierSpecifiers = configEntity.ParseSet("modifier-specifiers");
            // Each recipe is also tagged with its own specifier, so key "bread" adds
            // "prodrecipe-bread" next to any configured ones.
            ModifierSpecifiers.Add("prodrecipe-" + Key);
        }

        public override string GetDescriptionText()
        {
            return "";
        }

        public void DoDisplay(DisplayBuilderScript displayBuilder)
        {
            displayBuilder.Initialize(GetComplexHover());
        }

        /// <summary>
        /// Collects each map object type that has a production component config listing this
        /// recipe. Only component keys assignable to MapObjectComponentProduction are searched. On
        /// the first match, breakLoop ends both the inner config loop and the outer component loop,
        /// so the rest of that type's components are skipped.
        /// </summary>
        protected HashSet<MapObjectType> GetContainingBuildings()
        {
            var containing = new HashSet<MapObjectType>();

            foreach (var mapObjectType in TypesManager.Instance.GetAllEntities<MapObjectType>())
                foreach (var componentConfigType in mapObjectType.componentsConfigs.Keys)
                {
                    var breakLoop = false;
                    if (typeof(MapObjectComponentProduction).IsAssignableFrom(componentConfigType))
                        foreach (var componentConfig in mapObjectType.componentsConfigs[componentConfigType].Values)
                        {
                            // Configs under a production key that are not production config data
                            // are skipped.
                            if (!(componentConfig is MapObjectComponentProduction.ComponentConfigData prodConfig)) continue;
                            if (!prodConfig.productionTypes.Contains(this)) continue;
                            containing.Add(mapObjectType);
                            breakLoop = true;
                            break;
                        }

                    if (breakLoop) break;
                }

            return containing;
        }

        /// <summary>
        /// Widgets are added in a fixed order: title, name, harvest note, categories, producing
        /// buildings, required add-ons, the cost and output area, the description, then upkeep.
        /// </summary>
        private IEnumerable<DisplayBuilderWidgetData> GetComplexHover()
        {
            var datas = new List<DisplayBuilderWidgetData>();

            datas.AddTitleWithIcon("general.production-recipe".GetText(),
                Utils.GetSprite("Sprites/Construction", "buildcat_production"));
            datas.AddSubtitle(Name);

            if (IsHarvest)
                datas.AddText("productions.is-harvest".GetText());

            if (ModifierSpecifiers.Count > 0)
            {
                var sb = new MyStringBuilder();
                // Specifiers with no display text are dropped, and the categories line is added
                // only when at least one remains.
                var specifiers = ModifierSpecifiers.Select(x => x.GetSpecifierText()).Where(x => !string.IsNullOrEmpty(x))
                    .ToArray();

                if (specifiers.Length > 0)
                {
                    sb.AddTextNextLine("general.categories".GetText() + " " + string.Join(", ", specifiers));
                    datas.AddText(sb.ToString());
                }
            }

            datas.AddSubtitle("general.produced-at".GetText(""));

            // Buildings with a construction type get an icon slab; the others fall back to plain
            // name text.
            foreach (var building in ContainingBuildings)
            {
                var constructionType = building.GetConstruction();
                if (constructionType != null)
                {
                    datas.AddIconTextSlab(constructionType);
                }
                else
                {
                    datas.AddText(building.Name);
                }
            }

            datas.AddSeparator();

            // The add-on section appears only when the config listed at least one required
            // upgrade.
            if (RequiredUpgrades.Count > 0)
            {
                var container = new MyContainer<BuildingUpgradeType>(RequiredUpgrades);
                datas.AddSubtitle("general.requires-addon".GetText());
                datas.AddIconTextSlabList(container, false);
            }

            datas.AddProductionArea(Costs, ProducedItems);
            datas.AddText(Description);

            // Assigned costs are added onto MakeCopy's result rather than onto UpkeepCosts
            // directly. For example, upkeep {A: 0.5} with assigned {B: 2} shows both A 0.5 and B 2
            // in one upkeep area.
            var upkeep = UpkeepCosts.MakeCopy();
            foreach (var itemInstance in AssignedCosts) upkeep.Add(itemInstance.ItemType, itemInstance.Amount);

            // The upkeep section, with its separator, is shown only when the combined inventory
            // has entries.
            if (upkeep.values.Count > 0)
            {
                datas.AddSeparator();
                datas.AddSubtitle("widgets.upkeep.hover-title".GetText(""));
                datas.AddProductionArea(upkeep, null);
            }

            return datas;
        }

        /// <summary>
        /// Reads "required-upgrades" from this recipe's config; reached only through the lazy
        /// RequiredUpgrades property.
        /// </summary>
        private HashSet<BuildingUpgradeType> GetRequiredUpgrades()
        {
            return configEntity.ParseSetType<BuildingUpgradeType>("required-upgrades");
        }
    }
}

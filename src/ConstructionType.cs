/*
 * Defines a buildable construction read from the "constructions" config section. LoadFromConfig
 * resolves the map object it places, its costs, category, limits and sound. It builds an icon,
 * with a level badge merged on when one exists, and copies name and descriptions from that map
 * object. Costs are exposed raw or through GetModifiedCosts, which scales them by the
 * "build-costs" stat modifiers. One private GetComplexHover builds the widget list for three
 * views, the gamepedia, the build info window and the generic hover, chosen by two flags;
 * AddProductions and AddUpgrades add sections to some of them. LoadFromConfig has to run before
 * any hover or cost call, since ConstructedObject and Costs stay null until then.
 */
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using Infrastructure;
using static RalsaNo.MapObjectComponentUpkeep;

namespace RalsaNo
{
    public class ConstructionType : UnlockRequiringType, ITextSlabContent, IGamepediaEntry, IIdentifiable, IHasIcon, IHasComplexHover
    {
        public MapObjectType ConstructedObject { get; protected set; }
        public Inventory Costs { get; protected set; }
        public float BuildTime { get; protected set; }
        public bool RandomRotation { get; protected set; }
        public ConstructionCategoryType Category { get; protected set; }
        public int ExpValue { get; protected set; }
        public string BuildSound { get; protected set; }
        public virtual HashSet<string> MissionsOnBuild { get; protected set; }
        /// <summary>
        /// Each read creates a new delegate bound to the parameterless overload, i.e. the generic
        /// hover with both flags false, which ends with the modified costs.
        /// </summary>
        public System.Func<IEnumerable<DisplayBuilderWidgetData>> HoverGenericGetter => new(GetComplexHover);
        /// <summary>
        /// Builds a fresh list on every read with only buildInfoWindow set, so no costs are shown
        /// and component info is suppressed.
        /// </summary>
        public IEnumerable<DisplayBuilderWidgetData> HoverBuildInfo => GetComplexHover(false, true);
        /// <summary>
        /// Holds -1 when the config has no "max-amount" entry.
        /// </summary>
        public int MaxAmount { get; protected set; }
        public bool ShowInBuildMenu { get; protected set; }
        public bool DoesRefund { get; protected set; }

        /// <summary>
        /// Modified costs come first, then this type's own component descriptions, then those of
        /// the constructed object, each in its own paragraph.
        /// </summary>
        public override string TextSlabHover => new MyStringBuilder()
            .AddText(TextConstants.Costs)
            .AddTextNextLine(GetModifiedCosts().ToString())
            .AddTextNextParagraph(GetAllComponentsDescriptions())
            .AddTextNextParagraph(ConstructedObject.GetAllComponentsDescriptions())
            .ToString();

        protected override string TypeConfigKey => "constructions";

        public override void LoadFromConfig()
        {
            base.LoadFromConfig();
            // The sprite name defaults to "build_<Key>", and "build_missingimage" in
            // Sprites/Construction is the fallback.
            Icon = Utils.GetSpriteWithFallback("Sprites/Construction", configEntity.GetValueOrDefault(ConfigConstants.PropertySprite, $"build_{Key}"), "build_missingimage");
            // "level-icon" defaults to 0; a sprite is merged onto the icon only when
            // GetLevelSprite returns one, and the small-icon check below uses Icon.name after this
            // merge.
            Sprite levelSprite = GameUtils.GetLevelSprite(configEntity.GetValueOrDefault("level-icon", 0), 2);
            if (levelSprite != null)
            {
                Icon = Utils.CombineSprites(Icon, levelSprite);
            }
            ConstructedObject = configEntity.GetValue<MapObjectType>(ConfigConstants.PropertyMapObject);
            Costs = GameUtils.ParseInventory(configEntity.ParseDictionary<int>(ConfigConstants.PropertyCosts));
            BuildTime = configEntity.GetValueOrDefault(ConfigConstants.PropertyTime, 0f);
            BuildTime = 0;
            RandomRotation = configEntity.GetValueOrDefault(ConfigConstants.PropertyRandomRotation, false);
            Category = configEntity.GetValue<ConstructionCategoryType>(ConfigConstants.PropertCategory);
            ExpValue = configEntity.GetValueOrDefault(ConfigConstants.PropertyExperienceValue, 0);
            BuildSound = configEntity.GetValueOrDefault("build-sound", "place_building");
            MissionsOnBuild = configEntity.ParseSetType<string>("missions-on-build");

            UnlockTypeIcon = Utils.GetSprite("Sprites/Ui", "unlock-type-build");
            MaxAmount = configEntity.GetValueOrDefault("max-amount", -1);
            ShowInBuildMenu = configEntity.GetValueOrDefault("show-in-build-menu", true);
            DoesRefund = configEntity.GetValueOrDefault("gives-refund", true);

            // A missing "<icon name>_small" sprite only logs a warning and loading continues.
            if (Utils.GetSprite("Sprites/Small", Icon.name + "_small", loggingEnabled: true) == null)
            {
                Debug.LogWarning("Construction icon missing small: " + Key);
            }

            // These overwrite whatever base.LoadFromConfig set for name and descriptions, and they
            // need ConstructedObject to be non-null by this point.
            Name = ConstructedObject.Name;
            Description = ConstructedObject.Description;
            _fullDesc = ConstructedObject.FullDescription;
        }

        public void DoDisplay(DisplayBuilderScript displayBuilder)
        {
            // Gamepedia view: shows the unmodified Costs together with productions and upgrades.
            displayBuilder.Initialize(GetComplexHover(true, false));
        }

        public Inventory GetModifiedCosts()
        {
            // Until the modifiers manager exists, the base costs are returned unchanged.
            if (StatModifiersManager.Instance == null) return Costs;
            float multiUnclamped = 1f;
            // Modifiers are applied to a neutral 1.0, scoped by the constructed object's
            // specifiers, and the result is clamped from below at 0.3, so costs can fall by at
            // most 70%. For example, a result of 0.2 becomes 0.3.
            float multiplier = Mathf.Max(0.3f, StatModifiersManager.Instance.ApplyModifiers(multiUnclamped, null, "build-costs", ConstructedObject.ModifierSpecifiers));
            // When the multiplier is effectively 1, the shared Costs instance itself is returned
            // rather than a copy.
            if (Utils.FloatEqual(multiplier, multiUnclamped))
            {
                return Costs;
            }
            // Only a copy is multiplied, so Costs keeps its config values; each amount is rounded
            // up, e.g. 7 × 0.5 = 3.5 becomes 4.
            Inventory inventory = Costs.MakeCopy();
            inventory.Multiply(multiplier, Mathf.CeilToInt);
            return inventory;
        }

        private IEnumerable<DisplayBuilderWidgetData> GetComplexHover()
        {
            return GetComplexHover(false, false);
        }

        /// <summary>
        /// With gamepedia set: title, icon and description, raw costs, productions, upgrades and
        /// object data. With buildInfoWindow set: title, icon and description, productions, and
        /// object data with info suppressed. With neither: blueprint header, name, description,
        /// object data and modified costs. With both set, the gamepedia sections appear and info is
        /// suppressed.
        /// </summary>
        private IEnumerable<DisplayBuilderWidgetData> GetComplexHover(bool gamepedia, bool buildInfoWindow)
        {
            List<DisplayBuilderWidgetData> list = new List<DisplayBuilderWidgetData>();
            if (gamepedia || buildInfoWindow)
            {
                DisplayBuilderExtentions.AddTitle(list, Name);
                DisplayBuilderExtentions.AddIconAndDesc(list, Icon, Description);
                if (gamepedia)
                {
                    DisplayBuilderGameExtensions.AddCostsAndCreateCostsContainer(list, Costs, GameUtils.SharedInventory);
                }
            }
            else
            {
                DisplayBuilderExtentions.AddTitleWithIcon(list, TextUtils.GetText("general.construction-blueprint"), Utils.GetSprite("Sprites/Buttons", "main_button_build"));
                DisplayBuilderExtentions.AddSubtitle(list, Name);
                DisplayBuilderExtentions.AddText(list, Description);
            }
            if (gamepedia || buildInfoWindow)
            {
                AddProductions(list);
                if (gamepedia)
                {
                    AddUpgrades(list);
                }
            }

            if (buildInfoWindow)
            {
                // This static flag is read while the object's description data is built below; it
                // is set only for the build info window and cleared right after, so the other
                // views are not affected.
                ComponentConfigData.dontShowInfo = true;
            }
            list.AddRange(ConstructedObject.GetDisplayBuilderDescriptionData());
            ComponentConfigData.dontShowInfo = false;

            if (buildInfoWindow == false && gamepedia == false)
            {
                // Only the generic hover shows the modifier-adjusted costs; the gamepedia adds the
                // base Costs earlier.
                DisplayBuilderGameExtensions.AddCostsAndCreateCostsContainer(list, GetModifiedCosts(), GameUtils.SharedInventory);
            }

            return list;
        }

        /// <summary>
        /// Gathers production configs from every component type assignable to
        /// MapObjectComponentProduction, subclasses included. Only entries that are actually its
        /// ComponentConfigData are kept.
        /// </summary>
        private void AddProductions(List<DisplayBuilderWidgetData> hoverData)
        {
            if (ConstructedObject.componentsConfigs == null)
            {
                return;
            }

            var componentProductions = new List<MapObjectComponentProduction.ComponentConfigData>();
            foreach (var keyValuePair in ConstructedObject.componentsConfigs)
            {
                var t = keyValuePair.Key;
                if (typeof(MapObjectComponentProduction).IsAssignableFrom(t))
                {
                    foreach (var configData in keyValuePair.Value.Values)
                    {
                        if (configData is MapObjectComponentProduction.ComponentConfigData pcc)
                        {
                            componentProductions.Add(pcc);
                        }
                    }
                }
            }

            if (componentProductions.Count == 0)
            {
                return;
            }

            // Only unlocked production types are listed; when none are unlocked, no separator or
            // subtitle is added.
            var iconData = new MyContainer<IIconTextSlabData>();
            foreach (var componentProduction in componentProductions)
            {
                foreach (var iconTextSlabData in componentProduction.productionTypes)
                {
                    if (iconTextSlabData.IsUnlocked)
                    {
                        iconData.Add(iconTextSlabData);
                    }
                }
            }
            if (iconData.Count > 0)
            {
                DisplayBuilderExtentions.AddSeparator(hoverData);
                DisplayBuilderExtentions.AddSubtitle(hoverData, TextUtils.GetText("windows.gamepedia.production-tab"));
                DisplayBuilderGameExtensions.AddIconTextSlabList(hoverData, iconData);
            }
        }

        /// <summary>
        /// Lists the unlocked upgrades of the constructed object's upgrade component under an
        /// upgrades subtitle. Nothing is added when there is no component or when no upgrade is
        /// unlocked.
        /// </summary>
        private void AddUpgrades(List<DisplayBuilderWidgetData> hoverData)
        {
            if (ConstructedObject.UpgradeComp == null)
            {
                return;
            }
            var allUpgrades = ConstructedObject.UpgradeComp.AllUpgrades;
            var iconData = new MyContainer<IIconTextSlabData>();
            foreach (var upgradesType in allUpgrades)
            {
                if (upgradesType.IsUnlocked)
                {
                    iconData.Add(upgradesType);
                }
            }
            if (iconData.Count > 0)
            {
                DisplayBuilderExtentions.AddSeparator(hoverData);
                DisplayBuilderExtentions.AddSubtitle(hoverData, TextUtils.GetText("windows.gamepedia.upgrades-tab"));
                DisplayBuilderGameExtensions.AddIconTextSlabList(hoverData, iconData);
            }
        }

        /// <summary>
        /// These explicit implementations return the base class Name and Id through
        /// IGamepediaEntry.
        /// </summary>
        string IGamepediaEntry.Name => base.Name;

        int IGamepediaEntry.Id => base.Id;
    }
}

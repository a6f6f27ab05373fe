/*
 * Describes a crafting recipe from the "crafting" config. LoadFromConfig parses the produced items
 * into a private inventory, expects exactly one item type there, and takes its first entry as
 * CraftedItem. The crafted item's type supplies name, descriptions and icon when the recipe's own
 * text or sprite is missing, and it always supplies the level icon. Costs, time, category, loot
 * and ruins settings are read as well. The plain hover text is the crafted item's hover. The
 * complex hover shows a header, the name, the produced items, the full description and costs,
 * preferring the costs reported by the crafting manager.
 */
using System.Collections.Generic;
using System.Linq;
using Infrastructure;
using UnityEngine;

namespace RalsaNo
{
    public class CraftingType : UnlockRequiringType, IGamepediaEntry, IIdentifiable, IIconTextSlabData, IHasIcon, IHasLevelIcon, IHasComplexHover
    {
        /// <summary>
        /// Kept as a whole inventory so the complex hover can list the produced items with their
        /// amounts.
        /// </summary>
        private Inventory _craftedItemInv;


        public Inventory Costs { get; protected set; }
        public float ProductionTime { get; protected set; }
        public CraftingCategoryType Category { get; protected set; }
        public Sprite LevelIcon { get; protected set; }
        public System.Func<IEnumerable<DisplayBuilderWidgetData>> HoverGenericGetter => new(GetComplexHover);
        public ItemType UpgradedItem { get; protected set; }
        public float IncreasingCostsMul { get; protected set; }
        public string LootCategory { get; protected set; }
        public int LootDifficulty { get; protected set; }
        public bool IgnoreDifficultyInChances { get; protected set; }
        public string PreferredType { get; protected set; }
        public bool IsTeslacratsPowerCrafting { get; protected set; }
        public bool OnlyCraftOnce { get; protected set; }
        public IReadOnlyItemInstance CraftedItem { get; protected set; }
        public bool UseForScrapValue { get; protected set; }

        protected override string TypeConfigKey => "crafting";

        public override void LoadFromConfig()
        {
            base.LoadFromConfig();
            _craftedItemInv = GameUtils.ParseInventory(configEntity.ParseDictionary<int>(ConfigConstants.PropertyProducedItems));
            // A recipe producing zero or several item types only logs an error; loading continues
            // with the first entry below.
            if (_craftedItemInv.TypesCount != 1)
            {
                Debug.LogErrorFormat("Crafting recipe {0} creates more or less than one item - not supported. Count: " + _craftedItemInv.Count(), new object[]
                {
                    Key
                });
            }
            CraftedItem = _craftedItemInv.First();
            Costs = GameUtils.ParseInventory(configEntity.ParseDictionary<int>(ConfigConstants.PropertyCosts));
            ProductionTime = configEntity.GetValueOrDefault(ConfigConstants.PropertyTime, 0f);
            UpgradedItem = configEntity.GetValueOrDefault<ItemType>("upgraded-item");


            // The text key defaults to "crafting.<Key>". When a name exists for it, Name comes
            // from that key and both descriptions use its desc, or null if there is none.
            // Otherwise all three come from the crafted item type. For example, a key with a name
            // but no desc leaves Description null instead of falling back to the item.
            string name = configEntity.GetValueOrDefault(ConfigConstants.PropertyName, $"crafting.{Key}");
            Name = TextUtils.HasName(name) ? TextUtils.GetName(name) : CraftedItem.ItemType.Name;
            Description = TextUtils.HasName(name) ? TextUtils.HasDesc(name) ? TextUtils.GetDesc(name) : null : CraftedItem.ItemType.Description;
            _fullDesc = TextUtils.HasName(name) ? TextUtils.HasDesc(name) ? TextUtils.GetDesc(name) : null : CraftedItem.ItemType.FullDescription;

            string spriteNameKey = configEntity.GetValueOrDefault(ConfigConstants.PropertySprite, $"crafting_{Key}");
            // The sprite key defaults to "crafting_<Key>"; when the lookup returns null, the
            // crafted item's icon is used.
            Icon = Utils.GetSpriteWithFallback("Sprites/Items", spriteNameKey) ?? CraftedItem.ItemType.Icon;
            LevelIcon = ((IHasItemType)CraftedItem).ItemType.LevelIcon;
            // A multiplier of 1 is the default when "increasing-costs-mul" is absent.
            IncreasingCostsMul = configEntity.GetValueOrDefault("increasing-costs-mul", 1f);
            IsTeslacratsPowerCrafting = configEntity.GetValueOrDefault("teslacrats-power-crafting", false);
            OnlyCraftOnce = configEntity.GetValueOrDefault("single-use", false);
            LootCategory = configEntity.GetValueOrDefault<string>("loot-category");
            PreferredType = configEntity.GetValueOrDefault<string>("ruins-type");
            // When absent, difficulty is 0 and "ignore-diff-in-chance" is false, since both use
            // the type's default.
            LootDifficulty = configEntity.GetValueOrDefault<int>("difficulty");
            IgnoreDifficultyInChances = configEntity.GetValueOrDefault<bool>("ignore-diff-in-chance");
            Category = configEntity.GetValue<CraftingCategoryType>("category");

            UnlockTypeIcon = Utils.GetSprite("Sprites/Ui", "unlock-type-crafting");
            UseForScrapValue = configEntity.GetValueOrDefault("use-for-scrap-value", true);
        }

        /// <summary>
        /// Shows the same list that HoverGenericGetter produces.
        /// </summary>
        public void DoDisplay(DisplayBuilderScript displayBuilder)
        {
            displayBuilder.Initialize(GetComplexHover());
        }

        public string GetDisplayText()
        {
            return Name;
        }

        /// <summary>
        /// The extras argument is ignored.
        /// </summary>
        public override string GenerateHoverText(string extras = null)
        {
            return CraftedItem.Hover;
        }

        private IEnumerable<DisplayBuilderWidgetData> GetComplexHover()
        {
            List<DisplayBuilderWidgetData> list = new List<DisplayBuilderWidgetData>();
            DisplayBuilderExtentions.AddTitleWithIcon(list, TextUtils.GetText("general.crafting-recipe"), Utils.GetSprite("Sprites/Buttons", "main_button_crafting"));
            DisplayBuilderExtentions.AddSubtitle(list, Name);
            DisplayBuilderGameExtensions.AddItemList(list, _craftedItemInv);
            DisplayBuilderExtentions.AddText(list, FullDescription);
            // When the crafting manager exists and returns a non-null value, its costs for this
            // recipe are shown; otherwise the base Costs are used.
            DisplayBuilderGameExtensions.AddCostsAndCreateCostsContainer(list, SystemsManager.Instance.CraftingManager?.GetCraftingCosts(this) ?? Costs, GameUtils.SharedInventory);
            return list;
        }

        string IGamepediaEntry.Name => base.Name;

        int IGamepediaEntry.Id => base.Id;
    }
}

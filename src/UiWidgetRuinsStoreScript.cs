/*
 * Shows a ruin store's charges and two actions: opening a crafting window limited to the store's
 * entries, and scrapping the ruin for loot. The charge text and the scrap button's enabled state
 * are set only in Initialize, from the values at that moment.
 */
using System.Collections.Generic;
using UnityEngine;
using Infrastructure;

namespace RalsaNo
{
    public class UiWidgetRuinsStoreScript : UiWidgetBase
    {
        [SerializeField]
        protected TextButtonSlabScript openStoreButton;
        [SerializeField]
        protected TextButtonSlabScript scrapButton;
        [SerializeField]
        protected TMPro.TextMeshProUGUI chargesText;

        protected MapObjectComponentRuinStore storeComponent;

        public static UiWidgetRuinsStoreScript Create(MapObjectComponentRuinStore storeComponent)
        {
            var obj = UnityEngine.Object.Instantiate(ResourceLoader<UiWidgetRuinsStoreScript>.GetResource("Prefabs/UiWidgets", "SelectedWidgetRuinsStore"));
            obj.Initialize(storeComponent);
            return obj;
        }

        public void Initialize(MapObjectComponentRuinStore storeComponent)
        {
            this.Unregister();

            this.storeComponent = storeComponent;

            // The helper receives the charge count together with 1 as the amount to compare it
            // with.
            this.chargesText.text = TextUtils.GetText("windows.crafting.charges", GameUtils.GetTextRedIfNotENough(storeComponent.GetCharges(), 1));

            this.openStoreButton.SetActionOnly(OpenStoreWindow);
            this.scrapButton.SetActionOnly(ScrapRuins);

            this.scrapButton.Enabled = storeComponent.CanScrap();
        }

        private void OpenStoreWindow()
        {
            // Sets drop duplicates, so a crafting listed in several sets, and each category, is
            // passed to the window only once.
            var categories = new HashSet<CraftingCategoryType>();
            var craftings = new HashSet<CraftingType>();
            foreach (var set in this.storeComponent.GetSets())
            {
                foreach (var crafting in this.storeComponent.GetSetEntries(set))
                {
                    craftings.Add(crafting);
                    categories.Add(crafting.Category);
                }
            }
            SystemsManager.Instance.PanelManager.OpenCraftingWindowSpecific(categories, craftings, storeComponent, true);
        }

        private void ScrapRuins()
        {
            while (storeComponent.DecreaseCharge()) { };
            var loot = storeComponent.LootSet.GenerateLoot(null);
            // The loot is dropped at the player unit's position rather than at the ruin, and the
            // panel is closed afterwards.
            PlayerCharacter.Instance.PlayerUnit.MapInstance.LootPickupSystem.AddLoot(loot, PlayerCharacter.Instance.PlayerUnit.CenterPosition);
            AudioManager.PlayClipAtCamera("scrap-ruins");
            SystemsManager.Instance.PanelManager.ClosePanel();
        }
    }
}

/*
 * A crafting window that lists the recipes of the selected category tab, shows the costs, produced
 * item and details of the chosen recipe, and crafts it when the button is clicked. Initialize must
 * run first. It wires the recipe list's filter, click, slab and sort callbacks to this window's
 * fields, then ResetCategories builds the tabs and selects the first one. SelectCategory clears
 * the recipe selection and calls RefreshDisplay. SetContents can later narrow categories and
 * recipes, allow locked or used single recipes, and attach a charges manager that limits crafts.
 * Update re-reads the produced count and the craft button state every frame.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Infrastructure;
using TMPro;
using UnityEngine;

namespace RalsaNo
{
    public class CraftingWindowScript : WindowPanelBaseScript
    {
        [SerializeField] protected IconTextAutoListScript recipesList;
        [SerializeField] protected TextButtonSlabScript craftButton;

        [SerializeField] protected GameObject infoObj;

        [SerializeField] protected TextMeshProUGUI infoTitle;

        [SerializeField] protected IconTextAutoListScript costsList;
        [SerializeField] protected IconTextSlabScript producedItemSlab;

        [SerializeField] protected DisplayBuilderScript infoDisplayBuilder;

        [SerializeField] protected GameObject chargesArea;
        [SerializeField] protected TextMeshProUGUI chargesText;

        [SerializeField] protected TabButtonSlabScript categoryButtonPrefab;
        /// <summary>
        /// Maps each category key to its tab button. ResetCategories rebuilds it, and
        /// SelectCategory walks it to unselect every tab before selecting one.
        /// </summary>
        [SerializeField] protected Dictionary<string, TabButtonSlabScript> categoryButtonInstances;
        [SerializeField] protected GameObject categoryButtonsContainer;

        protected CraftingManager craftingManager;

        protected CraftingCategoryType selectedCategory;
        protected CraftingType selected;
        /// <summary>
        /// A component added to this GameObject for the selected recipe only. RefreshSelected
        /// replaces it each time, and Close destroys it.
        /// </summary>
        protected CostsContainer costsAdapter;

        /// <summary>
        /// Null means no recipe filter. Otherwise only recipes contained in the set are listed.
        /// </summary>
        protected HashSet<CraftingType> filterRecipes;

        protected IconTextSlabData producedSlabData;

        protected IChargesManager chargesManager;

        protected bool allowLocked;
        protected bool showUsedSingle;

        /// <summary>
        /// Polls every frame so the owned count shown for the produced item and the craft button's
        /// enabled state follow inventory and charge changes.
        /// </summary>
        protected void Update() {
            RefreshSelectedText();
        }

        public void Initialize(CraftingManager craftingManager) {
            Initialize(TextUtils.GetText("windows.crafting.title"));
            
            this.craftingManager = craftingManager;

            this.craftButton.Initialize(actions: new UnityActions() {
                onClick = PerformCraft
            });

            // A recipe is listed only if it is in the selected category, is unlocked or
            // allowLocked is set, passes filterRecipes, has no unmet prerequisite for its crafted
            // item type, and is not an already used single recipe unless showUsedSingle is set.
            // Where is deferred, so selectedCategory, allowLocked, filterRecipes and
            // showUsedSingle are read when the query is enumerated, not when it is built here.
            recipesList.Initialize(craftingManager.AllCrafting.Where(
                craftCopy =>
                {
                    if (craftCopy.Category != this.selectedCategory
                        || !craftCopy.IsUnlocked && !allowLocked)
                    {
                        return false;
                    }

                    if (filterRecipes != null && !filterRecipes.Contains(craftCopy))
                    {
                        return false;
                    }

                    if (craftingManager.GetUnmetPrereq(craftCopy.CraftedItem.ItemType) != null)
                    {
                        return false;
                    }

                    return showUsedSingle || !craftingManager.IsSingleAndUsed(craftCopy);
                }
            ));

            recipesList.getActions = (x) => new UnityActions()
            {
                onClick = () => SelectCrafting(x as CraftingType)
            };

            recipesList.slabInitialized = this.SlabInitialized;
            // The callback ignores its argument, so it returns true for every slab.
            recipesList.getDisableAllHovers = (x) => true;
            // A two-valued sort key: available recipes get 0 and all others get 100000000, which
            // splits the list into an available band and an unavailable band.
            recipesList.Sort = (x) => IsAvailable(x as CraftingType) ? 0 : 100000000;
            
            allowLocked = false;

            // With null arguments every manual category is shown (or every category when the debug
            // unlock flag is set), and the charges manager is cleared.
            ResetCategories(null, null);
        }

        /// <summary>
        /// A null categories set falls back to all manual categories. A null recipes set turns the
        /// recipe filter off. A null charges manager hides the charges area and removes the charge
        /// limit.
        /// </summary>
        public void SetContents(HashSet<CraftingCategoryType> categories, HashSet<CraftingType> recipes, IChargesManager charges, bool allowLocked, bool showUsedSingle) {
            this.filterRecipes = recipes;
            this.allowLocked = allowLocked;
            this.showUsedSingle = showUsedSingle;

            ResetCategories(categories, charges);
        }

        /// <summary>
        /// Removes the per-recipe costs component so it is not left on the window's GameObject
        /// after closing.
        /// </summary>
        public override void Close() {
            if(costsAdapter != null) {
                Destroy(costsAdapter);
            }
            
            base.Close();
        }

        /// <summary>
        /// Greys out or enables each recipe slab as it is built. Data that is not a CraftingType is
        /// left untouched.
        /// </summary>
        private void SlabInitialized(IconTextSlabBase slab, IIconTextSlabData data, int index) {
            var craft = data as CraftingType;
            if(craft == null)
                return;

            slab.SetAvailable(IsAvailable(craft));
        }

        private bool IsAvailable(CraftingType craft)
        {
            // With no charges manager, GetCharges is never called and null != 0 is true, so there
            // is no charge limit. With a manager, only a charge count of exactly 0 blocks the
            // recipe.
            return this.craftingManager.CanPerformCraft(craft) && this.chargesManager?.GetCharges() != 0 && !this.IsRequiresActivation();
        }

        protected override void RefreshDisplay() {
            base.RefreshDisplay();
            this.recipesList.ResetDisplay();
            
            this.chargesArea.SetActive(this.chargesManager != null);
            // The charges text is only written when a charges manager exists. It passes 1 as the
            // needed amount to the colouring helper.
            if(this.chargesArea.activeSelf)
                this.chargesText.text = TextUtils.GetText("windows.crafting.charges", GameUtils.GetTextRedIfNotENough(this.chargesManager.GetCharges(), 1));

            // Runs after the charges text is set, so the activation message replaces it.
            // IsRequiresActivation is false without a charges manager, so the message only appears
            // when the charges area is visible.
            if (IsRequiresActivation()) {
                this.chargesText.text = GameUtils.GetTextWithColor(
                        TextUtils.GetText("windows.crafting.not-activated"),
                        "#E27D7F"
                );
            }

            RefreshSelected();
        }

        /// <summary>
        /// True only when the charges manager is a MapObjectComponent whose map object has a
        /// requires-activation component whose status is not Activated. It is false for a null
        /// manager, a manager of another type, or a map object without that component.
        /// </summary>
        protected bool IsRequiresActivation() {
            var chargesManagerComponent = chargesManager as MapObjectComponent;
            if (chargesManagerComponent != null)
            {
                var requiresActivation = chargesManagerComponent.MapObject.GetComponentOfType<MapObjectComponentRequiresActivation>();
                if(requiresActivation is not null && requiresActivation.Status != MapObjectComponentRequiresActivation.ActivationStatus.Activated)
                    return true;
            }

            return false;
        }

        protected void RefreshSelected() {
            // The info panel is hidden while nothing is selected. SelectCategory clears the
            // selection, so switching tabs hides the panel.
            this.infoObj.SetActive(this.selected != null);
            if (this.selected != null)
            {
                this.infoTitle.text = this.selected.Name;
                
                // The previous costs component is destroyed before a new one is added, so only the
                // latest recipe's component stays.
                if (this.costsAdapter != null)
                {
                    Destroy(this.costsAdapter);
                }

                this.costsAdapter = gameObject.AddComponent<CostsContainer>();
                this.costsAdapter.Initialize(this.craftingManager.GetCraftingCosts(this.selected), GameUtils.SharedInventory);
                // Supplies GetEquippedCount as an extra source for the have amounts, on top of the
                // shared inventory.
                this.costsAdapter.SetExtraHave(GetEquippedCount);
                this.costsList.Initialize(this.costsAdapter);
                this.costsList.ResetDisplay();

                var craft = this.selected.CraftedItem;
                
                // The count text pairs the craft amount with the owned amount, for example "x2
                // [5]".
                this.producedSlabData = GameUtils.CreateIconTextSlabDataFromItem(craft.ItemType, this.GetCountText(craft.ItemType, craft.Amount));
                this.producedItemSlab.Initialize(this.producedSlabData);
                
                var builder = craft.ItemType.GetComplexHover(false, true);
                builder.RemoveAt(0);
                if (this.selected.IsTeslacratsPowerCrafting)
                {
                    // The multiplier is formatted with "0.##": 1.5 gives "1.5", 2 gives "2", and
                    // 1.256 gives "1.26".
                    builder.AddText(TextUtils.GetText("windows.crafting.teslacrats-mul-addition", 
                        SystemsManager.Instance.CraftingManager.TeslacratsPowerMul.ToString("0.##")), false);
                }

                this.infoDisplayBuilder.Initialize(builder);
            }
        }

        protected void RefreshSelectedText() {
            if (this.selected != null && this.producedSlabData != null)
            {
                var craft = this.selected.CraftedItem;
                this.producedSlabData.SetText(this.GetCountText(craft.ItemType, craft.Amount));
                this.producedItemSlab.Refresh();
            }

            if (this.selected != null)
            {
                // Unlike IsAvailable, this does not check activation. PerformCraft handles that
                // case itself by playing an error sound.
                this.craftButton.Enabled = this.craftingManager.CanPerformCraft(this.selected) && this.chargesManager?.GetCharges() != 0;
            }
        }

        protected string GetCountText(ItemType itemType, int craftAmount) {
            return $"x{craftAmount} [{GameUtils.GetPlayerItemAmount(itemType)}]";
        }

        /// <summary>
        /// Checks run in order: activation first, then the charge is decremented before the craft.
        /// A failed decrement plays an error and stops. The craft call is told whether a charges
        /// manager is present. Only a successful craft plays the sound and rebuilds the whole
        /// display, including list availability and costs.
        /// </summary>
        protected void PerformCraft()
        {
            if (IsRequiresActivation())
            {
                AudioManager.PlayError();
                return;
            }
            
            if (chargesManager != null) {
                var consume = this.chargesManager.DecreaseCharge();
                if (!consume) {
                    AudioManager.PlayError();
                    return;
                }
            }

            if (craftingManager.PerformCraft(this.selected, chargesManager != null))
            {
                AudioManager.PlayClipAtCamera("crafting");
                RefreshDisplay();
            }
        }

        /// <summary>
        /// Finds the slabs of the new and old recipes by comparing Keys across all listed items.
        /// Clicking the already selected recipe matches the first branch, so oldSlab stays null and
        /// the same slab is just marked selected again.
        /// </summary>
        protected void SelectCrafting(CraftingType recipe)
        {
            IconTextSlabBase oldSlab = null, newSlab = null;

            foreach (var item in this.recipesList.AllItems)
            {
                if (item.Key == recipe.Key)
                {
                    newSlab = this.recipesList.GetSlab(item);
                }
                else if(this.selected != null && item.Key == this.selected.Key)
                {
                    oldSlab = this.recipesList.GetSlab(item);
                }
            }

            this.selected = recipe;
            (oldSlab as SelectableIconTextSlabScript)?.SetSelected(false);
            (newSlab as SelectableIconTextSlabScript)?.SetSelected(true);

            RefreshSelected();
        }

        /// <summary>
        /// Destroys the old tab buttons, creates a tab for each category, then selects the first
        /// one. The categories set must not be empty, or First throws. pressedButton and First both
        /// take the first element enumerated from the same set, so the selected tab matches the
        /// selected category.
        /// </summary>
        protected void ResetCategories(HashSet<CraftingCategoryType> categories, IChargesManager charges) {
            this.categoryButtonInstances = new Dictionary<string, TabButtonSlabScript>();
            this.chargesManager = charges;

            if (categories == null)
            {
                categories = TypesManager.Instance.GetAllEntities<CraftingCategoryType>().Where(x => x.IsManual || DebugSettings.Instance.unlockAllBuildings).ToHashSet();
            }

            TabButtonSlabScript pressedButton = null;

            this.categoryButtonsContainer.transform.DestroyChildren();

            foreach (var category in categories)
            {
                var categoryCopy = category;

                var tabButton = Utils.InstantiateChild<TabButtonSlabScript>(this.categoryButtonPrefab, this.categoryButtonsContainer.transform);
                tabButton.Initialize(
                    new TextSlabContent(category.Name, category.TextSlabHover, category.Key),
                    actions: new UnityActions()
                    {
                        onClick = () => SelectCategory(categoryCopy, tabButton)
                    });

                // The category key is the dictionary key, so it must be unique per category, or a
                // later tab overwrites an earlier entry.
                this.categoryButtonInstances[category.Key] = tabButton;

                if (pressedButton == null)
                {
                    pressedButton = tabButton;
                }
            }

            SelectCategory(categories.First(), pressedButton);
        }

        /// <summary>
        /// Unselects every tab, selects the clicked one, and clears the recipe selection.
        /// RefreshDisplay then rebuilds the list for the new category and hides the info panel.
        /// </summary>
        protected void SelectCategory(CraftingCategoryType category, TabButtonSlabScript tabButton) {
            foreach (var button in this.categoryButtonInstances.Values)
            {
                button.SetSelected(false);
            }
            tabButton.SetSelected(true);

            this.selectedCategory = category;
            this.selected = null;

            RefreshDisplay();
        }

        /// <summary>
        /// Used by the costs component to count an equipped item toward what the player has.
        /// </summary>
        protected int GetEquippedCount(ItemType item) {
            return PlayerCharacter.Instance.GetOneIfEquipped(item);
        }
    }
}

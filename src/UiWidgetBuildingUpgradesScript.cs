using System.Collections.Generic;
using System.Linq;
using Infrastructure;
using UnityEngine;
using UnityEngine.UI;

namespace RalsaNo
{
    /// <summary>
    /// Widget to show the upgrades available on a building. Allows filtering out upgrades from rendering.
    /// </summary>
    public class UiWidgetBuildingUpgradesScript : UiWidgetBase
    {
        [SerializeField] protected ButtonsPanelScript upgradeButtons;
        [SerializeField] protected TMPro.TextMeshProUGUI noUnlocksText;

        protected MapObjTypeComponentUpgradable component;
        protected MapObject obj;
        protected Dictionary<BuildingUpgradeType, HudButtonData> buttonDatas;
        protected Dictionary<BuildingUpgradeType, HudButtonScript> buttonScripts;

        /// <summary>
        /// Creates the object without adding it to any canvas (adding to canvas is done in the display builder). 
        /// </summary>
        public static UiWidgetBuildingUpgradesScript Create(MapObjTypeComponentUpgradable component, MapObject obj)
        {
            // Callers must handle a null result. A building with no addon upgrades gets no widget
            // at all.
            if (component.AddonUpgrades.Count == 0) // No upgrades, no need to create any UI.
                return null;

            var result = Instantiate(ResourceLoader<UiWidgetBuildingUpgradesScript>.GetResource(
                                         "Prefabs/UiWidgets", "SelectedWidgetBuildingUpgradesPrefab"));
            result.Initialize(component, obj);

            return result;
        }

        /// <summary>
        /// Runs every frame, so buttons follow changes in availability, ownership and affordability
        /// while the panel stays open.
        /// </summary>
        private void Update()
        {
            RefreshButtons();
        }

        public void Initialize(MapObjTypeComponentUpgradable component, MapObject obj)
        {
            // Drops whatever was registered for the previous building before the fields are
            // replaced. Register runs again only after the new state is fully built.
            Unregister();
            
            this.component = component;
            this.obj = obj;
            
            // Create data objects.
            buttonDatas = new Dictionary<BuildingUpgradeType, HudButtonData>();
            // Button data is built once for every addon upgrade. Which ones are visible is decided
            // again on each refresh. Dictionary.Add throws if the same upgrade is listed twice.
            foreach (var upgrade in GetUpgradeOptions())
                buttonDatas.Add(upgrade, GetButtonData(upgrade));

            RefreshButtons();
            Register();
        }

        protected void RefreshButtons()
        {
            // Check if should show any upgrades filtered by situation.
            // This only filters which upgrades should be displayed and not which upgrades are picked or not,
            // because the latter can happen when some kit is unlocked after some upgrade chosen etc.
            var buttonDatasToShow = new List<HudButtonData>();
            foreach (var pair in buttonDatas.Where(x => ShouldShowUpgrade(x.Key)))
            {
                buttonDatasToShow.Add(pair.Value);
            }

            // If we don't have button scripts yet or the amount of buttons changed, create them.
            if (buttonScripts == null || buttonDatasToShow.Count != buttonScripts.Count)
                RefreshButtonScripts(buttonDatasToShow);
            else // Otherwise try to just update existing button scripts state.
            {
                var upgradesManager = obj.MapInstance.UpgradesManager;
                
                foreach (var pair in buttonScripts)
                {

                    var upgrade = pair.Key;
                    var buttonScript = pair.Value;
                    // Owned upgrades stay clickable so they can be removed. Unowned ones are
                    // clickable only while they can be bought.
                    var shouldBeInteractible = upgradesManager.IsUpgradeOwned(upgrade, obj) ||
                                               upgradesManager.CanPurchaseUpgrade(upgrade, obj, out _);
                    // Only touches the button when the state actually differs, since this runs
                    // every frame.
                    if (shouldBeInteractible != buttonScript.IsInteractible())
                        buttonScript.SetInteractible(shouldBeInteractible);
                }
            }
        }

        /// <summary>
        /// Recreates, reinitializes and updates the button scripts based on the current data objects and state.
        /// </summary>
        protected void RefreshButtonScripts(List<HudButtonData> buttonDatasToShow)
        {
            // Re-initialize buttons panel.
            upgradeButtons.Initialize(buttonDatasToShow);
            
            // With nothing to show, the no-unlocks text replaces the button panel.
            noUnlocksText.gameObject.SetActive(buttonDatasToShow.Count == 0);
            upgradeButtons.gameObject.SetActive(buttonDatasToShow.Count > 0);

            // Save reference to button scripts for following updates.
            var upgradesManager = obj.MapInstance.UpgradesManager;
            buttonScripts = new Dictionary<BuildingUpgradeType, HudButtonScript>();
            // Walks all upgrades, not only the shown ones. Upgrades with no button in the panel
            // are skipped, so buttonScripts holds only the buttons that exist, and its count is
            // compared on the next refresh.
            foreach (var pair in buttonDatas)
            {
                var upgrade = pair.Key;
                var data = pair.Value;
                var script = upgradeButtons.GetButtonScript(data);
                if (script == null)
                    continue;

                buttonScripts[upgrade] = script;
                var isOwned = upgradesManager.IsUpgradeOwned(upgrade, obj);
                // The selected mark is set only when buttons are rebuilt, which happens after
                // every purchase or removal through the panel reopen.
                script.MarkSelected(isOwned);
                script.SetInteractible(isOwned || upgradesManager.CanPurchaseUpgrade(upgrade, obj, out _));
            }
        }

        /// <summary>
        /// Gets the data structure for a button representing an upgrade.
        /// </summary>
        protected HudButtonData GetButtonData(BuildingUpgradeType upgrade)
        {
            return new HudButtonData
            {
                sprite = upgrade.Icon,
                complexHoverGetter = () => upgrade.GetComplexHover(obj),
                onClick = () => UpgradeSelected(upgrade),
                onTopSprite = upgrade.LevelIcon,
            };
        }

        /// <summary>
        /// Call when any of the upgrade buttons was clicked.
        /// </summary>
        protected void UpgradeSelected(BuildingUpgradeType upgrade)
        {
            var upgradesManager = obj.MapInstance.UpgradesManager;
            // The same button toggles: clicking an owned upgrade asks to remove it, clicking any
            // other tries to buy it.
            if (upgradesManager.IsUpgradeOwned(upgrade, obj)) // Clicking on owned upgrade button, so check removing.
            {
                CheckRemoveUpgrade(upgrade);
                return;
            }
            
            // A failed purchase leaves the panel as it is.
            if (!upgradesManager.PurchaseUpgrade(upgrade, obj))
                return;
            
            // Rebuilds the whole selected-object panel, because an upgrade can change which
            // widgets the building has.
            SelectedObjectPanelScript.Instance.Initialize(obj);
            SelectedObjectPanelScript.Instance.Reopen();
        }

        /// <summary>
        /// Check if player wants to remove an upgrade. If they confirm, removes the upgrade.
        /// </summary>
        protected void CheckRemoveUpgrade(BuildingUpgradeType upgrade)
        {
            var upgradesManager = obj.MapInstance.UpgradesManager;
            PanelManagerScript.OpenYesNoWindow("remove-upgrade", confirm =>
            {
                if (!confirm)
                    return;
                
                // Removal happens before the refund, so GetModifiedCosts is read for the building
                // without this upgrade.
                upgradesManager.RemoveUpgrade(upgrade, obj);
                RefundUpgrade(upgrade);
                
                SelectedObjectPanelScript.Instance.Initialize(obj);
                SelectedObjectPanelScript.Instance.Reopen();
            });
        }

        /// <summary>
        /// Refunds costs of an upgrade.
        /// </summary>
        protected void RefundUpgrade(BuildingUpgradeType upgrade)
        {
            // Fraction of the cost returned, from 0 to 1.
            var refundAmount = GameConfig.Config.GetValue<float>("config.demolish.refund-amount");
            var refundGlobal = GameConfig.Config.GetValue<bool>("config.demolish.refund-global");
            
            // Modify refund amount for my object if modifier works.
            refundAmount += StatModifiersManager.Instance.ApplyModifiers(1f, obj,
                                                                         "demolish-refund",
                                                                         obj.Type.ModifierSpecifiers) - 1f;
            // Modifiers are applied to 1 and only their difference is added. Example: base 0.5
            // with modifiers turning 1 into 1.25 gives 0.75. A result of 1.3 is capped to 1, and
            // -0.2 is raised to 0. A partial refund floors each item: 0.75 of 5 gives 3.
            refundAmount = Mathf.Clamp(refundAmount, 0f, 1f);
            
            // Skip 0 refunds.
            if (Utils.FloatEqual(refundAmount, 0f, 0.0001f))
                return;
            
            // Create inventory to return resources with.
            var refundInventory = upgrade.GetModifiedCosts(obj).MakeCopy();

            // If not full refund, decrease all inventory item amounts.
            if (refundAmount < 1)
                refundInventory.Multiply(refundAmount, Mathf.FloorToInt);

            // For any global items, if global refund disabled, exclude them.
            if (!refundGlobal)
            {
                // ToArray snapshots the items so removing from the inventory does not break the
                // enumeration.
                foreach (var item in refundInventory.Items.ToArray())
                {
                    if (item.ItemType.IsGlobal)
                        refundInventory.RemoveItem(item.ItemType, item.Amount);
                }
            }

            // Give items to player.
            GameUtils.GivePlayerItems(refundInventory, true, obj.CenterPosition);
        }
        
        /// <summary>
        /// Gets all unlocked upgrade types for this building.
        /// </summary>
        protected IEnumerable<BuildingUpgradeType> GetUpgradeOptions()
        {
            // Returns every addon upgrade. Visibility is filtered separately in ShouldShowUpgrade.
            return component.AddonUpgrades;
        }
        
        /// <summary>
        /// Check if we want to show this upgrade for this building.
        /// </summary>
        /// <remarks>Do not use to set upgrade state. This is only for UI, and may not show upgrades that should exist.</remarks>
        protected bool ShouldShowUpgrade(BuildingUpgradeType upgrade)
        {
            // Called for every upgrade on every frame through RefreshButtons.
            return MapInstance.CurrentMap.UpgradesManager.IsAvailable(upgrade, obj);
        }
    }
}

/*
 * Shows an upgrade button for a building in the strategic view when its type defines level
 * upgrades. Refresh looks up the next upgrade and hides the button when there is none. Otherwise
 * it rebinds the hover and the click action and fades the button when the upgrade cannot be
 * afforded.
 */
using System.Collections.Generic;
using Infrastructure;
using UnityEngine;
using UnityEngine.UI;

namespace RalsaNo
{
    public class StrategicLayerUpgrade : StrategicLayerSlabBase
    {
        [SerializeField] private Button upgradeButton = null;
        HoverFromDelegate hover;
        BuildingUpgradeType nextUpgrade;

        public override void Initialize(StrategicModeSlabScript slabParent)
        {
            base.Initialize(slabParent);
            var mapObj = slabParent.MapObject;

            DoesHaveDisplay = mapObj.Type.UpgradeComp != null && mapObj.Type.UpgradeComp.LevelUpgrades.Count > 0;
            if (!DoesHaveDisplay)
                return;

            hover = upgradeButton.gameObject.AddComponent<HoverFromDelegate>();
        }

        public override void Refresh()
        {
            // The hover and the click are rebound on every Refresh, from the upgrade found here.
            slabParent.MapObject.GetBuildingLevel(out var _, out nextUpgrade);

            upgradeButton.gameObject.SetActive(nextUpgrade != null);

            if (nextUpgrade != null)
            {
                // These lambdas read the nextUpgrade field when they run, so they use whatever the
                // latest Refresh stored.
                hover.Initialize(() =>
                {
                    return GetUpgradeHover(nextUpgrade);
                });

                upgradeButton.SetOnClick(() =>
                {
                    DoUpgrade(nextUpgrade);
                });

                UpdateAffordability();
            }
        }

        public void UpdateAffordability()
        {
            if (nextUpgrade == null)
            {
                return;
            }

            var canBuy = nextUpgrade.GetModifiedCosts(slabParent.MapObject).HasSharedCosts();
            // Fully opaque when HasSharedCosts reports that the modified costs are available,
            // faded to 0.4 otherwise.
            upgradeButton.gameObject.SetAlpha(canBuy ? 1 : 0.4f);
        }

        private List<DisplayBuilderWidgetData> GetUpgradeHover(BuildingUpgradeType upgrade)
        {
            var data = new List<DisplayBuilderWidgetData>();
            data.AddTitle(TextUtils.GetText("general.upgrade-to", upgrade.Name));
            data.AddText(upgrade.Description);
            data.AddCostsAndCreateCostsContainer(upgrade.GetModifiedCosts(slabParent.MapObject));
            return data;
        }

        /// <summary>
        /// The hover closes only when the purchase succeeds.
        /// </summary>
        private void DoUpgrade(BuildingUpgradeType upgrade)
        {
            var purchased = slabParent.MapObject.MapInstance.UpgradesManager.PurchaseUpgrade(upgrade, slabParent.MapObject);
            if (purchased)
            {
                PanelManagerScript.CloseHover();
            }
        }
    }
}

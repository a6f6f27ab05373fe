/*
 * Fills the window for a selected map object. It shows the object's name and description hover, a
 * widget for each component that offers one, an on/off toggle for upkeep, the weight, and the
 * upgrade level with a button for the next upgrade. Initialize rebuilds all of it, and Refresh and
 * a successful upgrade run it again. Update closes the window when an interact-only object is too
 * far from the player and keeps the upgrade button's enabled look in step with affordability.
 * Widgets that also receive items are collected for GetItemReceivers.
 */
using System.Collections.Generic;
using System.Linq;
using Infrastructure;
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.Events;

namespace RalsaNo
{
    public class SelectedObjectPanelScript : WindowPanelBaseScript, ITwoWindowsContent
    {
        public static SelectedObjectPanelScript Instance { get; protected set; } = null;
        public MapObject SelectedObject => selectedObj;
        public bool HasWidgets { get; protected set; } = false;

        [SerializeField] protected TextMeshProUGUI objNameLabel = null;
        [SerializeField] protected LayoutGroup widgetsContainer = null;
        /// <summary>
        /// Rebuilt on each Initialize from the components whose widgets were created.
        /// </summary>
        protected List<IItemReceivingElement> itemReceivers = new List<IItemReceivingElement>();

        [SerializeField] protected WidgetIconToggleScript disableWidget = null;

        [SerializeField] protected Button moveButton = null;

        //Weight
        [SerializeField] protected GameObject weightObj = null;
        [SerializeField] protected TextMeshProUGUI weightText = null;

        //Warnings lines
        [SerializeField] protected BuildingWarningAreaScript warningsArea = null;

        //Upgrade
        [SerializeField] protected TextMeshProUGUI levelText = null;
        [SerializeField] protected GameObject levelLine = null;
        [SerializeField] protected HoverFromKey infoHover = null;
        [SerializeField] protected Button upgradeButton = null;
        /// <summary>
        /// Added to the upgrade button once, on the first Initialize, and reused after that.
        /// </summary>
        protected HoverFromDelegate upgradeButtonHover;

        protected MapObject selectedObj;
        /// <summary>
        /// Squared so Update can compare with GetDistanceSquared without a square root.
        /// </summary>
        protected float maxDistanceFromPlayerSqr;
        /// <summary>
        /// The next unowned level upgrade, or the last one once all are owned. It is null when the
        /// object has no level upgrades.
        /// </summary>
        protected BuildingUpgradeType nextUpgrade;

        protected override void Awake()
        {
            Instance = this;
        }

        protected void Update()
        {
            if (selectedObj.Type.IsInteractOnly)
            {
                // With a configured distance of 10 the stored value is 100, so the window closes
                // at a squared distance above 100.
                if (PlayerCharacter.Instance?.PlayerUnit != null && selectedObj.GetDistanceSquared(PlayerCharacter.Instance.PlayerUnit) > maxDistanceFromPlayerSqr)
                    SystemsManager.Instance.PanelManager.ClosePanel();
            }
            if (upgradeButton.gameObject.activeSelf && nextUpgrade != null)
            {
                // Interactable and alpha change only when the result changes. An unaffordable
                // upgrade shows at half alpha.
                bool shouldBeInteractable = GameUtils.HasSharedCosts(nextUpgrade.GetModifiedCosts(selectedObj));
                if (upgradeButton.interactable != shouldBeInteractable)
                {
                    upgradeButton.interactable = shouldBeInteractable;
                    upgradeButton.gameObject.SetAlpha(shouldBeInteractable ? 1 : 0.5f);
                }
            }
        }

        public void Initialize(MapObject obj)
        {
            base.Initialize("");           
            this.selectedObj = obj;
            objNameLabel.text = obj.Name;
            nextUpgrade = null;

            warningsArea.Initialize(obj);

            infoHover.SetTexts(selectedObj.Name, selectedObj.Type.Description);
            infoHover.gameObject.SetActive(!string.IsNullOrEmpty(selectedObj.Type.Description));

            itemReceivers = new List<IItemReceivingElement>();
            // Old widgets are destroyed before rebuilding so that repeated Initialize calls do not
            // stack them.
            widgetsContainer.transform.DestroyChildren();
            HasWidgets = false;
            List<ISelectedWidget> widgets = new List<ISelectedWidget>(obj.GetComponentsOfType<ISelectedWidget>());
            widgets.AddRange(obj.Type.TypeComponents.GetComponentsOfType<ISelectedWidget>());
            // Object components are added before type components. OrderBy is stable, so entries
            // with equal OrderValue keep that order.
            foreach (ISelectedWidget component in widgets.OrderBy(x => x.OrderValue))
            {
                UiWidgetBase widget = component.CreateWidget();
                // Components that return no widget are skipped and count toward neither HasWidgets
                // nor the item receivers.
                if (widget == null)
                    continue;
                widget.transform.SetParent(widgetsContainer.transform);
                widget.transform.localScale = Vector3.one;
                if (component is IItemReceivingElement itemReceiver)
                {
                    itemReceivers.Add(itemReceiver);
                }
                HasWidgets = true;
            }

            MapObjectComponentUpkeep upkeep = obj.GetComponentsOfType<MapObjectComponentUpkeep>().FirstOrDefault();
            // Hidden when there is no upkeep component or the player cannot deactivate it. The
            // toggle starts on when the object is not deactivated.
            disableWidget.gameObject.SetActive(upkeep != null && upkeep.CanPlayerDeactivate);
            if (upkeep != null)
                disableWidget.Initialize(null, null, !upkeep.IsPlayerDeactivated, ToggleEnabled);


            maxDistanceFromPlayerSqr = GameConfig.Config.GetValue<float>("config.close-building-window-distance");
            maxDistanceFromPlayerSqr *= maxDistanceFromPlayerSqr;

            float weight = obj.GetWeight();
            weightObj.SetActive(weight > 0);
            // The text is set even when the weight is zero, with up to two decimals.
            weightText.text = weight.ToString("0.##");

            MapObjTypeComponentUpgradable upgradable = obj.Type.TypeComponents.GetComponentOfType<MapObjTypeComponentUpgradable>();
            levelLine.gameObject.SetActive(upgradable != null && upgradable.LevelUpgrades.Count > 0);
            if (upgradeButtonHover == null)
                upgradeButtonHover = upgradeButton.gameObject.AddComponent<HoverFromDelegate>();
            if (levelLine.activeSelf)
            {
                nextUpgrade = upgradable.LevelUpgrades.FirstOrDefault(x => !obj.MapInstance.UpgradesManager.IsUpgradeOwned(x, obj));
                upgradeButton.gameObject.SetActive(nextUpgrade != null);
                // Both lambdas read the nextUpgrade field when they are invoked, not its current
                // value.
                upgradeButtonHover.Initialize(() => GetUpgradeHover(nextUpgrade));
                upgradeButton.SetOnClick(() => { DoUpgrade(nextUpgrade); });
                int level = -1;
                // For the next unowned upgrade, the level is the number after the last hyphen of
                // its key minus one. When all are owned, the last upgrade's number is used as is.
                // A next key ending in -3 shows 2, and a last key ending in -5 shows 5.
                if (nextUpgrade == null)
                {
                    nextUpgrade = upgradable.LevelUpgrades.Last();
                    level++;
                }
                level += int.Parse(nextUpgrade.Key.Substring(nextUpgrade.Key.LastIndexOf("-") + 1));
                levelText.text = TextUtils.GetText("widgets.upgrades.level", level);
            }
        }

        public List<IItemReceivingElement> GetItemReceivers()
        {
            // A closed window offers no receivers, although the list from the last Initialize is
            // kept.
            if (!IsOpen)
                return new List<IItemReceivingElement>();
            return itemReceivers;
        }

        public void Refresh()
        {
            Initialize(selectedObj);
            Reopen();
        }

        protected void ToggleEnabled(bool val)
        {
            GameUtils.ActivateTutorial("onoff-tool");
            // The toggle value means enabled, so it is negated for the disabled flag.
            selectedObj.GetComponentsOfType<MapObjectComponentUpkeep>().FirstOrDefault()?.SetPlayerDisabled(!val);
            PubsubManager.Instance.DispatchBalanceDirty();
        }

        protected void MoveObjectClicked()
        {
            SystemsManager.Instance.BuildManager.EnterMoveMode(selectedObj, true);
            // Closes this window after move mode starts.
            SystemsManager.Instance.PanelManager.ToggleInventoryTwoPanel(this, false);
        }

        protected List<DisplayBuilderWidgetData> GetUpgradeHover(BuildingUpgradeType upgrade)
        {
            List<DisplayBuilderWidgetData> data = new List<DisplayBuilderWidgetData>();
            data.AddTitle(upgrade.Name, false);
            data.AddText(upgrade.Description, false);
            data.AddCostsAndCreateCostsContainer(upgrade.GetModifiedCosts(selectedObj), GameUtils.SharedInventory, false);

            return data;
        }

        protected void DoUpgrade(BuildingUpgradeType upgrade)
        {
            GameUtils.ActivateTutorial("upgrade-layer");

            // Rebuilds only when the purchase succeeds, so the level and next upgrade refresh. The
            // hover is closed because its content is now out of date.
            if (selectedObj.MapInstance.UpgradesManager.PurchaseUpgrade(upgrade, selectedObj))
            {
                Initialize(selectedObj);
                Reopen();
                PanelManagerScript.CloseHover();
                PubsubManager.Instance.DispatchBalanceDirty();
            }
        }
    }
}

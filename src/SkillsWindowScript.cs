/*
 * Shows the player's level, the unspent upgrade points and one slab for each PlayerStatType, and
 * sells new levels for a shared "upgradeparts" item. Initialize must run first: it sets up the
 * item, the cost formula and the slabs, and Update returns early until the item is set. Each frame
 * Update compares the shared stock with upgradePartsNeeded to drive the progress bar, the cost
 * text and whether the purchase button can be pressed. Slabs report hovering through PerkHovered
 * and PerkUnhovered, which fill or hide the info panel. An upgradePartsNeeded of -1 means the
 * formula has no further step.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using Infrastructure;
using TMPro;

namespace RalsaNo
{
    /// <summary>
    /// Contains the code for the skills window.
    /// </summary>
    public class SkillsWindowScript : WindowPanelBaseScript
    {
        [SerializeField]
        protected Transform slabsContainer = null;
        [SerializeField]
        protected GameObject infoObj = null;
        [SerializeField]
        protected TextMeshProUGUI infoTitle = null;
        [SerializeField]
        protected TextMeshProUGUI infoText = null;
        [SerializeField]
        protected TextMeshProUGUI requirementsText = null;
        [SerializeField]
        protected TextMeshProUGUI levelText = null;
        [SerializeField]
        protected TextMeshProUGUI upgradePointsText = null;
        [SerializeField]
        protected Image upgradePartsIcon = null;
        [SerializeField]
        protected TextMeshProUGUI upgradePartsAmountText = null;
        [SerializeField]
        protected WidgetProgressBar upgradePartsAmountProgressBar = null;
        [SerializeField]
        protected Button purchaseLevelButton = null;
        [SerializeField]
        protected CanvasGroup purchaseLevelCanvas = null;

        protected SkillsManager skillsManager = null;
        protected List<SkillsSlabScript> slabScripts = null;
        /// <summary>
        /// The perk whose details are shown in the info panel; null hides the panel.
        /// </summary>
        protected PlayerPerkType selected = null;

        /// <summary>
        /// The number of upgrade parts needed for the next level, or -1 once the level is past the
        /// formula's last step.
        /// </summary>
        protected int upgradePartsNeeded = 0;
        protected ItemType upgradePartsItem;
        protected StepGrowingValue upgradeCostsFormula;

        protected void Update()
        {
            if (upgradePartsItem == null)
            {
                //Not initialized
                return;
            }

            int inStorage = GameUtils.GetSharedItemCount(upgradePartsItem);
            // For example 30 parts in storage against 40 needed gives 0.75; at -1 the ratio is
            // zero or negative, and the clamp turns it into 0.
            float progress = Mathf.Clamp((float)inStorage / (float)upgradePartsNeeded, 0f, 1f);
            upgradePartsAmountProgressBar.Value = progress;
            upgradePartsAmountText.text = upgradePartsNeeded >= 0 ? GameUtils.GetHaveNeedTextWithColor(inStorage, upgradePartsNeeded) : TextUtils.GetText("general.max");
            purchaseLevelButton.interactable = upgradePartsNeeded >= 0 && inStorage >= upgradePartsNeeded;
            // The button is dimmed to 30% opacity whenever it cannot be pressed, including at the
            // maximum level.
            purchaseLevelCanvas.alpha = purchaseLevelButton.interactable ? 1f : 0.3f;
        }

        /// <summary>
        /// Initializes the window using the specified SkillsManager to respond to buttons.
        /// </summary>
        /// <param name="skillsManager">Skills manager.</param>
        public void Initialize(SkillsManager skillsManager)
        {
            Initialize(TextUtils.GetText("windows.skills.title"));

            this.skillsManager = skillsManager;
            // Clears any hovered perk left over from an earlier opening, so the info panel starts
            // hidden.
            selected = null;

            upgradePartsItem = TypesManager.Instance.GetByKey<ItemType>("upgradeparts");
            upgradePartsIcon.sprite = upgradePartsItem.Icon;
            upgradePartsIcon.gameObject.SetHover(null, upgradePartsItem.Hover);
            purchaseLevelButton.SetOnClick(PurchaseLevelClicked);
            upgradeCostsFormula = GameConfig.Config.GetValue<StepGrowingValue>("config.upgrade-points");
            // The cost must be known before the window is used, since Update, CanPurchaseUpgrade
            // and PurchaseLevelClicked all read upgradePartsNeeded.
            RefreshUpgradePartsNeeded();

            InstantiateSlabs();
        }

        /// <summary>
        /// Sets the PlayerPerkType that is hovered on.
        /// </summary>
        /// <param name="perk">PlayerPerkType that is hovered on.</param>
        public void PerkHovered(PlayerPerkType perk)
        {
            selected = perk;
            RefreshSelected();
        }

        /// <summary>
        /// Marks when PlayerPerkType is no longer hovered on.
        /// </summary>
        /// <param name="perk">PlayerPerkType that is no longer hovered on.</param>
        public void PerkUnhovered(PlayerPerkType perk)
        {
            // Clears only when the perk being left is the one shown, so leaving an old slab after
            // entering a new one does not wipe the new slab's details.
            if (selected == perk)
            {
                selected = null;
                RefreshSelected();
            }
        }

        public void PurchaseLevelClicked()
        {
            // Parts are removed inside the condition; at -1 the removal is never tried, and if the
            // removal fails nothing is granted.
            if (upgradePartsNeeded < 0 || !GameUtils.RemoveSharedCosts(upgradePartsItem, upgradePartsNeeded))
            {
                return;
            }

            skillsManager.GiveUpgradePoint(true);
            AnalyticsManager.LogGenericEvent("PlayerActions:Skills:UpgradePurchased:Level-" + skillsManager.Level);
            // The cost is computed again from the manager's Level after the point is granted, then
            // the level and point texts are redrawn.
            RefreshUpgradePartsNeeded();
            RefreshDisplay();
        }

        /// <summary>
        /// Removes an available UpgradePoint.
        /// </summary>
        /// <returns><c>true</c>, if an upgrade point was removed, <c>false</c> otherwise.</returns>
        public bool RemoveUpgradePoint()
        {
            if (skillsManager.UpgradePoints > 0)
            {
                skillsManager.RemoveUpgradePoint();
                // Each point spent here is counted in the game statistics as an assigned skill.
                SystemsManager.Instance.GameState.gameStats.skillsAssigned += 1;
                RefreshDisplay();
                return true;
            }
            else
            {
                GameUtils.ShowErrorMessageWithSound(TextUtils.GetText("messages.error.no-upgrade-points"), "error");
                return false;
            }
        }

        /// <summary>
        /// Gets if the player can buy another upgrade point with the current resources.
        /// </summary>
        /// <returns><c>true</c>, if the player can purchase an upgrade point, <c>false</c> otherwise.</returns>
        public bool CanPurchaseUpgrade()
        {
            // Same check as the purchase button in Update, without removing anything.
            return upgradePartsNeeded >= 0 && GameUtils.HasSharedCosts(upgradePartsItem, upgradePartsNeeded);
        }

        protected override void RefreshDisplay()
        {
            base.RefreshDisplay();

            RefreshSelected();

            levelText.text = TextUtils.GetText("windows.skills.level", skillsManager.Level);
            upgradePointsText.text = TextUtils.GetText("windows.skills.upgrade-points", skillsManager.UpgradePoints);

            GameUtils.ActivateTutorial("infrastructure-window");

            foreach (SkillsSlabScript slab in slabScripts)
            {
                slab.RefreshDisplay();
            }
        }

        protected void InstantiateSlabs()
        {
            slabsContainer.DestroyChildren();
            slabScripts = new List<SkillsSlabScript>();

            SkillsSlabScript slabPrefab = ResourceLoader<SkillsSlabScript>.GetResource("Prefabs/UI/Slabs", "PlayerSKillsSlabPrefab", false);
            foreach(PlayerStatType perk in TypesManager.Instance.GetAllEntities<PlayerStatType>())
            {
                SkillsSlabScript inst = Utils.InstantiateChild(slabPrefab, slabsContainer);
                inst.Initialize(perk, this);
                slabScripts.Add(inst);
            }
        }

        protected void RefreshSelected()
        {
            infoObj.SetActive(selected != null);
            if (selected != null)
            {
                infoTitle.text = selected.Name;
                infoText.text = selected.Description;
                requirementsText.text = selected.GetRequirementsText();
            }
        }

        protected void RefreshUpgradePartsNeeded()
        {
            // Prices the next level: with Level 4 and a LastStep of 10, level 5 costs GetValue(5)
            // rounded to the nearest int; once Level reaches LastStep, the cost becomes -1.
            int level = skillsManager.Level + 1;
            if (level > upgradeCostsFormula.LastStep)
            {
                upgradePartsNeeded = -1;
            }
            else
            {
                upgradePartsNeeded = Mathf.RoundToInt(upgradeCostsFormula.GetValue(level));
            }
        }
    }
}

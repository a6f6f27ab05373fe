/*
 * Lets the player pick an archeology project from a list of unlocked projects and confirm it
 * through a callback. Initialize sets up the list with per-slab availability, click actions and
 * sort keys, then a click on a slab records the selection, moves the highlight and fills the info
 * panel. The select button hands the chosen project to the stored callback and closes the window,
 * but only if all of its prerequisites are complete and the project itself is not. The selected
 * project is the one piece of state shared by the list, the info panel and the button.
 */
using Infrastructure;
using System;
using System.Collections.Generic;
using System.Linq;
using TMPro;
using UnityEngine;

namespace RalsaNo
{
    public class ArcheologySelectWindowScript : WindowPanelBaseScript
    {
        [SerializeField]
        protected IconTextAutoListScript optionsList;
        [SerializeField]
        protected GameObject infoObj;
        [SerializeField]
        protected TextMeshProUGUI infoTitle;
        [SerializeField]
        protected TextMeshProUGUI descText;
        [SerializeField]
        protected TextButtonSlabScript selectButton;
        [SerializeField]
        protected TextMeshProUGUI timeText;
        [SerializeField]
        protected DisplayBuilderWidgetProductionArea upkeepDisplay; // reuse for convenience
        [SerializeField]
        protected DisplayBuilderScript rewardsBuilder; // reuse for convenience

        private ArcheologyType selected;
        private Action<ArcheologyType> onSelected;
        private Sprite completedSprite;

        private void Update()
        {
            // With debug tools enabled, pressing Q marks the selected project as the current one
            // and then completes it. The window then refreshes, so the slab shows the checkmark
            // and the button turns off.
            if (DebugSettings.Instance.enableDebugTools && Input.GetKeyDown(KeyCode.Q) && selected != null)
            {
                SystemsManager.Instance.ArcheologyManager.SetSelectedProject(selected);
                SystemsManager.Instance.ArcheologyManager.ProjectCompleted(selected);
                RefreshDisplay();
            }
        }

        public void Initialize(Action<ArcheologyType> onSelected)
        {
            this.Initialize(TextUtils.GetText("windows.productionselect.title"));
            this.onSelected = onSelected;

            // Clearing the selection hides the info panel until a slab is clicked.
            this.selected = null;

            this.selectButton.gameObject.SetActive(true);
            this.completedSprite = Utils.GetSprite("Sprites/Ui/icon-checkmark-square");

            // Projects that are not yet unlocked never appear in the list.
            var options = new MyContainer<ArcheologyType>(TypesManager.Instance.GetAllEntities<ArcheologyType>().Where(x => x.IsUnlocked));

            // Setup list
            this.optionsList.getActions = this.GetListActions;
            // Every item returns true, so no slab gets its own hover behaviour.
            this.optionsList.getDisableAllHovers = x => true;
            this.optionsList.slabInitialized = this.SlabInitialized;
            // Sort keys: an incomplete project gets 0, a completed project gets 10, and any item
            // that is not an ArcheologyType gets 9999.
            this.optionsList.Sort = d => d is ArcheologyType a ? (SystemsManager.Instance.ArcheologyManager.IsProjectComplete(a) ? 10 : 0) : 9999;
            this.optionsList.Initialize(options);
        }

        public override void Open()
        {
            base.Open();
            GameUtils.ActivateTutorial("archeology");
        }

        private void SlabInitialized(IconTextSlabBase slab, IIconTextSlabData data, int index)
        {
            if (!(data is ArcheologyType a))
                return;

            // A completed project shows the white checkmark sprite instead of the usual
            // availability state.
            if (SystemsManager.Instance.ArcheologyManager.IsProjectComplete(a))
            {
                slab.SetAvailable(this.completedSprite, Color.white);
                return;
            }

            // An incomplete project is shown as available only when every one of its prerequisites
            // is complete.
            bool canActivate = this.CanActivate(a);
            slab.SetAvailable(canActivate);
        }

        private UnityActions GetListActions(IIconTextSlabData textSlabData)
        {
            if (!(textSlabData is ArcheologyType option))
                return null;

            return new UnityActions
            {
                onClick = () => this.SetSelectedProject(option)
            };
        }

        private void SetSelectedProject(ArcheologyType option)
        {
            IconTextSlabBase slabToUnselect = null, slabToSelect = null;
            // Scans every list item once to find both the slab of the new choice and the slab of
            // the previous one. When the same project is clicked again, the first branch matches,
            // so no slab is unselected and the highlight stays.
            foreach (IIconTextSlabData slabData in this.optionsList.AllItems)
            {
                if (slabData.Key == option.Key)
                    slabToSelect = this.optionsList.GetSlab(slabData);
                else if (this.selected != null && slabData.Key == this.selected.Key)
                    slabToUnselect = this.optionsList.GetSlab(slabData);
            }

            // The selection is stored before the slabs change state, so RefreshSelected reads the
            // new project.
            this.selected = option;
            (slabToUnselect as SelectableIconTextSlabScript)?.SetSelected(false);
            (slabToSelect as SelectableIconTextSlabScript)?.SetSelected(true);

            this.RefreshSelected();
        }

        protected override void RefreshDisplay()
        {
            base.RefreshDisplay();
            // Rebuilding the list re-runs SlabInitialized, which brings completion and
            // availability icons up to date.
            this.optionsList.ResetDisplay();
            this.RefreshSelected();
        }

        protected void RefreshSelected()
        {
            this.infoObj.SetActive(this.selected != null);
            if (this.selected != null)
            {
                this.infoTitle.text = this.selected.Name;
                this.descText.text = this.selected.Description;
                // Hides the description object when the project has no description text.
                this.descText.gameObject.SetActive(!string.IsNullOrEmpty(this.descText.text));
                List<DisplayBuilderWidgetData> builderData = new List<DisplayBuilderWidgetData>();
                // The rewards area always shows the modifiers text. The unlock icon list is added
                // only when there is at least one icon.
                builderData.AddText(this.selected.Modifiers.GetDesc());
                if (this.selected.UnlockIcons.Count > 0)
                {
                    builderData.AddIconTextSlabList(this.selected.UnlockIcons);
                }
                this.rewardsBuilder.Initialize(builderData);
                // The build time is shown in cycles using format "0.#", so a quotient of 2.5 reads
                // "2.5", 2.0 reads "2" and 2.46 reads "2.5".
                this.timeText.text = TextUtils.GetText("windows.archeology-select.time-desc", (this.selected.TimetoBuild / GameConfig.CycleTimeInSeconds).ToString("0.#"));

                // Cost total is the upkeep costs plus every assigned cost added on top, and it is
                // built on the result of MakeCopy rather than on UpkeepCosts itself.
                AccurateInventory costs = this.selected.UpkeepCosts.MakeCopy();
                foreach (var ownedItem in this.selected.AssignedCosts)
                    costs.Add(ownedItem.ItemType, ownedItem.Amount);

                var upkeepData = new DisplayBuilderWidgetProductionArea.InitData
                {
                    productionValues = null,
                    costValues = costs
                };
                this.upkeepDisplay.InitializeDirect(upkeepData);

                // The click handler is set again on every refresh, and the button is enabled by
                // default before the checks below.
                this.selectButton.Initialize(null, UnityActions.CreateLeftClick(this.ActivateButtonClicked), null);

                this.selectButton.Enabled = true;
                var unownedPrereqs = this.GetUnownedPrereqs(this.selected);
                // timeText was just set above, so the missing list is appended only once per
                // refresh. It names each incomplete prerequisite in red and disables the button.
                if (!unownedPrereqs.IsEmpty())
                {
                    this.selectButton.Enabled = false;
                    this.timeText.text += "\n" + TextUtils.GetText("general.missing") + ": " + GameUtils.GetTextWithColor(unownedPrereqs.JoinString(", "), "#E27D7F");
                }

                // A completed project can't be selected again, even when it has no missing
                // prerequisites.
                if (SystemsManager.Instance.ArcheologyManager.IsProjectComplete(this.selected))
                    this.selectButton.Enabled = false;
            }
        }

        private void ActivateButtonClicked()
        {
            // These checks repeat the button's enable rules, so the callback runs and the window
            // closes only for a project that has all prerequisites complete and is not yet
            // complete itself.
            if (this.GetUnownedPrereqs(this.selected).IsEmpty() && !SystemsManager.Instance.ArcheologyManager.IsProjectComplete(this.selected))
            {
                this.onSelected(this.selected);
                this.Close();
            }
        }

        private IEnumerable<ArcheologyType> GetUnownedPrereqs(ArcheologyType option)
        {
            // The result is evaluated lazily, so it reflects completion state at the time it is
            // enumerated.
            return option.Prereqs.Where(x => !SystemsManager.Instance.ArcheologyManager.IsProjectComplete(x));
        }

        private bool CanActivate(ArcheologyType option)
        {
            return this.GetUnownedPrereqs(option).IsEmpty();
        }
    }
}

/*
 * Runs the build menu for one construction category. It keeps one button per construction, shows
 * only the ones currently available in a shared buttons panel, and ties picking a button to the
 * BuildManager's build mode and the build info panel. Initialize must come first, because it fills
 * buttonDatas in the category's option order. Open, Refresh and Close keep IsOpen, the panel and
 * currentConstruction in step, and every change of selection first closes the active build mode
 * through CloseCurrentBuildMode. UpdateUnseen sets the new-construction overlay sprites and
 * HasUnseen from the BuildManager's seen state.
 */
using System.Collections.Generic;
using System.Linq;
using Infrastructure;
using UnityEngine;

namespace RalsaNo
{
    public class HudSpecificBuildCategoryManager
    {
        protected SystemsManager systemsManager;
        protected ButtonsPanelScript buildButtons;
        protected HudBuildInfoScript buildInfo;
        protected ConstructionCategoryType category;
        public bool IsOpen { get; protected set; }
        public bool HasUnseen { get; protected set; }
        protected ConstructionType currentConstruction;
        /// <summary>
        /// Holds every option of the category, including ones currently hidden, so MarkSelected can
        /// find any construction shown.
        /// </summary>
        protected Dictionary<ConstructionType, HudButtonData> buttonDatas;
        public ConstructionCategoryType Category { get { return category; } }

        public void Initialize(ConstructionCategoryType category, ButtonsPanelScript buildOptions, HudBuildInfoScript buildInfo, SystemsManager systemsManager)
        {
            this.systemsManager = systemsManager;
            this.buildButtons = buildOptions;
            this.buildInfo = buildInfo;
            this.category = category;
            this.buttonDatas = new Dictionary<ConstructionType, HudButtonData>();

            // Shortcut numbers start at 1 and follow GetAllOptions order; Dictionary.Add throws if
            // a construction appears twice.
            var i = 1;
            foreach (var construction in category.GetAllOptions())
            {
                this.buttonDatas.Add(construction, GetConstructionButtonData(construction, i++));
            }
        }

        public void Open(bool selectDefault)
        {
            // Build mode is torn down only when the info panel is showing.
            if (buildInfo.gameObject.activeInHierarchy)
            {
                CloseCurrentBuildMode();
            }

            if (buildButtons.IsOpen)
            {
                buildButtons.Close();
            }

            // IsOpen must be set before Refresh, which returns early while closed.
            IsOpen = true;
            Refresh(false);

            if (selectDefault)
            {
                var def = TypesManager.GetByKeyWithNull<ConstructionType>(category.DefaultConstructionKey);
                // The default is picked only if its key resolves and the construction is currently
                // shown; otherwise nothing is selected.
                if (def != null && ShouldShowConstruction(def))
                {
                    ConstructionSelected(def);
                }
            }
        }

        public void Close()
        {
            if (buildInfo.gameObject.activeInHierarchy)
            {
                CloseCurrentBuildMode();
            }
            buildButtons.Close();
            IsOpen = false;
            currentConstruction = null;
        }

        public void Refresh(bool keepPage)
        {
            if (!IsOpen)
            {
                return;
            }
            // If the selected construction is no longer available, passing null closes build mode
            // and clears the selection without opening anything.
            if (currentConstruction != null && !ShouldShowConstruction(currentConstruction))
            {
                ConstructionSelected(null);
            }
            ShowCategoryBuildButtons(keepPage);
            UpdateUnseen();
            if (currentConstruction != null)
            {
                MarkSelected(currentConstruction);
            }
        }

        public void UpdateUnseen()
        {
            // Only shown constructions raise HasUnseen; an unseen but unavailable option still
            // gets its overlay sprite.
            HasUnseen = false;
            foreach (var data in buttonDatas)
            {
                var construction = data.Key;
                var sprite = GetConstructionUnseenSprite(construction);
                data.Value.onTopSprite = sprite;
                if (sprite != null && ShouldShowConstruction(construction))
                {
                    HasUnseen = true;
                }
            }
            // Refresh lets the panel pick up the changed onTopSprite values.
            buildButtons.Refresh();
        }

        public void OpenSpecificBuild(ConstructionType construction)
        {
            ConstructionSelected(construction);
        }

        /// <summary>
        /// The tenth option maps to 0 here and GetShortcut keeps 0, while the eleventh gets -1 from
        /// GetShortcut; e.g. options 1..9 keep keys 1..9.
        /// </summary>
        protected HudButtonData GetConstructionButtonData(ConstructionType construction, int shortcut)
        {
            if (shortcut == 10)
            {
                shortcut = 0;
            }
            var data = new HudButtonData()
            {
                sprite = construction.Icon,
                hoverText = construction.Name,
                onClick = (() => ConstructionSelected(construction)),
                shortcutAlphaNumeric = GetShortcut(shortcut),
                highlightId = "build_obj_" + construction.Key
            };

            // Rails drop the number key and use the BuildRails binding instead, shown as text
            // only.
            if (construction.Key == ConfigConstants.ObjectRails)
            {
                data.shortcutAlphaNumeric = -1;
                data.shortcutKey = KeyId.BuildRails;
                data.shortcutTextOnly = true;
            }
            return data;
        }

        protected void ShowCategoryBuildButtons(bool keepPage)
        {
            var buttons = new List<HudButtonData>();
            foreach (var dataPair in buttonDatas.Where(x => ShouldShowConstruction(x.Key)))
            {
                var buttonData = dataPair.Value;
                buttons.Add(buttonData);
            }
            // The panel is re-initialized with the filtered list each time, so its buttons follow
            // availability; keepPage is passed on to keep the current page.
            buildButtons.Initialize(buttons, true, keepPage);
            buildButtons.Open();
        }

        protected int GetShortcut(int i)
        {
            if (i == 10)
            {
                return 0;
            }
            if (i > 10)
            {
                return -1;
            }
            return i;
        }

        protected bool ShouldShowConstruction(ConstructionType construction)
        {
            // Constructions hidden from the menu appear only with the unlockAllBuildings debug
            // setting, and even then must pass the BuildManager's availability check.
            if (!construction.ShowInBuildMenu && !DebugSettings.Instance.unlockAllBuildings)
            {
                return false;
            }
            return systemsManager.BuildManager.IsConstructionAvailable(construction);
        }

        protected Sprite GetConstructionUnseenSprite(ConstructionType construction)
        {
            if (!systemsManager.BuildManager.IsObjectSeen(construction.ConstructedObject))
            {
                return Utils.GetSprite("Sprites/Buttons", "new_construction", false);
            }
            return null;
        }

        protected void ConstructionSelected(ConstructionType construction)
        {
            // While the city is in the air the call does nothing, so build mode and
            // currentConstruction stay as they were.
            if (TakeoffManager.IsCityInAir)
            {
                return;
            }
            if (buildInfo.gameObject.activeInHierarchy)
            {
                CloseCurrentBuildMode();
            }
            // Set even for null, which is how Refresh clears the selection.
            currentConstruction = construction;
            if (construction != null)
            {
                systemsManager.BuildManager.ActivateBuildMode(construction);
                buildInfo.Open(construction);
                MarkSelected(construction);
                // Selecting marks the object seen; its overlay sprite clears on the next
                // UpdateUnseen.
                MarkObjectSeen(construction);
            }
        }

        protected void MarkObjectSeen(ConstructionType construction)
        {
            systemsManager.BuildManager.MarkObjectSeen(construction.ConstructedObject);
        }

        protected void MarkSelected(ConstructionType construction)
        {
            // The indexer throws for a construction that is not among this category's options.
            buildButtons.MarkSelected(buttonDatas[construction]);
        }

        protected void CloseCurrentBuildMode()
        {
            buildInfo.Close();
            // The button highlight is cleared with null before the BuildManager leaves build mode.
            buildButtons.MarkSelected(null);
            systemsManager.BuildManager.CloseBuildMode();
        }
    }
}

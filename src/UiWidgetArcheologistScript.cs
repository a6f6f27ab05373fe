/*
 * Selection-panel widget for an archeologist object that shows the selected archeology project and
 * its progress. Create instantiates the prefab and calls Initialize, which caches the
 * ArcheologyManager from SystemsManager and wires the select and cancel buttons. Update then polls
 * that manager every frame for the progress text and percent. Picking a project in the selection
 * window, or cancelling, writes the project to the manager and re-runs UpdateSelected, so the
 * project info and the cancel button appear or hide to match.
 */
using UnityEngine;
using UnityEngine.UI;
using TMPro;
using Infrastructure;

namespace RalsaNo
{
    public class UiWidgetArcheologistScript : UiWidgetBase
    {
        [SerializeField] protected TextMeshProUGUI selectedText;
        [SerializeField] protected TextMeshProUGUI progressText;
        [SerializeField] protected WidgetProgressBar progressWidget;
        [SerializeField] protected Button selectWindowButton;
        [SerializeField] protected Button cancelButton;

        [SerializeField] protected GameObject[] selectedInfoObjects;

        protected MapObjectComponentArcheologist comp;

        private ArcheologyManager archeologyManager;

        /// <summary>
        /// Creates a scene instance for the widget and initializes it with the given component.
        /// </summary>
        public static UiWidgetArcheologistScript Create(MapObjectComponentArcheologist comp)
        {
            var result = Instantiate(ResourceLoader<UiWidgetArcheologistScript>.GetResource(
                                         "Prefabs/UiWidgets", "SelectedWidgetArcheologist"));
            result.Initialize(comp);

            return result;
        }

        /// <summary>
        /// Depends on archeologyManager, which Initialize sets right after instantiation in Create.
        /// </summary>
        private void Update()
        {
            progressText.text = archeologyManager.GetProgressText();
            progressWidget.Value = archeologyManager.ProgressPercent;
        }

        public void Initialize(MapObjectComponentArcheologist comp)
        {
            this.comp = comp;

            archeologyManager = SystemsManager.Instance.ArcheologyManager;

            UpdateSelected();

            // Init buttons.
            selectWindowButton.SetOnClick(OpenSelectionWindow);
            cancelButton.SetOnClick(StopProject);
        }

        private void UpdateSelected()
        {
            // The project info objects and the cancel button are shown only while a project is
            // selected. The label is still set, with a null name, when none is.
            bool hasSelected = archeologyManager.SelectedProject != null;

            foreach (var obj in selectedInfoObjects)
                obj.SetActive(hasSelected);
            
            selectedText.text = TextUtils.GetText("widgets.archeologist.selected-project", archeologyManager.SelectedProject?.Name);
            cancelButton.gameObject.SetActive(hasSelected);
        }

        private void OpenSelectionWindow()
        {
            SystemsManager.Instance.PanelManager.OpenArcheologySelect(SelectProject);
        }

        private void SelectProject(ArcheologyType project)
        {
            archeologyManager.SetSelectedProject(project);
            UpdateSelected();
        }

        private void StopProject()
        {
            archeologyManager.SetSelectedProject(null);
            UpdateSelected();
        }
    }
}

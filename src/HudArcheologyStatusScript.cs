/*
 * Shows the selected archeology project in the HUD: its name, icon, a stage progress bar and
 * progress text. A static Instance points at the latest component to wake. Each Simulate call
 * hides the panel when there is no systems manager or no selected project. Otherwise it
 * re-initializes when the selection differs from the project shown, then refreshes the progress
 * from the archeology manager.
 */
using Infrastructure;
using TMPro;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

namespace RalsaNo
{
    public class HudArcheologyStatusScript : MonoBehaviour, IPointerClickHandler
    {
        [SerializeField] private WidgetProgressBar stageProgress;
        [SerializeField] private TextMeshProUGUI stageProgressText;
        [SerializeField] private TextMeshProUGUI projectName;
        [SerializeField] private Image expeditionIcon;

        private ArcheologyType project;

        public static HudArcheologyStatusScript Instance { get; private set; }
        
        
        private void Awake()
        {
            // When a second instance wakes, the error is logged and the older one's GameObject is
            // destroyed, so the newest one becomes Instance.
            if (Instance != null)
            {
                Utils.LogException("Instance of HudArcheologyStatusScript already exists");
                Destroy(Instance.gameObject);
            }

            Instance = this;
        }

        public void OnPointerClick(PointerEventData eventData)
        {
        }

        public void Simulate(float deltaTime, float unscaledTime)
        {
            if (SystemsManager.Instance == null || SystemsManager.Instance.ArcheologyManager.SelectedProject == null)
            {
                // Clearing project means the next selected project, even the same one, goes
                // through Initialize again.
                project = null;
                gameObject.SetActive(false);
                return;
            }

            // Compared by reference, so name and icon are set only when the selection changes, not
            // every frame.
            if (SystemsManager.Instance.ArcheologyManager.SelectedProject != project)
            {
                Initialize(SystemsManager.Instance.ArcheologyManager.SelectedProject);
            }

            UpdateDisplay();
        }

        public void Initialize(ArcheologyType project)
        {
            this.project = project;
            projectName.text = project.Name;
            expeditionIcon.sprite = project.Icon;
            gameObject.SetActive(true);
        }

        protected void UpdateDisplay()
        {
            stageProgress.Value = SystemsManager.Instance.ArcheologyManager.ProgressPercent;
            stageProgressText.text = SystemsManager.Instance.ArcheologyManager.GetProgressText();
        }
    }
}

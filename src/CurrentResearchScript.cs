/*
 * Shows the current research in the HUD and wires a button that toggles the research window.
 * Initialize must run first: it stores the research manager and looks up the research-points item,
 * whose economy balance Simulate shows as the rate. Simulate, called per frame, switches between
 * three mutually exclusive panels (no labs, labs without a subject, research in progress), then
 * fills the progress bar and texts.
 */
using Infrastructure;
using TMPro;
using UnityEngine;

namespace RalsaNo
{
    public class CurrentResearchScript : MonoBehaviour
    {
        [SerializeField] private GameObject currentResearchObj;
        [SerializeField] private GameObject noSubjectObj;
        [SerializeField] private GameObject noLabsObj;
        [SerializeField] private WidgetProgressBar researchProgress;
        [SerializeField] private TextMeshProUGUI researchSubjectText;
        [SerializeField] private TextMeshProUGUI researchRateText;
        [SerializeField] private HudButtonScript openResearchButton;
        private ResearchManager researchManager;
        private ItemType researchItem;
        public void Initialize(ResearchManager researchManager)
        {
            this.researchManager = researchManager;
            
            openResearchButton.Initialize(new HudButtonData
            {
                onClick = () => SystemsManager.Instance.PanelManager.ToggleResearchWindow(),
                sprite = Utils.GetSprite("Sprites/Buttons", "main_button_research"),
                hoverText = TextUtils.GetText("general.research"),
                shortcutKey = KeyId.Research,
                shortcutTextOnly = true,
            });
            researchItem = TypesManager.Instance.GetByKey<ItemType>("research-points");
        }

        public void Simulate(float deltaTime, float unscaledTime)
        {
            var research = researchManager.CurrentResearch;
            var hasLabs = SystemsManager.Instance.MapManager.CityMap?.ProductionSystem.HasResearch ?? false;
            // hasLabs is false when there is no city map, so the no-labs panel shows. With labs,
            // exactly one of the other two panels is active, depending on whether a subject is
            // set.
            currentResearchObj.SetActive(hasLabs && research != null);
            noSubjectObj.SetActive(hasLabs && research == null);
            noLabsObj.SetActive(!hasLabs);
            // When research exists but no labs are present, the texts are still updated even
            // though their panel is hidden.
            if (research == null)
            {
                return;
            }


            // Bar fill is progress divided by adjusted cost, e.g. 30 of 120 gives 0.25. The text
            // below uses the values from GetResearchProgressExact instead.
            researchProgress.Value = researchManager.GetResearchProgress(research) /
                                     researchManager.GetAdjustedResearchCosts(research);
            researchManager.GetResearchProgressExact(research, out var progress, out var adjustedCosts);
            researchSubjectText.text = research.Name;

            researchRateText.text =
                $"{TextUtils.GetNumberLimitedDigits3(progress)} / {TextUtils.GetNumberLimitedDigits3(adjustedCosts)} {GameUtils.GetPlusMinusTextLimitedDigits3(SystemsManager.Instance.EconomyBalanceSystem.GetBalance(researchItem))}";
        }
    }
}

/*
 * On Start, binds the button to one of two actions. When popup is true, it force-activates the
 * mission whose id is tutorialId. Otherwise it opens that tutorial in the journal panel.
 */
using Infrastructure;
using UnityEngine;
using UnityEngine.UI;

namespace RalsaNo
{
    /// <summary>
    /// Button that will launch a tutorial mission
    /// </summary>
    public class HelpButtonScript : MonoBehaviour
    {
        [SerializeField] protected string tutorialId;
        [SerializeField] protected bool popup = true;

        [SerializeField] protected Button button;

        void Start()
        {
            if(popup)
                button.SetOnClick(() =>
                {
                    // When SystemsManager.Instance is null, the click does nothing.
                    SystemsManager.Instance?.MissionSystem.ForceActivateMission(tutorialId);
                });
            else
                button.SetOnClick(() =>
                {
                    SystemsManager.Instance?.PanelManager?.OpenTutorialInJournal(tutorialId);
                });
        }
    }
}

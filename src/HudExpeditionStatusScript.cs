/*
 * Singleton HUD element for the selected expedition. Simulate hides the object when none is
 * selected, reinitializes it when the selection changes, blinks it once the stage is Complete, and
 * updates the progress bar and text. A left click opens the window for the expedition centre's map
 * object.
 */
using Infrastructure;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using TMPro;

namespace RalsaNo
{
	public class HudExpeditionStatusScript : MonoBehaviour, IPointerClickHandler
	{
		public static HudExpeditionStatusScript Instance { get; private set; }

		[SerializeField] WidgetProgressBar stageProgress;
		[SerializeField] TextMeshProUGUI stageProgressText;
		[SerializeField] TextMeshProUGUI expeditionName;
		[SerializeField] UIBlinking uiBlinking;
		[SerializeField] private Image expeditionIcon;


		private ExpeditionOption expedition;

		private void Awake()
		{
			if (Instance != null)
			{
				// On a duplicate, the older instance's object is destroyed and the newest one
				// becomes Instance.
				Utils.LogException("Instance of expedition status already exists");
				Destroy(Instance.gameObject);
			}
			Instance = this;
		}

		public void OnPointerClick(PointerEventData eventData)
		{
			if (eventData.button == PointerEventData.InputButton.Left)
				SystemsManager.Instance.PanelManager.OpenSelectedObjectWindow(ExpeditionManager.Instance.GetExpeditionCenter().MapObject);
		}

		public void Simulate(float deltaTime, float unscaledTime)
		{
			if (ExpeditionManager.Instance == null || ExpeditionManager.Instance.SelectedExpedition == null)
			{
				expedition = null;
				// Initialize reactivates the object when an expedition is selected again.
				gameObject.SetActive(false);
				return;
			}
			// A reference comparison, so only a different ExpeditionOption object triggers a
			// refresh of the name and icon.
			if (ExpeditionManager.Instance.SelectedExpedition != expedition)
			{
				Initialize(ExpeditionManager.Instance.SelectedExpedition);
			}

			uiBlinking.enabled = ExpeditionManager.Instance.Stage == ExpeditionManager.ExpeditionStage.Complete;

			UpdateDisplay();
		}

		public void Initialize(ExpeditionOption expedition)
		{
			this.expedition = expedition;
			expeditionName.text = expedition.Name;
			expeditionIcon.sprite = expedition.Icon;

			gameObject.SetActive(true);
		}

		protected void UpdateDisplay()
		{
			stageProgress.Value = ExpeditionManager.Instance.ProgressPercent;
			stageProgressText.text = ExpeditionManager.Instance.GetProgressText();
		}
	}
}

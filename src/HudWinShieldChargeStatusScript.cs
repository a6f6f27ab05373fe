/*
 * Shows shield win progress as a bar and a percentage text, and hides itself when there is no
 * current map or its ShieldWinSystem has no positive MaxProgress. Awake keeps a single static
 * Instance: a newer component logs an exception and destroys the older one's game object.
 */
using System;
using Infrastructure;
using TMPro;
using UnityEngine;
using UnityEngine.EventSystems;

namespace RalsaNo
{
	public class HudWinShieldChargeStatusScript : MonoBehaviour, IPointerClickHandler, IEventSystemHandler
	{
		[SerializeField]
		private WidgetProgressBar stageProgress;

		[SerializeField]
		private TextMeshProUGUI stageProgressText;

		public static HudWinShieldChargeStatusScript Instance { get; private set; }

		private void Awake()
		{
			if (Instance != null)
			{
				Utils.LogException("Instance of HudWinShieldChargeStatusScript already exists");
				UnityEngine.Object.Destroy(Instance.gameObject);
			}
			Instance = this;
		}

		public void OnPointerClick(PointerEventData eventData)
		{
		}

		public void Simulate(float deltaTime, float unscaledTime)
		{
			if (MapInstance.CurrentMap == null || MapInstance.CurrentMap.ShieldWinSystem.MaxProgress <= 0f)
			{
				gameObject.SetActive(false);
				return;
			}
			if (!gameObject.activeSelf)
			{
				gameObject.SetActive(true);
			}
			UpdateDisplay();
		}

		protected void UpdateDisplay()
		{
			// The bar takes MaxProgress, and the text shows the bar's value as a percentage
			// without the sign.
			stageProgress.Value = MapInstance.CurrentMap.ShieldWinSystem.MaxProgress;
			stageProgressText.text = "widgets.shieldwin.progress".GetText(stageProgress.Value.GetPercentValueTextWithoutSign());
		}
	}
}

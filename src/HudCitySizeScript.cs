/*
 * HUD panel showing population and capacity progress toward the next city size threshold, plus an
 * elections bar while a council pick is pending. Initialize must run before Simulate, because
 * Simulate and the hover read the stored CitySizeManager. Each Simulate call toggles the elections
 * block and then calls UpdateDisplay. The hover is built through a delegate, so its text is
 * regenerated by GetHoverText on request rather than fixed at setup.
 */
using UnityEngine;
using TMPro;
using UnityEngine.UI;
using Infrastructure;
using System.Collections.Generic;

namespace RalsaNo
{
	public class HudCitySizeScript : MonoBehaviour
	{
		[SerializeField] WidgetProgressBar capacityProgressBar;
		[SerializeField] WidgetProgressBar populationProgressBar;
		[SerializeField] TextMeshProUGUI currentSizeText;
		[SerializeField] TextMeshProUGUI nextSizeText;
		[SerializeField] TextMeshProUGUI popText;
		[SerializeField] Button cityInfoButton;
		[SerializeField] HoverFromDelegate hoverElement;
		[SerializeField] GameObject electionsObj;
		[SerializeField] WidgetProgressBar electionsProgressBar;
		[SerializeField] Button electionsButton;

		protected CitySizeManager citySizeManager;
		protected CitySizeConfig lastCurrentSize;
		/// <summary>
		/// Set after the max-size display is written once. From then on, each update only rewrites
		/// the population text.
		/// </summary>
		private bool maxSizeHandled;

		public void Initialize(CitySizeManager citySizeManager)
		{
			this.citySizeManager = citySizeManager;
			hoverElement.Initialize(GetHover);

			cityInfoButton.SetOnClick((() => SystemsManager.Instance.PanelManager.OpenCityInfoOrBuildingManagement()));
			electionsButton.SetOnClick((() => SystemsManager.Instance.PanelManager.OpenCouncilWindow(false)));
		}

		public void Simulate(float deltaTime, float unscaledTime)
		{
			var cm = SystemsManager.Instance.CouncilManager;
			if (cm != null && cm.IsNeedsSelectCouncilman)
			{
				if (!electionsObj.activeSelf)
				{
					electionsObj.SetActive(true);
				}
				// The bar fills as TimeToForce falls relative to TimeBetweenElectionsAndForce.
				electionsProgressBar.Value = 1 - (cm.TimeToForce / cm.TimeBetweenElectionsAndForce);
			}
			else
			{
				if (electionsObj.activeSelf)
				{
					electionsObj.SetActive(false);
				}
			}
			UpdateDisplay();
		}

		protected void UpdateDisplay()
		{
			var next = citySizeManager.NextSizeConfig;
			var current = citySizeManager.CurrentSizeConfig;

			var population = citySizeManager.GetCurrentPopulation();
			var capacity = citySizeManager.GetCurrentCapacity();

			popText.text = $"{population} / {capacity}";

			// No next size config means the city is at its largest size.
			if (next == null)
			{
				if (!maxSizeHandled)
				{
					lastCurrentSize = current;
					currentSizeText.text = TextUtils.GetText("hud.citysize.current-size", current?.Name, GameUtils.CityName);
					nextSizeText.text = TextUtils.GetText("hud.citysize.maxsize");
					// Disabling the hover here also keeps GetHoverText, which reads next.Name,
					// from running while next is null.
					hoverElement.enabled = false;
					capacityProgressBar.Value = 1f;
					populationProgressBar.Value = 1f;
					maxSizeHandled = true;
				}
				return;
			}
			// The size hover is turned off while the elections block is visible.
			hoverElement.enabled = !electionsObj.activeSelf;

			int min = current == null ? 0 : current.MinPopulation;
			// Example: current min 100, next min 300 and population 250 give a range of 200 and
			// (250-100)/200 = 0.75. A capacity of 400 gives 1.5, which is clamped to 1.
			float range = next.MinPopulation - min;
			capacityProgressBar.Value = Mathf.Clamp((capacity - min) / range, 0f, 1f);
			populationProgressBar.Value = Mathf.Clamp((population - min) / range, 0f, 1f);

			nextSizeText.text = TextUtils.GetText("hud.citysize.next-size", population, next.MinPopulation);
			// The current-size text is rewritten only when the current config changes.
			if (lastCurrentSize == current) return;
			lastCurrentSize = current;
			currentSizeText.text = TextUtils.GetText("hud.citysize.current-size", current.Name, GameUtils.CityName);
		}

		private IEnumerable<DisplayBuilderWidgetData> GetHover()
		{
			var titleData = new DisplayBuilderWidgetData()
			{
				widgetPrefabName = "HoverWidgetUpdatingTextPrefab",
				initData = (System.Func<string>)GetHoverText
			};
			return Utils.MakeArray(titleData);
		}

		private string GetHoverText()
		{
			var next = citySizeManager.NextSizeConfig;
			var population = citySizeManager.GetCurrentPopulation();
			var capacity = citySizeManager.GetCurrentCapacity();
			return TextUtils.GetText("hud.citysize.hover-title", next.Name) + "\n\n" +
				TextUtils.GetText("hud.citysize.hover-body", population, capacity, next.MinPopulation, next.Modifiers?.DescWithUnlocks);
		}
	}
}

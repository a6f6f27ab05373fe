/*
 * Shows one city size tier with its name, a bar and a text that compare the current population
 * with the tier's minimum population, and a hover describing the tier's modifiers and unlocks.
 */
using Infrastructure;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace RalsaNo
{

	public class CityLevelSlabScript : SlabBaseScript<CitySizeConfig>, ISlab<CitySizeConfig>
	{
		protected override string HoverText => GetHoverText();

		[SerializeField] private WidgetProgressBar populationProgressBar;
		[SerializeField] private TextMeshProUGUI popText;
		[SerializeField] private TextMeshProUGUI sizeTitle;


		public void Initialize(CitySizeConfig obj, UnityActions actions = null, object[] properties = null)
		{
			this.Initialize(actions, obj);
			sizeTitle.text = obj.Name;
			this.Refresh();
		}

		public override void Refresh()
		{
			// The parameterless Refresh reads the population from the city size manager and hands
			// it to the overload.
			int curPop = SystemsManager.Instance.CitySizeManager.GetCurrentPopulation();
			Refresh(curPop);
		}

		public void Refresh(int currentPop)
		{
			// For example, 150 people against a minimum of 200 gives a bar value of 0.75 and the
			// text "150 / 200".
			populationProgressBar.Value = (float)currentPop / obj.MinPopulation;
			popText.text = currentPop + " / " + obj.MinPopulation;
		}

		private string GetHoverText()
		{
			// If the tier has no modifiers, the text argument is null.
			string text = obj.Modifiers?.DescWithUnlocks;
			return TextUtils.GetText("windows.city-info.level-hover", text);
		}
	}

}

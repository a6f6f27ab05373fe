/*
 * Shows one council faction with its name, icon, current influence, active bonuses and a bar split
 * into coloured sections, one for each influence level. Initialize stores the manager and the
 * faction, takes the manager's minimum and maximum influence as the bar's full span, and lays out
 * the sections once. Refresh only updates the influence text, the bonuses and the bar fill, so it
 * can be called again as influence changes.
 */
using System;
using System.Collections.Generic;
using Infrastructure;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace RalsaNo
{
	public class CouncilFactionSlabScript : MonoBehaviour
	{
		[SerializeField]
		private TextMeshProUGUI factionName;
		[SerializeField]
		private Image icon;
		[SerializeField]
		private TextMeshProUGUI influenceText;
		[SerializeField]
		private TextMeshProUGUI bonusesText;
		[SerializeField]
		private WidgetProgressBar influenceProgress;
		[SerializeField]
		private Transform influenceRectParent;

		private CouncilManager councilManager;
		private CouncilFactionType faction;
		/// <summary>
		/// Holds the manager's minimum and maximum influence; every value on the bar is normalised
		/// against it.
		/// </summary>
		private RangeValue influenceMinMax;

		private List<InfluenceLevelData> influenceLevels;
		private List<RectTransform> influenceRectObjects;

		public void Initialize(CouncilFactionType faction, CouncilManager councilManager)
		{
			this.councilManager = councilManager;
			this.faction = faction;
			influenceMinMax = new RangeValue(councilManager.MinInfluence, councilManager.MaxInfluence);
			SetupInfluenceLevels();
			factionName.text = faction.Name;
			icon.sprite = faction.Icon;
			Refresh();
		}

		public void Refresh()
		{
			int influence = councilManager.GetFactionInfluence(faction);
			influenceText.text = TextUtils.GetText("windows.council-window.influence", influence);
			bonusesText.text = councilManager.GetFactionInfluenceLevel(faction)?.BonusesText;
			influenceProgress.Value = influenceMinMax.InverseLerp(influence);
		}

		private void SetupInfluenceLevels()
		{
			// Each level's range is turned into a 0 to 1 span; for example, with influence from
			// -100 to 100, a range of 0 to 50 becomes 0.5 to 0.75.
			influenceLevels = new List<InfluenceLevelData>();
			//Resolve list of ranges
			foreach ((RangeValue range, FactionInfluenceLevel level) in faction.InfluenceLevels.GetAllRanges(influenceMinMax.min, influenceMinMax.max))
			{
				InfluenceLevelData newLevelData = new InfluenceLevelData(level, range, influenceMinMax);
				influenceLevels.Add(newLevelData);
			}
			//Set up display rects
			influenceRectObjects = new List<RectTransform>();
			// Child rects already placed under the parent are reused as sections, and the first
			// one serves as the template for any more.
			for (int i = 0; i < influenceRectParent.childCount; i++)
			{
				influenceRectObjects.Add(influenceRectParent.GetChild(i) as RectTransform);
			}
			// With no children there is no template to clone, so no section is laid out.
			if (influenceRectObjects.Count == 0)
			{
				Utils.LogException("No sections for influence rect objects");
				return;
			}
			for (int i = 0; i < influenceLevels.Count; i++)
			{
				if (influenceRectObjects.Count < i + 1)
				{
					//Create new influence rect
					influenceRectObjects.Add(CreateInfluenceRect());
				}
				RectTransform rectTrans = influenceRectObjects[i];
				InfluenceLevelData levelData = influenceLevels[i];

				// Anchors stretch each section across its normalised span over the full height,
				// and the zero offsets remove any margins.
				rectTrans.anchorMin = new Vector2(levelData.rangeNormalized.min, 0);
				rectTrans.anchorMax = new Vector2(levelData.rangeNormalized.max, 1);
				rectTrans.offsetMin = Vector2.zero;
				rectTrans.offsetMax = Vector2.zero;
				// Each section must carry an Image and a HoverFromKey component.
				rectTrans.gameObject.GetComponent<Image>().color = levelData.level.BgColor;
				rectTrans.gameObject.GetComponent<HoverFromKey>().SetTexts(null, GetHover(levelData));
			}
		}

		private RectTransform CreateInfluenceRect()
		{
			return Utils.InstantiateChild(influenceRectObjects[0], influenceRectParent);
		}

		private string GetHover(InfluenceLevelData data)
		{
			string GetValString(float val)
			{
				int valInt = Mathf.RoundToInt(val);
				// Negative values are shown in parentheses, so -20 shows as "(-20)".
				if (valInt < 0)
				{
					return "(" + valInt + ")";
				}
				return valInt.ToString();
			}
			MyStringBuilder sb = new MyStringBuilder();

			// The shown upper bound is max minus one, so touching ranges do not overlap in the
			// text: 0 to 50 reads as 0 to 49. The top range is raised by one first, so with a
			// maximum of 100 a range of 50 to 100 reads as 50 to 100.
			int maxVal = Mathf.RoundToInt(data.range.max);
			if (maxVal == councilManager.MaxInfluence)
			{
				//Add one so that they say they are in the range even if it is at max
				maxVal++;
			}

			sb.AddTextNextLine(TextUtils.GetText("windows.council-window.influence-range", GetValString(data.range.min), GetValString(maxVal - 1)));
			sb.AddTextNextParagraph(data.level.BonusesText);
			return sb.ToString();
		}

		public class InfluenceLevelData
		{
			public FactionInfluenceLevel level;
			public RangeValue range;
			public RangeValue rangeNormalized;

			public InfluenceLevelData(FactionInfluenceLevel level, RangeValue range, RangeValue influenceMinMax)
			{
				this.level = level;
				this.range = range;
				// Both ends of the range are mapped into the manager's span, which gives the
				// anchor fractions used for the section.
				this.rangeNormalized = new RangeValue(influenceMinMax.InverseLerp(range.min), influenceMinMax.InverseLerp(range.max));
			}
		}
	}
}

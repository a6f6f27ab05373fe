/*
 * Fills the score panel with the city and tribe names, one labelled line and hover per score
 * breakdown entry, and a summary line. The summary gives the raw score, the difficulty multiplier
 * as a percentage and the rounded final score; e.g. 1000 points at 1.25 gives "125%" and 1250.
 */
using System.Globalization;
using Infrastructure;
using TMPro;
using UnityEngine;

namespace RalsaNo
{
	/// <summary>
	/// Panel that shows the score
	/// </summary>
	public class ScorePanelScript : PanelBaseScript
	{
		[SerializeField] protected TextMeshProUGUI title;
		[SerializeField] protected TextMeshProUGUI tribeText;
		[SerializeField] protected TextMeshProUGUI[] scoreElements;
		[SerializeField] protected TextMeshProUGUI scoreSummary;

		public void Initialize(MapInstance map, ScoreManager scoreManager)
		{
			title.text = GameUtils.CityName;
			tribeText.text = GameUtils.TribeName;
			int score = scoreManager.CalculateScore(map, out var breakdown);
			float difficultyMultiplier = SystemsManager.Instance.DifficultyManager.Multiplier;
			int i = 0;
			foreach (var b in breakdown)
			{
				// Breakdown entries beyond the number of text elements are logged and dropped.
				if (i >= scoreElements.Length)
				{
					Infrastructure.Utils.LogException("Insufficient scoreElements. i = " + i);
					break;
				}
				// Label and hover texts are looked up from the breakdown key, so each key needs
				// both text entries.
				var text = TextUtils.GetText("windows.score.elements." + b.Key + ".text");
				scoreElements[i].text = text + ": " + b.Value;
				scoreElements[i].gameObject.SetHover(null, TextUtils.GetText("windows.score.elements." + b.Key + ".hover"));
				++i;
			}

			scoreSummary.text = TextUtils.GetText("windows.score.score-summary", score, difficultyMultiplier.ToString("0%", CultureInfo.InvariantCulture), Mathf.RoundToInt(score * difficultyMultiplier));
		}
	}
}

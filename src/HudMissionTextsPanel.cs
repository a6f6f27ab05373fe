/*
 * Rebuilds the HUD list of a mission's texts. Initialize clears the container, instantiates one
 * HudMissionTextDisplay per mission text and records each row in textDisplays keyed by its text
 * object.
 */
using System.Collections.Generic;
using Infrastructure;
using UnityEngine;

namespace RalsaNo
{
	public class HudMissionTextsPanel : MonoBehaviour
	{
		[SerializeField]
		protected Transform textsContainer;

		[SerializeField]
		protected HudMissionTextDisplay textPrefab;

		/// <summary>
		/// Initialize only adds or overwrites entries here; it never removes any.
		/// </summary>
		public Dictionary<TextWithVideoOrImage, HudMissionTextDisplay> textDisplays = new Dictionary<TextWithVideoOrImage, HudMissionTextDisplay>();

		protected MissionType mission;

		public void Initialize(MissionType mission)
		{
			this.mission = mission;
			this.textsContainer.DestroyChildren();
			foreach (TextWithVideoOrImage textWithVideoOrImage in mission.MisionTexts)
			{
				HudMissionTextDisplay hudMissionTextDisplay = this.textPrefab.InstantiateChild(this.textsContainer);
				hudMissionTextDisplay.Initialize(textWithVideoOrImage, mission);
				this.textDisplays[textWithVideoOrImage] = hudMissionTextDisplay;
			}
		}
	}
}

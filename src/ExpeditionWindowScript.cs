/*
 * Shows the expedition minigame map for a manager and closes itself when that manager reports the
 * expedition has ended.
 */
using UnityEngine;

namespace RalsaNo
{
	public class ExpeditionWindowScript : WindowPanelBaseScript
	{
		[SerializeField] protected ExpeditionMinigameMapScript map;

		protected ExpeditionMinigameManager expeditionManager;

		public void Initialize(ExpeditionMinigameManager expeditionManager)
		{
			map.Initialize(expeditionManager.Map, expeditionManager);
			// The handler is added on every Initialize and never removed here.
			expeditionManager.onExpeditionEnded += Close;
		}
	}
}

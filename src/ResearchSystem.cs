/*
 * Each tick feeds the shared pool of research-points items into the current research, then removes
 * exactly the amount the research consumed. When the instant-research debug setting is on, the
 * current research is completed outright first.
 */
namespace RalsaNo
{
	using Infrastructure;
	using UnityEngine;

	public class ResearchSystem
	{
		protected DisabledObjectsSystem disableSystem;
		protected ResearchManager researchManager;
		protected ResearchType lastResearch;
		private ItemType researchItem;

		public ResearchSystem(ResearchManager researchManager, MapInstance map)
		{
			this.researchManager = researchManager;
			this.disableSystem = map.DisableSystem;
			this.lastResearch = researchManager.CurrentResearch;
			this.researchItem = TypesManager.Instance.GetByKey<ItemType>("research-points");
		}

		public void Simulate(float deltaTime, float unscaledTime)
		{
			ResearchType researchType = this.researchManager.CurrentResearch;

			if (researchType == null)
			{
				return;
			}

			if (DebugSettings.Instance.instantResearch)
			{
				// After this a non-repeating research counts as complete, so AdvanceResearch below
				// returns 0 and no points are spent.
				this.researchManager.CompleteResearch(researchType);
			}

			int shared = GameUtils.GetSharedItemCount(this.researchItem);
			// Consumption is capped at the remaining cost, so leftover points stay in the pool for
			// the next tick.
			int used = this.researchManager.AdvanceResearch(researchType, shared);
			GameUtils.RemoveSharedCosts(this.researchItem, used);
		}
	}
}

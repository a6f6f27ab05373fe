/*
 * Lets the player pick one item from each of a series of reward option lists, one list at a time.
 * Initialize either copies the lists from an expedition, which shows a close button, or wraps a
 * single list with no manager. ActivateNextReward takes the first remaining list, skips empty ones
 * and closes when none are left. A pick goes to the expedition manager or to the static
 * non-expedition handler, then moves on to the next list.
 */
using Infrastructure;
using System.Collections.Generic;
using System.Linq;
using TMPro;
using UnityEngine;

namespace RalsaNo
{
	public class ExpeditionRewardSelectWindowScript : WindowPanelBaseScript
	{
		/// <summary>
		/// With no manager, meaning a single reward from outside an expedition, the window cannot
		/// be closed until a choice is made.
		/// </summary>
		public override bool CanClose => expeditionManager != null;

		[SerializeField] protected Transform optionsParent;
		[SerializeField] protected ExpeditionRewardSlabScript optionPrefab;
		[SerializeField] protected TextMeshProUGUI rewardTitle;

		[SerializeField] protected DisplayBuilderScript selectedDisplayBuilder;

		private List<List<ItemInstance>> allRewardOptions;
		private List<ExpeditionRewardLevelData> rewardData;
		private List<ItemInstance> currentOptions;
		private ExpeditionRewardLevelData currentReward;
		private ExpeditionManager expeditionManager;

		public void Initialize(List<ExpeditionRewardLevelData> rewardData, List<List<ItemInstance>> allRewardOptions, ExpeditionManager expeditionManager)
		{
			Initialize(TextUtils.GetText("windows.expedition-rewards.title"));

			this.expeditionManager = expeditionManager;
			// Copies are made because ActivateNextReward removes entries from these lists.
			this.allRewardOptions = allRewardOptions.ToList();
			this.rewardData = rewardData.ToList();
			windowBase.closeButton.gameObject.SetActive(true);
		}

		public void Initialize(string title, ExpeditionRewardLevelData rewardData, List<ItemInstance> rewardOptions)
		{
			Initialize(title);

			expeditionManager = null;
			this.allRewardOptions = new List<List<ItemInstance>> { rewardOptions };
			this.rewardData = new List<ExpeditionRewardLevelData> { rewardData };
			windowBase.closeButton.gameObject.SetActive(false);
		}

		public void ActivateNextReward()
		{
			if(allRewardOptions.Count == 0)
            {
				Debug.Log("No more rewards, closing");
				Close();
				return;
			}

			// allRewardOptions and rewardData are consumed in step and must be the same length, or
			// First on rewardData throws.
			currentOptions = allRewardOptions.First();
			allRewardOptions.RemoveAt(0);
			currentReward = rewardData.First();
			rewardData.RemoveAt(0);
			
			if(currentOptions.IsEmpty())
            {
				Debug.Log("reward " + currentReward.Key + " has 0 options, skipping");
				// Recursion continues until a non-empty list is found or none are left, which
				// closes the window.
				ActivateNextReward();
				return;
			}

			optionsParent.DestroyChildren();
			foreach(ItemInstance item in currentOptions)
            {
				Utils.InstantiateChild(optionPrefab, optionsParent).Initialize(item, ItemSelected, ItemHovered);
			}

			rewardTitle.text = currentReward.Title;

			if(!string.IsNullOrEmpty(currentReward.RewardType.MissionOnAcquire))
            {
				// Each reward type with a tutorial key starts that tutorial when its options are
				// shown.
				GameUtils.ActivateTutorial(currentReward.RewardType.MissionOnAcquire);
			}
		}

		private void ItemSelected(ItemInstance item)
		{
			if(expeditionManager == null)
            {
				ExpeditionManager.NonExpeditionRewardSelected(item);
            }
            else
            {
				expeditionManager.ExpeditionRewardSelected(item);
			}

			AudioManager.PlayClipAtCamera("expedition-award-select");
			// Every pick advances, so picking from the last list closes the window.
			ActivateNextReward();
		}

		private void ItemHovered(ItemInstance item)
        {
			// Hovering an option shows its detailed hover in the side panel.
			selectedDisplayBuilder.Initialize(item.ItemType.GetComplexHover(false, true));
		}
	}
}

/*
 * Completes a mission step once the player holds the configured items, or has gained them since
 * the step began. It listens to count changes on the player inventory, and also on the shared
 * inventory when storage is included. Each change only marks the total dirty and, in gain mode,
 * records positive changes. The total is recomputed lazily the next time completion or status is
 * asked for.
 */
using System;
using System.Linq;
using Infrastructure;
using UnityEngine;

namespace RalsaNo
{
	public class MissionObjectiveHaveItems : MissionObjectiveBase
	{
		public MissionObjectiveHaveItems(ConfigEntity objectiveConfig) : base(objectiveConfig)
		{
			this.gain = objectiveConfig.GetValueOrDefault<bool>("gain", false);
			this.includeStorage = objectiveConfig.GetValueOrDefault<bool>("include-storage", false);
			this.gainedItems = new Inventory();
			this.needed = GameUtils.ParseInventory(ConfigUtils.ParseDictionary<int>(objectiveConfig, ConfigConstants.PropertyItems));
			// totalNeeded sums every configured amount across all item types.
			this.totalNeeded = this.needed.CountAllItems();
			// The objective text uses only the first configured item and its amount.
			IReadOnlyItemInstance readOnlyItemInstance = this.needed.First<IReadOnlyItemInstance>();
			base.SetTexts(new object[]
			{
				readOnlyItemInstance.ItemType.Name,
				readOnlyItemInstance.Amount
			});
		}

		public override void StepStarted()
		{
			base.StepStarted();
			PlayerCharacter.Instance.Inventory.onItemCountChanged += new Action<ItemType, int>(this.ItemCountChanged);
			if (this.includeStorage)
			{
				GameUtils.SharedInventory.onItemCountChanged += new Action<ItemType, int>(this.ItemCountChanged);
			}
		}

		public override void StepEnded()
		{
			PlayerCharacter.Instance.Inventory.onItemCountChanged -= new Action<ItemType, int>(this.ItemCountChanged);
			if (this.includeStorage)
			{
				GameUtils.SharedInventory.onItemCountChanged -= new Action<ItemType, int>(this.ItemCountChanged);
			}
			base.StepEnded();
		}

		public override bool IsObjectiveComplete(float deltaTime, float unscaledTime)
		{
			if (this.dirty)
			{
				this.CalcHave();
			}
			return this.totalHave >= this.totalNeeded;
		}

		public override string GetStatusText()
		{
			if (this.dirty)
			{
				this.CalcHave();
			}
			return this.totalHave.ToString() + " / " + this.totalNeeded.ToString();
		}

		protected void ItemCountChanged(ItemType item, int changeAmount)
		{
			this.dirty = true;
			// Losses are not subtracted from gainedItems, so in gain mode spending items does not
			// undo progress.
			if (changeAmount > 0)
			{
				this.gainedItems.AddItem(item, changeAmount);
			}
		}

		protected void CalcHave()
		{
			this.totalHave = 0;
			foreach (IReadOnlyItemInstance readOnlyItemInstance in this.needed)
			{
				ItemType itemType = readOnlyItemInstance.ItemType;
				// Each item adds at most its required amount, so a surplus of one item cannot
				// cover another: needing 3 of A and 2 of B while holding 10 of A and none of B
				// gives 3.
				this.totalHave += Mathf.Min(readOnlyItemInstance.Amount, this.gain ? this.gainedItems.GetItemCount(itemType) : (this.includeStorage ? GameUtils.GetSharedItemCount(itemType) : GameUtils.GetPlayerItemAmount(itemType)));
			}
			this.dirty = false;
		}

		protected Inventory needed;

		protected Inventory gainedItems;

		protected bool gain;

		protected bool includeStorage;

		protected int totalNeeded;

		protected int totalHave;

		protected bool dirty = true;
	}
}

/*
 * A tutorial step action that gives the configured items to the player, or removes them through
 * shared costs. It does so in PerformBefore, or in PerformAfter when do-after is set.
 */
using Infrastructure;

namespace RalsaNo
{
	public class TutorialActionsGiveItems : TutorialStepActions
	{
		public TutorialActionsGiveItems(ConfigEntity actionConfig) : base(actionConfig)
		{
			this.items = GameUtils.ParseInventory(actionConfig, "items");
			this.isSetAmount = actionConfig.GetValueOrDefault<bool>("set-amount", false);
			this.isDoAfter = actionConfig.GetValueOrDefault<bool>("do-after", false);
			this.isRemove = actionConfig.GetValueOrDefault<bool>("remove", false);
		}

		public override void PerformBefore()
		{
			base.PerformBefore();
			if (!this.isDoAfter)
			{
				this.GiveItems();
			}
		}

		public override void PerformAfter()
		{
			base.PerformAfter();
			if (this.isDoAfter)
			{
				this.GiveItems();
			}
		}

		private void GiveItems()
		{
			if (this.isRemove)
			{
				GameUtils.RemoveSharedCosts(this.items, true);
				return;
			}
			// Working on a copy leaves the configured items unchanged for any later call.
			Inventory inventory = this.items.MakeCopy();
			// In set-amount mode, the shared and global inventories are removed from the copy
			// first, so only the remainder is given.
			if (this.isSetAmount)
			{
				inventory.RemoveInventory(GameUtils.SharedInventory);
				inventory.RemoveInventory(GameUtils.GlobalInventory);
			}
			GameUtils.GivePlayerItems(inventory, true, null);
		}

		private Inventory items;

		private bool isSetAmount;

		private bool isDoAfter;

		private bool isRemove;
	}
}

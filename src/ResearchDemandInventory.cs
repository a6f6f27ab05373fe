/*
 * Reports which items a research still needs, as a demand inventory built over a cost inventory
 * and a supplied inventory. Counts are clamped to 0 or 1, so it signals whether there is a need,
 * not how much.
 */
namespace RalsaNo
{
	using Infrastructure;
	using UnityEngine;

	public class ResearchDemandInventory : IDemandInventory
	{
		protected IReadOnlyInventory costs;
		protected IReadOnlyInventory supplied;

		public void Reset()
		{
			this.costs = null;
			this.supplied = null;
		}

		public void Initialize(IReadOnlyInventory costs, IReadOnlyInventory supplied)
		{
			this.costs = costs;
			this.supplied = supplied;
		}

		public int GetItemCount(ItemType itemType)
		{
			if (this.costs == null)
			{
				return 0;
			}

			// Example: cost 10 and supplied 4 gives 6, clamped to 1; supplied 12 gives -2, clamped
			// to 0.
			return Mathf.Clamp(this.costs.GetItemCount(itemType) - this.supplied.GetItemCount(itemType), 0, 1);
		}

		public bool HasInventory(IReadOnlyInventory other)
		{
			if (this.costs == null)
			{
				return false;
			}

			// True as soon as any item in other is still needed.
			foreach (IReadOnlyItemInstance item in other)
			{
				if (this.GetItemCount(item.ItemType) > 0)
				{
					return true;
				}
			}

			return false;
		}
	}
}

/*
 * Base for objects that report resource costs, production and assigned items. Each getter first
 * calls the overridable UpdateBalance, then returns the current stored inventory. By default
 * UpdateBalance does nothing, so the empty inventories set up in the constructor are returned.
 */
using Infrastructure;
using UnityEngine;

namespace RalsaNo
{
	public abstract class BalanceAffector : IBalanceAffector
	{
		protected AccurateInventory balanceCosts;
		protected AccurateInventory balanceProduced;
		protected Inventory balanceAssigned;

		public BalanceAffector()
		{
			balanceCosts = new AccurateInventory();
			balanceProduced = new AccurateInventory();
			balanceAssigned = new Inventory();
		}

		public virtual AccurateInventory GetRequiredCosts()
		{
			UpdateBalance();
			return balanceCosts;
		}

		public virtual AccurateInventory GetProduced()
		{
			UpdateBalance();
			return balanceProduced;
		}

		public virtual Inventory GetAssigned()
		{
			UpdateBalance();
			return balanceAssigned;
		}

		protected virtual void UpdateBalance() { }

		/// <summary>
		/// Replaces the inventories with new objects instead of emptying them, so references handed
		/// out earlier keep their old contents.
		/// </summary>
		protected void ClearBalance()
		{
			balanceCosts = new AccurateInventory();
			balanceProduced = new AccurateInventory();
			balanceAssigned = new Inventory();
		}
	}
}

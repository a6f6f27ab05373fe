/*
 * Presents a list of item costs as icon-text slabs, each showing how many of an item is held
 * against how many are needed. Initialize must run first: it stores the inventory, builds one
 * CostsContainerItem per cost entry and makes the have/need text the active formatter. Each item
 * is given ActiveTextGetter rather than the formatter itself, so a later OverrideTextGetter or
 * SetExtraHave changes every item's text without rebuilding the items. Update passes the frame
 * tick on to each item.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using Infrastructure;
using UnityEngine;

namespace RalsaNo
{
	public class CostsContainer : MonoBehaviour, IContainer<IIconTextSlabData>, IEnumerable<IIconTextSlabData>, IEnumerable
	{
		public event Action<string, IIconTextSlabData> onItemAdded;

		public event Action<string, IIconTextSlabData> onItemRemoved;

		/// <summary>
		/// Needs Initialize to have run, since items is null until then.
		/// </summary>
		public int Count
		{
			get
			{
				return this.items.Count;
			}
		}

		protected void Update()
		{
			foreach (CostsContainerItem costsContainerItem in this.items)
			{
				costsContainerItem.DoUpdate();
			}
		}

		public void Initialize(IContainer<IReadOnlyItemInstance> costs, IReadOnlyInventory have)
		{
			this.have = have;
			this.activeTextGetter = new Func<CostsContainerItem, string>(this.CostsTextGetter);
			this.items = new List<CostsContainerItem>();
			foreach (IReadOnlyItemInstance readOnlyItemInstance in costs)
			{
				CostsContainerItem item = new CostsContainerItem(readOnlyItemInstance.ItemType, readOnlyItemInstance.Amount, new Func<CostsContainerItem, string>(this.ActiveTextGetter));
				this.items.Add(item);
			}
		}

		public IEnumerator<IIconTextSlabData> GetEnumerator()
		{
			return this.items.Cast<IIconTextSlabData>().GetEnumerator();
		}

		IEnumerator IEnumerable.GetEnumerator()
		{
			return this.GetEnumerator();
		}

		public void OverrideTextGetter(Func<CostsContainerItem, string> textGetter)
		{
			this.activeTextGetter = textGetter;
		}

		public void SetExtraHave(Func<ItemType, int> extraHave)
		{
			this.extraHave = extraHave;
		}

		public int GetExtraHave(ItemType item)
		{
			// With no SetExtraHave delegate, the extra amount is zero.
			Func<ItemType, int> func = this.extraHave;
			if (func == null)
			{
				return 0;
			}
			return func(item);
		}

		public string ActiveTextGetter(CostsContainerItem item)
		{
			return this.activeTextGetter(item);
		}

		public string CostsTextGetter(CostsContainerItem item)
		{
			// Adds any extra amount to the inventory count: 3 held plus 2 extra against a cost of
			// 4 is shown as have 5, need 4.
			return GameUtils.GetHaveNeedTextWithColor(GameUtils.GetItemAmount(item.ItemType, this.have) + this.GetExtraHave(item.ItemType), item.CostAmount, false);
		}

		public string ProducedTextGetter(CostsContainerItem item)
		{
			int itemAmount = GameUtils.GetItemAmount(item.ItemType, this.have);
			// Puts the cost first and the have count in parentheses: a cost of 2 with 5 held and 1
			// extra gives "2 (6)".
			return string.Format("{0} ({1})", item.CostAmount, itemAmount + this.GetExtraHave(item.ItemType));
		}

		protected List<CostsContainerItem> items;

		protected IReadOnlyInventory have;

		protected Func<CostsContainerItem, string> activeTextGetter;

		protected Func<ItemType, int> extraHave;
	}
}

/*
 * Displays an item's icon and a count text produced by the EconomyBalanceSystem, with a hover from
 * the same system. The count type string given to Initialize chooses how that system formats both
 * the text and the hover.
 */
using System;
using Infrastructure;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace RalsaNo
{
	public class ItemCountSlabScript : SlabBaseScript<ItemType>
	{
		public enum CountSlabType
		{
			Global,
			Normal,
			Assigned
		}

		[SerializeField]
		private TextMeshProUGUI displayText;

		[SerializeField]
		private Image itemIcon;

		private ItemType item;

		private CountSlabType countType;

		private int total;

		private Image levelIcon;

		protected override Func<string> HoverTextGetter => GetHoverText;

		public void Initialize(ItemType item, string countTypeStr)
		{
			base.Initialize(null, item);
			this.item = item;
			itemIcon.sprite = item.Icon;
			if (levelIcon != null)
			{
				UnityEngine.Object.Destroy(levelIcon.gameObject);
				levelIcon = null;
			}
			if (item.LevelIcon != null)
			{
				// Overlay for the item's level icon, created on top of the item icon.
				Utils.CreateOntopImage(itemIcon.transform, item.LevelIcon, "LevelIcon");
			}
			// Parsing is case-sensitive: "Assigned" gives Assigned, while "assigned" or an unknown
			// string is logged and falls back to Normal.
			if (!Enum.TryParse<CountSlabType>(countTypeStr, out countType))
			{
				Utils.LogException("Can't parse coutn slab type: " + countTypeStr + " for item: " + item.Key);
				countType = CountSlabType.Normal;
			}
		}

		public void SetNumbers(EconomyBalanceSystem balanceSystem, int total)
		{
			// total is kept so the hover shows the same number as the text.
			this.total = total;
			displayText.text = balanceSystem.GetItemText(item, total, countType);
		}

		public override void Refresh()
		{
		}

		protected string GetHoverText()
		{
			// Without a SystemsManager or an economy system, the item's own hover text is used.
			if (SystemsManager.Instance?.EconomyBalanceSystem != null)
			{
				return SystemsManager.Instance.EconomyBalanceSystem.GetItemHover(item, total, countType);
			}
			return item.Hover;
		}
	}
}

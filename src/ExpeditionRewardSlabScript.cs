/*
 * Shows one expedition reward item with its name, amount and icon, and passes that item to the
 * caller's callbacks when the pointer enters it or left-clicks it.
 */
using Infrastructure;
using System;
using TMPro;
using UnityEngine;
using UnityEngine.EventSystems;

namespace RalsaNo
{
	public class ExpeditionRewardSlabScript : MonoBehaviour, IPointerClickHandler, IPointerEnterHandler
	{
		[SerializeField] private TextMeshProUGUI title;
		[SerializeField] private IconTextSlabScript itemSlab;
		[SerializeField] private TextMeshProUGUI amountText;

		private Action<ItemInstance> onClick;
		private Action<ItemInstance> onHover;

		private ItemInstance item;

		public virtual void OnPointerClick(PointerEventData eventData)
		{
			// Only the left button triggers the click callback; the callbacks may be null.
			if (eventData.button == PointerEventData.InputButton.Left)
			{
				onClick?.Invoke(item);
			}
		}

		public void OnPointerEnter(PointerEventData eventData)
		{
			onHover?.Invoke(item);
		}

		public void Initialize(ItemInstance item, Action<ItemInstance> onClick, Action<ItemInstance> onHover)
		{
			this.item = item;
			this.onClick = onClick;
			this.onHover = onHover;
			title.text = item.ItemType.Name;
			amountText.text = item.Amount.ToString();
			IconTextSlabData data = GameUtils.CreateIconTextSlabDataFromItem(item.ItemType);
			// The item slab's own hover is cleared, so hovering reports only through onHover.
			data.SetHover(null);
			itemSlab.Initialize(data);
		}
	}
}

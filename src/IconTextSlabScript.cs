/*
 * Standard slab for IIconTextSlabData, showing its icon, optionally in a small variant, and its
 * display text, with a level badge over the icon when the data provides one. Initialize stores the
 * data and an optional first bool property, then Refresh draws everything.
 */
using UnityEngine;
using UnityEngine.UI;
using Infrastructure;
using TMPro;

namespace RalsaNo
{
	/// <summary>
	/// Basic implementation of IconTextSlabBase, can also be extended as a function for more complicated slabbing.
	/// Display IIconTextSlabData.
	/// </summary>
	public class IconTextSlabScript : IconTextSlabBase
	{
		[SerializeField]
		protected TextMeshProUGUI displayText;
		[SerializeField]
		protected Image itemIcon;

		public Image IconImage => itemIcon;
		protected bool tryGetSmall;
		protected Image levelImage;
		protected override string HoverText => obj?.Hover;

		public override void Initialize(IIconTextSlabData obj, UnityActions actions = null, object[] properties = null)
		{
			this.Initialize(actions, obj);
			// Only a true value sets the flag, so once it is set, later Initialize calls passing
			// false leave it set.
			if (properties != null && properties.Length > 0 && properties[0] is bool tryGetSmallVal)
			{
				if (tryGetSmallVal)
				{
					tryGetSmall = true;
				}
			}
			this.Refresh();
		}

		public override void Refresh()
		{
			if (itemIcon != null)
			{
				Sprite newIcon = obj.Icon;
				if (tryGetSmall)
				{
					newIcon = GameUtils.TryGetSmallIcon(newIcon);
				}
				itemIcon.sprite = newIcon;
			}
			RefreshText();

			// The badge is created once and then only has its sprite swapped; data without a level
			// icon removes it.
			if(obj is IHasLevelIcon iconContent && iconContent.LevelIcon != null)
			{
				if (levelImage == null)
				{
					levelImage = Utils.CreateOntopImage(itemIcon.transform, iconContent.LevelIcon, "LevelIcon");
				}
				else if(levelImage.sprite != iconContent.LevelIcon)
				{
					levelImage.sprite = iconContent.LevelIcon;
				}
			}
			else if(levelImage != null)
			{
				Destroy(levelImage.gameObject);
				levelImage = null;
			}
		}

		/// <summary>
		/// Public so the text can be updated without touching the icon or the badge.
		/// </summary>
		public void RefreshText()
		{
			if (displayText != null)
			{
				displayText.text = obj.GetDisplayText();
			}
		}
	}
}

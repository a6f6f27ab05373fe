/*
 * Shows one encyclopedia entry in a list with its name and icon, a marker for unseen entries and a
 * background that switches when the entry is selected. Refresh adds a level badge over the icon
 * when the entry provides one.
 */
using Infrastructure;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace RalsaNo
{
	public class GamepediaSlabScript : SlabBaseScript<IGamepediaEntry>, ISlab<IGamepediaEntry>
	{
		[SerializeField]
		private TextMeshProUGUI title;
		[SerializeField]
		private Image icon;
		[SerializeField]
		private Sprite selectedBackgroundSprite;
		[SerializeField]
		private Sprite regularBackgroundSprite;
		[SerializeField]
		private Image selectedBackgroundImage;
		[SerializeField]
		private Image unseenImage;

		protected Image levelImage;

		public void Initialize(IGamepediaEntry obj, UnityActions actions, object[] properties)
		{
			this.Initialize(actions, obj);
			unseenImage.gameObject.SetActive(false);
			// Tooltips are turned off for every entry slab, and the unseen marker starts hidden
			// until SetUnseen is called.
			DisableAllTooltips = true;
			Refresh();
		}

		public override void Refresh()
		{
			title.text = obj.Name;
			icon.sprite = obj.Icon;
			icon.gameObject.SetActive(obj.Icon != null);
			if(obj.Icon != null)
			{
				// The badge is reused and only its sprite is swapped, and the early return keeps
				// it from being destroyed below.
				if(obj is IHasLevelIcon iconContent && iconContent.LevelIcon != null)
				{
					if (levelImage == null)
					{
						levelImage = Utils.CreateOntopImage(icon.transform, iconContent.LevelIcon, "LevelIcon");
					}
					else if(levelImage.sprite != iconContent.LevelIcon)
					{
						levelImage.sprite = iconContent.LevelIcon;
					}
					return;
				}
			}
			// Reached when there is no icon or no level icon, so any leftover badge is removed.
			if(levelImage != null)
			{
				Destroy(levelImage.gameObject);
				levelImage = null;
			}
		}
		public void SetSelected(bool selected)
		{
			selectedBackgroundImage.sprite = selected ? selectedBackgroundSprite : regularBackgroundSprite;
		}
		public void SetUnseen(bool isUnseen)
		{
			unseenImage.gameObject.SetActive(isUnseen);
		}

		public void Hide()
		{
			this.gameObject.SetActive(false);
		}

		public void Show()
		{
			this.gameObject.SetActive(true);
		}
	}

}

/*
 * Text-button slab with a selected state: SetSelected swaps the background image's sprite between
 * the regular and selected sprites assigned in the Inspector.
 */
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

namespace RalsaNo
{
	public class SelectableTextSlabScript : TextButtonSlabScript
	{
		public void SetSelected(bool selected)
		{
			this.selectedBackgroundImage.sprite = (selected ? this.selectedBackgroundSprite : this.regularBackgroundSprite);
		}

		[SerializeField]
		private Sprite regularBackgroundSprite;

		[SerializeField]
		private Sprite selectedBackgroundSprite;

		[SerializeField]
		private Image selectedBackgroundImage;
	}
}

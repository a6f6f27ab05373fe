/*
 * Tab button that switches between regular and selected backgrounds and recolors its text when
 * selected.
 */
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

namespace RalsaNo
{
	public class TabButtonSlabScript : TextButtonSlabScript
	{
		public void SetSelected(bool val)
		{
			this.regularBg.gameObject.SetActive(!val);
			this.selectedBg.gameObject.SetActive(val);
			// The text's color at the first call is saved, so deselecting restores it.
			if (!this.origSet)
			{
				this.origColor = this.text.color;
				this.origSet = true;
			}
			this.text.color = (val ? this.selectedColor : this.origColor);
		}

		public void Activate()
		{
			// Runs the onClick given to Initialize directly, skipping the pointer checks.
			this.actions.onClick();
		}

		[SerializeField]
		private Image regularBg;

		[SerializeField]
		private Image selectedBg;

		[SerializeField]
		private Color selectedColor = Color.white;

		private Color origColor;

		private bool origSet;
	}
}

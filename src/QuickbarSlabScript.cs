/*
 * Quickbar entry built on the icon-text slab that adds a cooldown bar and a disabled look: a
 * dimmed icon color plus a disabled overlay.
 */
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

namespace RalsaNo
{
	public class QuickbarSlabScript : IconTextSlabScript
	{
		public void SetCooldown(float val)
		{
			if (this.cooldownProgressBar != null)
			{
				this.cooldownProgressBar.Value = val;
			}
		}

		protected override void OnSetEnabled(bool value)
		{
			base.OnSetEnabled(value);
			this.disabledBg.gameObject.SetActive(!value);
			this.itemIcon.color = (value ? this.regularIconColor : this.disabledIconColor);
			// Clicks still run while disabled, because the base click handler checks this flag
			// alongside Enabled.
			this.allowClickWhenDisabled = true;
		}

		[SerializeField]
		private Image disabledBg;

		[SerializeField]
		private WidgetProgressBar cooldownProgressBar;

		[SerializeField]
		private Color regularIconColor = Color.white;

		[SerializeField]
		private Color disabledIconColor = Color.white;
	}
}

/*
 * Icon-text slab for unlocks that hides its unlock-type image after the base initialization, each
 * time Initialize is called.
 */
using UnityEngine;
using TMPro;

namespace RalsaNo
{
	public class UnlockSlabScript : IconTextSlabScript
	{
		public override void Initialize(IIconTextSlabData obj, UnityActions actions, object[] properties)
		{
			base.Initialize(obj, actions, properties);
			this.unlockTypeImage.gameObject.SetActive(false);
		}

		[SerializeField]
		private UnityEngine.UI.Image unlockTypeImage;
	}
}

/*
 * Base for icon-and-text slabs, adding an icon that marks an entry as unavailable. The
 * sprite-and-colour overload can replace that icon's look, and the bool overload puts the original
 * look back.
 */
using UnityEngine;
using UnityEngine.UI;

namespace RalsaNo
{
	/// <summary>
	/// Base class for text slabs with icon.
	/// </summary>
	public abstract class IconTextSlabBase : SlabBaseScript<IIconTextSlabData>, ISlab<IIconTextSlabData>
	{
		[SerializeField]
		protected Image unavailableIcon;

		/// <summary>
		/// Saved on the first override only, so later overrides cannot replace the original look.
		/// </summary>
		private Sprite origSprite;
		private Color origColor;

		public abstract void Initialize(IIconTextSlabData obj, UnityActions actions = null, object[] properties = null);

		public void SetAvailable(bool available)
		{
			if (unavailableIcon != null)
			{
				unavailableIcon.gameObject.SetActive(!available);
				// Puts back the saved sprite and colour if an override has happened, and shows the
				// icon only when the entry is unavailable.
				if(origSprite != null)
				{
					unavailableIcon.sprite = origSprite;
					unavailableIcon.color = origColor;
				}
			}
		}

		public void SetAvailable(Sprite sprite, Color color)
		{
			if (unavailableIcon != null)
			{
				if(origSprite == null)
				{
					origSprite = unavailableIcon.sprite;
					origColor = unavailableIcon.color;
				}
				unavailableIcon.sprite = sprite;
				unavailableIcon.color = color;
				// A null sprite hides the icon.
				unavailableIcon.gameObject.SetActive(sprite != null);
			}
		}
	}
}

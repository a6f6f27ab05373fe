/*
 * Button row that shows an ITextSlabContent's text and uses its hover string as the tooltip.
 * Disabling it makes the button non-interactable and fades the text.
 */
using Infrastructure;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using TMPro;

namespace RalsaNo
{
	public class TextButtonSlabScript : SlabBaseScript<Infrastructure.ITextSlabContent>, ISlab<Infrastructure.ITextSlabContent>
	{
		[SerializeField]
		protected Button button;

		[SerializeField]
		protected TextMeshProUGUI text;

		protected override string HoverText
		{
			get
			{
				return this.obj?.TextSlabHover;
			}
		}

		public virtual void Initialize(Infrastructure.ITextSlabContent obj = null, UnityActions actions = null, object[] properties = null)
		{
			this.Initialize(actions, obj);
		}

		public override void Refresh()
		{
			// A null object leaves the label unchanged.
			if (this.obj != null)
			{
				text.text = this.obj.TextSlabText;
			}
		}

		protected override void OnSetEnabled(bool value)
		{
			base.OnSetEnabled(value);
			this.button.interactable = value;
			this.text.gameObject.SetAlpha(value ? 1f : 0.4f);
		}
	}
}

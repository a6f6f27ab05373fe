/*
 * Displays one mod in a list row: its title, description and image, an on/off toggle bound to the
 * mod's enabled state, and an edit button shown only for local mods. Flipping the toggle stores
 * the new state through the mod utilities and then redraws the row. Closing the edit window also
 * redraws it, so the row picks up any changes made there.
 */
using Infrastructure;
using UnityEngine;
using TMPro;
using System;
using UnityEngine.UI;

namespace RalsaNo
{
	public class ModSlabScript : SlabBaseScript<MyModInfo>, ISlab<MyModInfo>
	{
		[SerializeField]
		private TextMeshProUGUI title;

		[SerializeField]
		private TextMeshProUGUI info;

		[SerializeField]
		private Image screenshot;

		[SerializeField]
		private WidgetIconToggleScript onOffButton;

		[SerializeField]
        private Button editButton;

		protected string hoverText;

		protected override string HoverText
		{
			get
			{
				return this.hoverText;
			}
		}

		public void Initialize(MyModInfo obj, UnityActions actions, object[] properties)
		{
			// The toggle's callback goes to ModEnableDisable, which stores the new state and then
			// calls Refresh.
			this.onOffButton.Initialize(null, null, ModUtils.IsModEnabled(obj), delegate(bool val)
			{
				this.ModEnableDisable(val);
			});
			this.onOffButton.SetOffImage(null);
			editButton.gameObject.SetActive(ModUtils.IsLocalMod(obj));
			editButton.SetOnClick(EditButtonClicked);

			this.Initialize(actions, obj);
			this.Refresh();
		}

		public override void Refresh()
		{
			this.onOffButton.SetIsOn(ModUtils.IsModEnabled(this.obj));
			this.title.text = this.obj.title;
			this.info.text = this.obj.description;
			this.screenshot.sprite = this.obj.image; 
		}

		protected void ModEnableDisable(bool val)
		{
			GameConfig.ModUtilsInstance.SetModEnabled(this.obj, val);
			this.Refresh();
		}

		protected void EditButtonClicked()
		{
			var editPanel = PanelManagerScript.OpenModEditWindow(this.obj);
			Action onClose = null;
			// The handler removes itself on the first close, so repeated edits don't stack
			// handlers on one panel. It is declared as null first so the lambda can refer to
			// itself.
			onClose = ()=>
			{
				editPanel.onClose -= onClose;
				Refresh();
			};
			editPanel.onClose += onClose;
		}

	}
}

/*
 * Displays one save-game entry: the title with an optional ironman tag, the description, play time
 * in cycles, save date and build, a screenshot, and a delete button that asks for confirmation.
 * When the slab is disabled the row is half transparent, and the info text and hover explain that
 * the save isn't supported. Refresh rebuilds hoverText each time, and the base hover logic reads
 * it when the pointer enters.
 */
using System.Linq;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using TMPro;
using Infrastructure;

namespace RalsaNo
{
	public class SaveGameSlabScript : SlabBaseScript<SaveGameMetadata>, ISlab<SaveGameMetadata>
	{
		protected override string HoverText
		{
			get
			{
				return this.hoverText;
			}
		}

		public void Initialize(SaveGameMetadata obj, UnityActions actions, object[] properties)
		{
			base.Initialize(actions, obj);
			// Deletion runs only when the yes/no window answers true. The file is removed first,
			// then the entry is dropped from the save/load window if one is open.
			this.delButton.SetOnClick(delegate
			{
				PanelManagerScript.OpenYesNoWindow(TextUtils.GetText("windows.yesno.delete-save.title", new object[0]), TextUtils.GetText("windows.yesno.delete-save.text", new object[0]), null, delegate(bool val)
				{
					if (val)
					{
						SaveGameSystem.DeleteGame(obj.fileName);
						SaveLoadWindowScript instance = SaveLoadWindowScript.Instance;
						if (instance == null)
						{
							return;
						}
						instance.RemoveSave(obj);
					}
				});
			});
			this.Refresh();
		}

		public override void Refresh()
		{
			this.title.text = (this.obj.ironman ? string.Format("{0} - {1}", GameUtils.GetTextWithColor(TextUtils.GetText("general.ironman", new object[0]), "#E27D7F"), this.obj.name) : this.obj.name);
			// Play time is shown in whole cycles, rounded down. For example, 250 seconds with
			// 100-second cycles shows 2.
			int num = Mathf.FloorToInt(this.obj.playTime / GameConfig.CycleTimeInSeconds);
			this.info.text = TextUtils.GetText("windows.saveload.save-info-format", new object[]
			{
				this.obj.desc,
				num,
				this.obj.date.ToString("dd/MM/yyyy HH:mm"),
				this.obj.buildNum
			});
			// Cleared first so text from an earlier disabled state doesn't remain.
			this.hoverText = "";
			if (!this._enabled)
			{
				TextMeshProUGUI textMeshProUGUI = this.info;
				textMeshProUGUI.text += GameUtils.GetTextWithColor(TextUtils.GetText("windows.saveload.notsupported-postfix", new object[0]), "#E27D7F");
				this.hoverText = TextUtils.GetText("windows.saveload.notsupported-hover", new object[0]);
			}
			if (DebugSettings.Instance.enableDebugTools && this.obj.activeMods != null)
			{
				this.hoverText = this.hoverText + "\nMods:\n" + string.Join(", ", this.obj.activeMods);
			}
			this.screenshot.enabled = (this.obj.screenshot != null);
			if (this.screenshot.enabled)
			{
				// The 2x2 size is only a starting size; LoadImage resizes the texture to the
				// encoded image's dimensions.
				Texture2D texture2D = new Texture2D(2, 2);
				ImageConversion.LoadImage(texture2D, this.obj.screenshot);
				this.screenshot.texture = texture2D;
			}
		}

		protected override void OnSetEnabled(bool value)
		{
			base.OnSetEnabled(value);
			base.gameObject.SetAlpha(value ? 1f : 0.5f, null);
			this.Refresh();
		}

		[SerializeField]
		private TextMeshProUGUI title;

		[SerializeField]
		private TextMeshProUGUI info;

		[SerializeField]
		private RawImage screenshot;

		[SerializeField]
		private Button delButton;

		protected string hoverText;
	}
}

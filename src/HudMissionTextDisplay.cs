/*
 * Shows one mission text in the HUD with a hover icon chosen by what the text carries. Initialize
 * sets the label and configures the icon slab with an IconData whose hover getter builds its
 * widgets only when the icon is hovered. A video takes precedence over an image, and an image over
 * the dialogue button; with none of them the icon is hidden. The video and image hover builders
 * also raise a public static flag that any other code can read.
 */
using System;
using System.Collections.Generic;
using Infrastructure;
using TMPro;
using UnityEngine;

namespace RalsaNo
{
	public class HudMissionTextDisplay : MonoBehaviour
	{
		public void Initialize(TextWithVideoOrImage missionText, MissionType mission)
		{
			this.missionText = missionText;
			this.mission = mission;
			this.text.text = missionText.text;
			// The early returns make the cases exclusive: a text with both a video and an image
			// only gets the video hover.
			if (!string.IsNullOrEmpty(missionText.video))
			{
				this.videoOrImage.Initialize(new HudMissionTextDisplay.IconData(this.videoHoverSprite, () => this.GetVideoHover(missionText.video)), null, null);
				return;
			}
			if (!string.IsNullOrEmpty(missionText.image))
			{
				this.videoOrImage.Initialize(new HudMissionTextDisplay.IconData(this.imageHoverSprite, () => this.GetImageHover(missionText.image)), null, null);
				return;
			}
			// Only the dialogue variant gets a click action, which opens the mission's dialogue
			// through ShowDialogue.
			if (missionText.dialogueButton)
			{
				this.videoOrImage.Initialize(new HudMissionTextDisplay.IconData(this.dialogueSprite, new Func<IEnumerable<DisplayBuilderWidgetData>>(this.GetDialogueHover)), UnityActions.CreateLeftClick(new UnityEngine.Events.UnityAction(this.ShowDialogue)), null);
				return;
			}
			this.videoOrImage.gameObject.SetActive(false);
		}

		private IEnumerable<DisplayBuilderWidgetData> GetVideoHover(string name)
		{
			// Set on every video hover build and never reset by this class; the image hover raises
			// the same flag.
			HudMissionTextDisplay.videoHovered = true;
			List<DisplayBuilderWidgetData> list = new List<DisplayBuilderWidgetData>();
			list.AddFullSizeVideo(name);
			list.AddText(this.missionText.text, false);
			return list;
		}

		private IEnumerable<DisplayBuilderWidgetData> GetImageHover(string name)
		{
			HudMissionTextDisplay.videoHovered = true;
			List<DisplayBuilderWidgetData> list = new List<DisplayBuilderWidgetData>();
			list.AddFullSizeImageTexture(name);
			list.AddText(this.missionText.text, false);
			return list;
		}

		private IEnumerable<DisplayBuilderWidgetData> GetDialogueHover()
		{
			List<DisplayBuilderWidgetData> list = new List<DisplayBuilderWidgetData>();
			list.AddText("windows.journal.button-show-dialogue".GetText(Array.Empty<object>()), false);
			return list;
		}

		private void ShowDialogue()
		{
			MissionSystem.ShowDialogue(this.mission);
		}

		[SerializeField]
		private IconTextSlabScript videoOrImage;

		[SerializeField]
		private TextMeshProUGUI text;

		[SerializeField]
		private Sprite imageHoverSprite;

		[SerializeField]
		private Sprite videoHoverSprite;

		[SerializeField]
		private Sprite dialogueSprite;

		protected TextWithVideoOrImage missionText;

		private MissionType mission;

		public static bool videoHovered;

		/// <summary>
		/// Minimal slab data for the icon. It has no display text, an empty plain hover, the same
		/// constant Key for every instance, and a fixed hover width of 588 for the widgets returned
		/// by HoverGenericGetter.
		/// </summary>
		public class IconData : IIconTextSlabData, IIdentifiable, IHasIcon, IHasComplexHover, IHasHoverWidth
		{
			public string Key
			{
				get
				{
					return "image/video";
				}
			}

			public Sprite Icon { get; private set; }

			public string GetDisplayText()
			{
				return null;
			}

			public string Hover
			{
				get
				{
					return "";
				}
			}

			public Func<IEnumerable<DisplayBuilderWidgetData>> HoverGenericGetter { get; private set; }

			public float HoverWidth
			{
				get
				{
					return 588f;
				}
			}

			public IconData(Sprite icon, Func<IEnumerable<DisplayBuilderWidgetData>> HoverGenericGetter)
			{
				this.Icon = icon;
				this.HoverGenericGetter = HoverGenericGetter;
			}
		}
	}
}

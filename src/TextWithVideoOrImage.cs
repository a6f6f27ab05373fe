/*
 * Builds a mission text entry from config: localised, highlighted text under the key
 * missions.<mission>.texts.<id>, plus optional video and image paths and a dialogue-button flag. A
 * plain config value yields text only, while a config entity also supplies the media paths and the
 * flag.
 */
using System;
using Infrastructure;

namespace RalsaNo
{
	public class TextWithVideoOrImage
	{
		public TextWithVideoOrImage(string text, string video = null, string image = null)
		{
			this.text = text;
			this.video = video;
			this.image = image;
		}

		private static TextWithVideoOrImage CreateFromMissionText(string missionKey, string textId)
		{
			return new TextWithVideoOrImage(TextUtils.FormatHighlight(TextUtils.GetText(string.Format("missions.{0}.texts.{1}", missionKey, textId), Array.Empty<object>()), "#85E29B"), null, null);
		}

		private static TextWithVideoOrImage CreateFromMissionTextEntity(string missionKey, ConfigEntity textConfig)
		{
			TextWithVideoOrImage textWithVideoOrImage = TextWithVideoOrImage.CreateFromMissionText(missionKey, textConfig.Key);
			textWithVideoOrImage.video = textConfig.GetValueOrDefault<string>("video", null);
			textWithVideoOrImage.image = textConfig.GetValueOrDefault<string>("image", null);
			// Media names get the prefix "Missions/", so "intro" becomes "Missions/intro"; absent
			// entries stay null.
			if (textWithVideoOrImage.video != null)
			{
				textWithVideoOrImage.video = "Missions/" + textWithVideoOrImage.video;
			}
			if (textWithVideoOrImage.image != null)
			{
				textWithVideoOrImage.image = "Missions/" + textWithVideoOrImage.image;
			}
			textWithVideoOrImage.dialogueButton = textConfig.GetValueOrDefault<bool>("dialogue-button", false);
			return textWithVideoOrImage;
		}

		public static TextWithVideoOrImage CreateFromMissionTextEntry(string missionKey, string key, object val)
		{
			// An entity uses its own key as the text id; any other value uses the key passed in.
			ConfigEntity configEntity = val as ConfigEntity;
			if (configEntity != null)
			{
				return TextWithVideoOrImage.CreateFromMissionTextEntity(missionKey, configEntity);
			}
			return TextWithVideoOrImage.CreateFromMissionText(missionKey, key);
		}

		public string text;

		public string video;

		public string image;

		public bool dialogueButton;
	}
}

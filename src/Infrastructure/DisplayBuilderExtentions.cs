/*
 * Each method appends one DisplayBuilderWidgetData to the list, pairing a prefab name with an init
 * object, so widgets end up in the list in call order. The six text and title methods share
 * AddTextWidget and TextData and differ only in prefab name. The button gets ButtonData, the
 * icon-and-description widget gets IconAndDescData, and the media methods get MediaData with just
 * one of image or video set. The separator gets a bare float instead of a data class.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

namespace Infrastructure
{
	/// <summary>
	/// Builds the plain widgets of a hover or info display: texts, titles, separators, buttons and
	/// media, each as the widget data that DisplayBuilderScript turns into its prefab.
	/// </summary>
	public static class DisplayBuilderExtentions
	{
		/// <summary>
		/// Read by DisplayBuilderWidgetText, which hides its icon object whenever icon is null.
		/// </summary>
		public class TextData
		{
			public string text;
			public Sprite icon;
			public bool limitWidth;
		}

		/// <summary>
		/// DisplayBuilderWidgetButton casts initData straight to this type, so the button prefab
		/// must be given ButtonData.
		/// </summary>
		public class ButtonData
		{
			public Action onClick;
			public string text;
			public Sprite icon;
			public bool limitWidth;
		}

		/// <summary>
		/// DisplayBuilderWidgetText shows description as its text, with icon beside it.
		/// </summary>
		public class IconAndDescData
		{
			public Sprite icon;
			public string description;
			public Vector2 iconSize;
			public bool limitWidth;
		}

		/// <summary>
		/// The media widget shows the image only when image is non-null and the video only when
		/// video is non-null.
		/// </summary>
		public class MediaData
		{
			public string image;
			public string video;
		}

		public static void AddText(this List<DisplayBuilderWidgetData> data, string text, bool limitWidth = true)
		{
			AddTextWidget(data, "HoverWidgetTextPrefab", text, null, limitWidth);
		}

		public static void AddTextWithIcon(this List<DisplayBuilderWidgetData> data, string text, Sprite icon)
		{
			// Width is always limited here; there is no parameter for it.
			AddTextWidget(data, "HoverWidgetTextWithIconPrefab", text, icon, true);
		}

		public static void AddTitle(this List<DisplayBuilderWidgetData> data, string title, bool limitWidth = true)
		{
			AddTextWidget(data, "HoverWidgetTitlePrefab", title, null, limitWidth);
		}

		public static void AddTitleCentered(this List<DisplayBuilderWidgetData> data, string title, bool limitWidth = true)
		{
			AddTextWidget(data, "HoverWidgetTitleCenteredPrefab", title, null, limitWidth);
		}

		public static void AddTitleWithIcon(this List<DisplayBuilderWidgetData> data, string title, Sprite icon)
		{
			// Like AddTextWithIcon, this always limits width.
			AddTextWidget(data, "HoverWidgetTitleWithIconPrefab", title, icon, true);
		}

		public static void AddSubtitle(this List<DisplayBuilderWidgetData> data, string subtitle, bool limitWidth = true)
		{
			AddTextWidget(data, "HoverWidgetSubtitlePrefab", subtitle, null, limitWidth);
		}

		/// <summary>
		/// A gap between widgets; its height is the given one, or the prefab's own where none is given.
		/// </summary>
		public static void AddSeparator(this List<DisplayBuilderWidgetData> data, float height = -1f)
		{
			// The height is boxed as a float, and the separator widget applies it only when it is
			// 0 or more, so the default -1 keeps the prefab's height.
			data.Add(new DisplayBuilderWidgetData { widgetPrefabName = "HoverWidgetSeparatorPrefab", initData = height });
		}

		public static void AddButton(this List<DisplayBuilderWidgetData> data, Action onClick, string text, Sprite icon = null, bool limitWidth = true)
		{
			data.Add(new DisplayBuilderWidgetData { widgetPrefabName = "HoverWidgetButtonPrefab", initData = new ButtonData { onClick = onClick, text = text, icon = icon, limitWidth = limitWidth } });
		}

		public static void AddIconAndDesc(this List<DisplayBuilderWidgetData> data, Sprite icon, string description)
		{
			// Uses a zero icon size and limits width.
			AddIconAndDesc(data, icon, description, Vector2.zero, true);
		}

		public static void AddIconAndDesc(this List<DisplayBuilderWidgetData> data, Sprite icon, string description, Vector2 iconSize, bool limitWidth)
		{
			data.Add(new DisplayBuilderWidgetData { widgetPrefabName = "HoverWidgetIconAndDescPrefab", initData = new IconAndDescData { icon = icon, description = description, iconSize = iconSize, limitWidth = limitWidth } });
		}

		/// <summary>
		/// A video by its name under the game's videos.
		/// </summary>
		public static void AddFullSizeVideo(this List<DisplayBuilderWidgetData> data, string videoName)
		{
			data.Add(new DisplayBuilderWidgetData { widgetPrefabName = "HoverWidgetFullSizeVideoPrefab", initData = new MediaData { video = videoName } });
		}

		/// <summary>
		/// An image by its texture's name.
		/// </summary>
		public static void AddFullSizeImageTexture(this List<DisplayBuilderWidgetData> data, string textureName)
		{
			data.Add(new DisplayBuilderWidgetData { widgetPrefabName = "HoverWidgetFullSizeImagePrefab", initData = new MediaData { image = textureName } });
		}

		private static void AddTextWidget(List<DisplayBuilderWidgetData> data, string prefabName, string text, Sprite icon, bool limitWidth)
		{
			// TextData carries the icon too, so icon-less variants pass null and the text widget
			// hides the icon.
			data.Add(new DisplayBuilderWidgetData { widgetPrefabName = prefabName, initData = new TextData { text = text, icon = icon, limitWidth = limitWidth } });
		}
	}
}

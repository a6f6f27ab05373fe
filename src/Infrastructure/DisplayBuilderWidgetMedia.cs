/*
 * Reads a MediaData and turns on only the child for whichever of image and video is set. It loads
 * that asset by name and, for a video, starts playback as soon as the widget is initialized.
 */
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.Video;

namespace Infrastructure
{
	/// <summary>
	/// A full-size image from Textures/ or a video from Videos/, by name.
	/// </summary>
	public class DisplayBuilderWidgetMedia : DisplayBuilderWidgetBase
	{
		[SerializeField]
		private RawImage image;
		[SerializeField]
		private VideoPlayer video;

		public override void Initialize(object initData)
		{
			var data = (DisplayBuilderExtentions.MediaData)initData;
			// When both names are null, both children stay hidden.
			image.gameObject.SetActive(data.image != null);
			video.gameObject.SetActive(data.video != null);
			if (data.image != null)
			{
				image.texture = Utils.GetTexture("Textures", data.image);
			}
			if (data.video != null)
			{
				video.clip = ResourceLoader<VideoClip>.GetResource("Videos/" + data.video);
				video.Play();
			}
		}
	}
}

/*
 * Builds a sequence of tutorial messages from a formatted text key. Each message is paired with
 * the texture and video from the given folder named by imgNameFormat, formatted with its index
 * plus one.
 */
using Infrastructure;
using UnityEngine;
using UnityEngine.Video;

namespace RalsaNo
{
	public class TutorialMessageInstance
	{
		public static TutorialMessageInstance[] CreateSet(string textKeyFormat, string imgNameFormat, string folderName, params object[] data)
		{
			MessageSet messageSet = new MessageSet(textKeyFormat, true);
			string[] messages = messageSet.GetMessages(data);
			TutorialMessageInstance[] array = new TutorialMessageInstance[messages.Length];
			for (int i = 0; i < messages.Length; i++)
			{
				// Names are 1-based: with the format "step{0}", the first message uses "step1".
				string fileName = string.Format(imgNameFormat, i + 1);
				Texture2D texture = Utils.GetTexture("Textures/" + folderName, fileName, true);
				VideoClip resource = ResourceLoader<VideoClip>.GetResource("Videos/" + folderName, fileName, true);
				array[i] = new TutorialMessageInstance
				{
					text = messages[i],
					image = texture,
					video = resource
				};
			}
			return array;
		}

		public string text;

		public Texture2D image;

		public VideoClip video;
	}
}

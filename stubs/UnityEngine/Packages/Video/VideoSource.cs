// Stands in for UnityEngine.Video.VideoSource, where a VideoPlayer takes its video from; nothing left out.
namespace UnityEngine.Video
{
	public enum VideoSource
	{
		VideoClip,
		Url
	}
}

// Stands in for UnityEngine.Video.VideoClip, a video asset: keeps its frame size; holds no frames.
namespace UnityEngine.Video
{
	public class VideoClip : Object
	{
		public uint width { get; set; }

		public uint height { get; set; }
	}
}

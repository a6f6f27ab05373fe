// Stands in for UnityEngine.Video.VideoPlayer: keeps clip, source, time and target texture; there is no video, so playing shows nothing and ends at once.
namespace UnityEngine.Video
{
	public class VideoPlayer : Behaviour
	{
		public VideoSource source { get; set; }

		public VideoClip clip { get; set; }

		public double time { get; set; }

		public RenderTexture targetTexture { get; set; }

		/// <summary>Plays the clip; with no frames to show, playing is over as soon as it starts.</summary>
		public void Play()
		{
		}

		public void Stop() => time = 0d;
	}
}

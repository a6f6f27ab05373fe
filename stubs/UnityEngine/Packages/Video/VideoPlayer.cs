// Stands in for UnityEngine.Video.VideoPlayer: keeps clip, source, time and target texture; there is no video, so playing shows nothing and reaches the clip's end at once.
namespace UnityEngine.Video
{
	public class VideoPlayer : Behaviour
	{
		public delegate void EventHandler(VideoPlayer source);

		/// <summary>Raised when playing reaches the end of the clip.</summary>
		public event EventHandler loopPointReached;

		public VideoSource source { get; set; }

		public VideoClip clip { get; set; }

		public double time { get; set; }

		public RenderTexture targetTexture { get; set; }

		/// <summary>Plays the clip; with no frames to show, it is over as soon as it starts.</summary>
		public void Play() => loopPointReached?.Invoke(this);

		public void Stop() => time = 0d;
	}
}

// Stand-in for the engine's AudioSource: keeps its clip and settings and tracks play time against the clip length on unscaled time; makes no sound.
namespace UnityEngine
{
	public class AudioSource : Behaviour
	{
		private bool playing;
		private float startedAt;
		private float offset;
		private float oneShotUntil;

		public AudioClip clip { get; set; }
		public float volume { get; set; } = 1f;
		public float pitch { get; set; } = 1f;
		public bool loop { get; set; }

		private float ClipLength => clip != null ? clip.length : 0f;

		/// <summary>Seconds into the clip.</summary>
		public float time
		{
			get
			{
				float t = playing ? offset + (Time.unscaledTime - startedAt) * pitch : offset;
				return ClipLength <= 0f ? 0f : loop ? t % ClipLength : Mathf.Min(t, ClipLength);
			}
			set
			{
				offset = value;
				startedAt = Time.unscaledTime;
			}
		}

		public bool isPlaying => (playing && (loop ? ClipLength > 0f : time < ClipLength)) || Time.unscaledTime < oneShotUntil;

		/// <summary>Plays the clip from the set time, or from the start once it has run out.</summary>
		public void Play()
		{
			if (!loop && time >= ClipLength)
			{
				offset = 0f;
			}
			else
			{
				offset = time;
			}
			startedAt = Time.unscaledTime;
			playing = clip != null;
		}

		public void Pause()
		{
			offset = time;
			playing = false;
		}

		public void Stop()
		{
			playing = false;
			offset = 0f;
			oneShotUntil = 0f;
		}

		public void PlayOneShot(AudioClip oneShot) => PlayOneShot(oneShot, 1f);

		public void PlayOneShot(AudioClip oneShot, float volumeScale)
		{
			if (oneShot != null)
			{
				oneShotUntil = Mathf.Max(oneShotUntil, Time.unscaledTime + oneShot.length / Mathf.Max(pitch, 0.01f));
			}
		}
	}
}

// Stands in for UnityEngine.Time: clocks advanced by EngineLoop.RunFrame; leaves out smoothing, maximum delta and real time passing within a frame.
namespace UnityEngine
{
	public static class Time
	{
		static float scale = 1f;

		public static float time { get; internal set; }

		public static float deltaTime { get; internal set; }

		public static float unscaledTime { get; internal set; }

		public static float unscaledDeltaTime { get; internal set; }

		public static float fixedDeltaTime { get; set; } = 0.02f;

		public static int frameCount { get; internal set; }

		/// <summary>Seconds since the engine started, as the player's frames pass (the unscaled clock).</summary>
		public static float realtimeSinceStartup => unscaledTime;

		public static float timeScale
		{
			get => scale;
			set => scale = value < 0f ? 0f : value;
		}
	}
}

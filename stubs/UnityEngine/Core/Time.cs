// Stands in for UnityEngine.Time: clocks advanced by EngineLoop.RunFrame; leaves out smoothing and maximum delta.
using System.Diagnostics;

namespace UnityEngine
{
	public static class Time
	{
		static readonly Stopwatch clock = Stopwatch.StartNew();
		static float scale = 1f;

		public static float time { get; internal set; }

		public static float deltaTime { get; internal set; }

		public static float unscaledTime { get; internal set; }

		public static float unscaledDeltaTime { get; internal set; }

		public static float fixedDeltaTime { get; set; } = 0.02f;

		public static int frameCount { get; internal set; }

		/// <summary>Wall-clock seconds since the engine started.</summary>
		public static float realtimeSinceStartup => (float)clock.Elapsed.TotalSeconds;

		public static float timeScale
		{
			get => scale;
			set => scale = value < 0f ? 0f : value;
		}
	}
}

// Stand-in for the engine's ParticleSystem: keeps its play state, time and main-module settings; emits and simulates no particles.
namespace UnityEngine
{
	public class ParticleSystem : Component
	{
		private float simulationSpeed = 1f;
		private bool loop = true;
		private bool prewarm;

		public MainModule main => new MainModule(this);
		public bool isPlaying { get; private set; }
		public float time { get; set; }
		public bool enableEmission { get; set; } = true;

		public void Play() => Play(true);

		public void Play(bool withChildren) => ForEach(withChildren, p => p.isPlaying = true);

		public void Stop() => Stop(true);

		public void Stop(bool withChildren) => Stop(withChildren, ParticleSystemStopBehavior.StopEmitting);

		public void Stop(bool withChildren, ParticleSystemStopBehavior stopBehavior) => ForEach(withChildren, p =>
		{
			p.isPlaying = false;
			p.time = 0f;
		});

		/// <summary>Removes the particles alive: the stand-in has none.</summary>
		public void Clear()
		{
		}

		/// <summary>Moves the playback time on by t seconds (from the start when restart is set) and leaves the system paused.</summary>
		public void Simulate(float t, bool withChildren, bool restart = true) => ForEach(withChildren, p =>
		{
			p.time = (restart ? 0f : p.time) + t * p.simulationSpeed;
			p.isPlaying = false;
		});

		private void ForEach(bool withChildren, System.Action<ParticleSystem> action)
		{
			if (!withChildren || gameObject == null)
			{
				action(this);
				return;
			}
			foreach (var p in GetComponentsInChildren<ParticleSystem>(true))
			{
				action(p);
			}
		}

		/// <summary>A view of the system's main settings: writes go to the system.</summary>
		public struct MainModule
		{
			private readonly ParticleSystem system;

			internal MainModule(ParticleSystem system)
			{
				this.system = system;
			}

			public float simulationSpeed
			{
				get => system.simulationSpeed;
				set => system.simulationSpeed = value;
			}

			public bool loop
			{
				get => system.loop;
				set => system.loop = value;
			}

			public bool prewarm
			{
				get => system.prewarm;
				set => system.prewarm = value;
			}
		}
	}
}

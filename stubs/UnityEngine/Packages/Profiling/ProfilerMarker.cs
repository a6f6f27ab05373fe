// Stands in for Unity.Profiling.ProfilerMarker: a named marker whose Auto scope records nothing, as there is no profiler.
using System;

namespace Unity.Profiling
{
	public readonly struct ProfilerMarker
	{
		public readonly struct AutoScope : IDisposable
		{
			public void Dispose()
			{
			}
		}

		public ProfilerMarker(string name)
		{
		}

		public AutoScope Auto() => new AutoScope();
	}
}

// Stands in for UnityEngine.Profiling.Profiler: samples are no-ops, as there is no profiler to record them.
namespace UnityEngine.Profiling
{
	public static class Profiler
	{
		public static void BeginSample(string name)
		{
		}

		public static void EndSample()
		{
		}
	}
}

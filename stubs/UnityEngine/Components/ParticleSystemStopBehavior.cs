// Stand-in for the engine's ParticleSystemStopBehavior; nothing left out.
namespace UnityEngine
{
	public enum ParticleSystemStopBehavior
	{
		StopEmittingAndClear,
		StopEmitting
	}
}

// Stand-in for the engine's QueryTriggerInteraction; nothing left out.
namespace UnityEngine
{
	public enum QueryTriggerInteraction
	{
		UseGlobal,
		Ignore,
		Collide
	}
}

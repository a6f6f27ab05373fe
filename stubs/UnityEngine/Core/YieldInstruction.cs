// Stands in for UnityEngine.YieldInstruction, the base of the engine's yield values; nothing left out.
namespace UnityEngine
{
	public class YieldInstruction
	{
	}
}

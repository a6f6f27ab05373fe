// Stands in for UnityEngine.WaitForEndOfFrame: resumes after LateUpdate of the same frame; nothing left out.
namespace UnityEngine
{
	public sealed class WaitForEndOfFrame : YieldInstruction
	{
	}
}

// Stand-in for the engine's AnimatorStateInfo: the state an Animator reports; empty, as no state machine runs.
namespace UnityEngine
{
	public struct AnimatorStateInfo
	{
	}
}

// Stands in for UnityEngine.WaitForSeconds: waits the given seconds of scaled game time; nothing left out.
namespace UnityEngine
{
	public sealed class WaitForSeconds : YieldInstruction
	{
		internal readonly float seconds;

		public WaitForSeconds(float seconds)
		{
			this.seconds = seconds;
		}
	}
}

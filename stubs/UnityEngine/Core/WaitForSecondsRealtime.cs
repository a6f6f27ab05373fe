// Stands in for UnityEngine.WaitForSecondsRealtime: waits the given seconds of unscaled frame time; nothing left out.
namespace UnityEngine
{
	public class WaitForSecondsRealtime : CustomYieldInstruction
	{
		float waitUntil = -1f;

		public WaitForSecondsRealtime(float time)
		{
			waitTime = time;
		}

		public float waitTime { get; set; }

		public override bool keepWaiting
		{
			get
			{
				if (waitUntil < 0f)
				{
					waitUntil = Time.unscaledTime + waitTime;
				}
				if (Time.unscaledTime < waitUntil)
				{
					return true;
				}
				waitUntil = -1f;
				return false;
			}
		}
	}
}

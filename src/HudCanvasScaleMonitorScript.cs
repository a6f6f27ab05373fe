/*
 * Each frame, recomputes the screen aspect ratio and, only when it changed, sets the CanvasScaler
 * match weight from a descending threshold table.
 */
using UnityEngine;
using UnityEngine.UI;

namespace RalsaNo
{
	public class HudCanvasScaleMonitorScript : MonoBehaviour
	{
		[SerializeField] CanvasScaler cs;

		private void Update()
		{
			var ar = Screen.width / (float)Screen.height;
			if (ar == lastAr) return;

			lastAr = ar;

			// Example: 1920x1080 gives about 1.78, which passes the first threshold, so the match
			// weight is 1.
			if (ar >= 1.5841583f)
			{
				cs.matchWidthOrHeight = 1;
			}
			else if (ar >= 1.4634147f)
			{
				cs.matchWidthOrHeight = 0.6f;
			}
			else if (ar >= 1.3114754f)
			{
				cs.matchWidthOrHeight = 0.4f;
			}
			else cs.matchWidthOrHeight = 0.3f;
		}

		/// <summary>
		/// Starts at -1 so the first frame always applies a weight.
		/// </summary>
		private float lastAr = -1;
	}
}

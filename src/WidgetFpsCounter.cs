/*
 * Shows frames per second, refreshed every refreshTime seconds of unscaled time. The rate is the
 * number of frames counted since the last refresh divided by the wall-clock time since then.
 */
using TMPro;
using UnityEngine;

namespace RalsaNo
{
	public class WidgetFpsCounter : MonoBehaviour
	{
		public TextMeshProUGUI fpsText;
		public float refreshTime;

		private float nextRefresh;
		private float totalDeltaTime;
		private int entriesCount;
		private System.DateTime lastTime;

		public void OnEnable()
		{
			lastTime = System.DateTime.Now;
			// Starting the count at -1 keeps the first frame after enabling out of the count.
			entriesCount = -1;
		}

		public void Update()
		{
			nextRefresh -= Time.unscaledDeltaTime;
			totalDeltaTime += Time.unscaledDeltaTime;
			++entriesCount;

			if (nextRefresh < 0)
			{
				if (entriesCount > 0)
				{
					nextRefresh = refreshTime;
					Refresh();
					totalDeltaTime = 0f;
					entriesCount = 0;
					lastTime = System.DateTime.Now;
				}
			}
		}

		private void Refresh()
		{
			var timeDelta = (float)(System.DateTime.Now - lastTime).TotalMilliseconds / 1000f;
			if (timeDelta == 0f)
			{
				timeDelta = 1f;
			}
			var fps = entriesCount / timeDelta;
			fpsText.text = "FPS: " + fps.ToString("0.00");
		}
	}
}

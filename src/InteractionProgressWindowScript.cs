/*
 * A titled window with a progress bar; Initialize sets the title and resets the bar to 0, and
 * SetProgress passes each value straight to the bar.
 */
using UnityEngine;

namespace RalsaNo
{
	public class InteractionProgressWindowScript : WindowPanelBaseScript
	{
		[SerializeField]
		protected WidgetProgressBar progress;

		public void Initialize(string text)
		{
			base.Initialize(text);
			this.SetProgress(0f);
		}

		public void SetProgress(float value)
		{
			this.progress.Value = value;
		}
	}
}

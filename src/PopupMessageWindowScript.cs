using Infrastructure;
using UnityEngine;

namespace RalsaNo
{
	/// <summary>
	/// Shows a simple message with an OK button
	/// </summary>
	public class PopupMessageWindowScript : WindowPanelBaseScript
	{
		[SerializeField] protected DisplayBuilderScript displayBuilder;

		/// <summary>
		/// The body is empty, so neither the title nor the messages are shown and displayBuilder is
		/// never filled here.
		/// </summary>
		public void Initialize(string title, string messages)
		{
		}
	}
}

/*
 * Shows one mission objective as a checkbox with its text and a hover listing its messages, and
 * can run an optional click action.
 */
using System.Linq;
using Infrastructure;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;

namespace RalsaNo
{
	public class HudObjectiveSlabScript : MonoBehaviour
	{
		[SerializeField] private WidgetToggleScript checkbox;
		[SerializeField] private Button button;

		public void Initialize(MissionObjectiveBase objective, bool complete, UnityAction onClick)
		{
			this.checkbox.Initialize(objective.Text, complete, null);
			// The messages are joined with blank lines between them to form the hover body.
			this.checkbox.SetHover(objective.Text, string.Join("\n\n", objective.Messages.Select(x => x.text).ToArray()));
			// With no action given, the button is turned off so the row does not react to clicks.
			this.button.enabled = onClick != null;
			this.button.SetOnClick(onClick);
		}

		public void SetComplete(bool complete)
		{
			this.checkbox.SetIsOn(complete);
		}
	}
}

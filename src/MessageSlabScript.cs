/*
 * Sets a message label's text and color in one call; msgText must be assigned in the Inspector.
 */
using Infrastructure;
using UnityEngine;
using TMPro;

namespace RalsaNo
{
	public class MessageSlabScript : MonoBehaviour
	{
		[SerializeField]
		private TextMeshProUGUI msgText = null;

		public void Initialize(string text, Color color)
		{
			msgText.text = text;
			msgText.color = color;
		}
	}
}

/*
 * Modal prompt that waits for any key. Open raises the static IsOpenStatic flag and has the
 * InputManager intercept keys for this window. LateUpdate runs the callback and closes the window
 * on the first key press. Close releases the keys and clears the flag.
 */
using System;
using TMPro;
using UnityEngine;

namespace RalsaNo
{
	public class KeyPromptWindowScript : WindowPanelBaseScript
	{
		public static bool IsOpenStatic { get; private set; }

		/// <summary>
		/// Because this runs in LateUpdate, KeyBindWindowScript's Update in the same frame still
		/// sees IsOpenStatic as true and does not close on that key.
		/// </summary>
		private void LateUpdate()
		{
			if (!Input.anyKeyDown)
			{
				return;
			}
			// onKeyPressed must be set by Initialize before the first key press.
			this.onKeyPressed();
			this.Close();
		}

		public void Initialize(string title, string text, Action onKeyPressed)
		{
			base.Initialize(title);
			this.text.text = text;
			this.onKeyPressed = onKeyPressed;
		}

		public override void Open()
		{
			KeyPromptWindowScript.IsOpenStatic = true;
			InputManager instance = InputManager.Instance;
			if (instance != null)
			{
				instance.InterceptKeys(this);
			}
			base.Open();
		}

		public override void Close()
		{
			base.Close();
			InputManager instance = InputManager.Instance;
			if (instance != null)
			{
				instance.ReleaseKeys(this);
			}
			KeyPromptWindowScript.IsOpenStatic = false;
		}

		[SerializeField]
		private TextMeshProUGUI text;

		protected Action onKeyPressed;
	}
}

/*
 * Key binding settings window. Initialize rebuilds the list with a localized subtitle for each
 * category in KeyBindingUtils.KeysByOrder and one control row for each configurable key, skipping
 * the category named hidden. The reset button calls KeyBindingUtils.ResetKeys and then rebuilds
 * the list. Update closes the window on the cancel key unless a key prompt is open, so pressing
 * cancel during a rebind leaves this window open.
 */
using System;
using System.Collections.Generic;
using Infrastructure;
using TMPro;
using UnityEngine;
using UnityEngine.Events;

namespace RalsaNo
{
	public class KeyBindWindowScript : WindowPanelBaseScript
	{
		private void Update()
		{
			InputManager instance = InputManager.Instance;
			// Without an InputManager the nullable is null, GetValueOrDefault yields false, and
			// the window stays open.
			if (((instance != null) ? new bool?(instance.IsKeyDown(KeyId.Cancel, true, false)) : null).GetValueOrDefault() && !KeyPromptWindowScript.IsOpenStatic)
			{
				this.Close();
			}
		}

		public void Initialize()
		{
			base.Initialize("windows.keybind.title".GetText(Array.Empty<object>()));
			this.controlsParent.DestroyChildren();
			foreach (KeyValuePair<string, IEnumerable<KeyId>> keyValuePair in KeyBindingUtils.KeysByOrder)
			{
				if (!(keyValuePair.Key == "hidden"))
				{
					// A category whose keys are all non-configurable still gets its subtitle.
					this.subtitlePrefab.InstantiateChild(this.controlsParent).GetComponentInChildren<TextMeshProUGUI>().text = string.Format("keymapping.categories.{0}", keyValuePair.Key).GetText(Array.Empty<object>());
					foreach (KeyId key in keyValuePair.Value)
					{
						if (KeyBindingUtils.IsConfigurable(key))
						{
							this.controlPrefab.InstantiateChild(this.controlsParent).Initialize(key);
						}
					}
				}
			}
			this.resetButton.Initialize(new TextSlabContent("windows.keybind.reset".GetText(Array.Empty<object>()), null, "reset"), new UnityActions
			{
				onClick = new UnityEngine.Events.UnityAction(this.ResetClicked)
			}, null);
		}

		private void ResetClicked()
		{
			KeyBindingUtils.ResetKeys();
			// Rebuilding destroys the old rows, so they show the keys after the reset.
			this.Initialize();
		}

		[SerializeField]
		protected Transform controlsParent;

		[SerializeField]
		protected SettingsKeyBindControl controlPrefab;

		[SerializeField]
		protected GameObject subtitlePrefab;

		[SerializeField]
		protected TextButtonSlabScript resetButton;
	}
}

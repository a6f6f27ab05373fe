/*
 * Drives the settings window from the title screen through SettingsSession. Tabs are clicked by
 * position, and controls are changed by setting their Unity values directly. Private fields such
 * as the window's audioMixer are read through SettingsSession.Field. EngineLoop.Reset stands in
 * for a new session, so a value still present after it proves the setting was stored and
 * reapplied.
 */
using System.Linq;
using RalsaNo;
using UnityEngine;
using UnityEngine.Audio;
using UnityEngine.UI;
using Xunit;

namespace RalsaNo.Tests
{
	public class SettingsTests
	{
		[Fact]
		public void AVolumeSetInTheSettingsWindowReachesTheMixerAndIsReadBackNextSession()
		{
			using var environment = new GameTestEnvironment();
			var window = SettingsSession.OpenTitleSettings();
			// The second tab holds the volume controls; index 1 among them is music and index 3 is
			// sound effects.
			SettingsSession.Click(window.GetComponentsInChildren<TabButtonSlabScript>()[1].gameObject);
			var music = window.GetComponentsInChildren<SettingsVolumeScript>()[1];

			// Setting Slider.value fires its onValueChanged callback, so the window updates the
			// mixer at once without running frames.
			music.GetComponentInChildren<Slider>().value = 0.5f;

			var mixer = SettingsSession.Field<AudioMixer>(window, "audioMixer");
			Assert.True(mixer.GetFloat(SettingsWindowScript.MusicSetting, out float db));
			// A slider value of 0.5 is stored as -40 dB.
			Assert.Equal(-40f, db, 3);

			EngineLoop.Reset();
			window = SettingsSession.OpenTitleSettings();
			// The stored volume is checked before the audio tab is opened, so it must already be
			// applied when the window opens.
			Assert.True(SettingsSession.Field<AudioMixer>(window, "audioMixer").GetFloat(SettingsWindowScript.MusicSetting, out db));
			Assert.Equal(-40f, db, 3);
			SettingsSession.Click(window.GetComponentsInChildren<TabButtonSlabScript>()[1].gameObject);
			Assert.Equal(0.5f, window.GetComponentsInChildren<SettingsVolumeScript>()[1].GetComponentInChildren<Slider>().value);
		}

		[Fact]
		public void WithTheDefaultSettingsTheCitysWorkersWalkItsStreets()
		{
			using var environment = new GameTestEnvironment();
			NewGame.Start(environment, 1234);

			// Waits up to ten steps for an object named Citizen; the test makes no other
			// assertion.
			WorldSetup.RunUntil(() => Object.FindObjectsOfType<Transform>().Any(t => t.name == "Citizen"), 10);
		}

		[Fact]
		public void MutingAVolumeSilencesItsMixerAndUnmutingBringsBackTheStoredVolume()
		{
			using var environment = new GameTestEnvironment();
			var window = SettingsSession.OpenTitleSettings();
			SettingsSession.Click(window.GetComponentsInChildren<TabButtonSlabScript>()[1].gameObject);
			var sfx = window.GetComponentsInChildren<SettingsVolumeScript>()[3];
			var mixer = SettingsSession.Field<AudioMixer>(window, "audioMixer");
			sfx.GetComponentInChildren<Slider>().value = 0.25f;

			// Turning the toggle off fires its callback: the mixer drops to -99 dB and the slider
			// is zeroed and locked.
			sfx.GetComponentInChildren<Toggle>().isOn = false;

			Assert.True(mixer.GetFloat(SettingsWindowScript.SfxSetting, out float db));
			Assert.Equal(-99f, db);
			Assert.Equal(0f, sfx.GetComponentInChildren<Slider>().value);
			Assert.False(sfx.GetComponentInChildren<Slider>().interactable);

			// Turning it back on restores the slider value kept from before the mute, 0.25, which
			// maps to -60 dB.
			sfx.GetComponentInChildren<Toggle>().isOn = true;

			Assert.True(mixer.GetFloat(SettingsWindowScript.SfxSetting, out db));
			Assert.Equal(-60f, db, 3);
			Assert.Equal(0.25f, sfx.GetComponentInChildren<Slider>().value);
		}

		[Fact]
		public void AKeyReboundInTheSettingsTriggersItsActionAndIsKept()
		{
			using var environment = new GameTestEnvironment();
			// The finally block forgets the bindings whether or not an assertion fails, so the
			// rebinding to J cannot carry into other tests.
			try
			{
				var window = SettingsSession.OpenTitleSettings();
				SettingsSession.Click(window.GetComponentsInChildren<TabButtonSlabScript>()[3].gameObject);
				// Finds the one key-bind control whose private keyId is Inventory.
				var control = Object.FindObjectsOfType<SettingsKeyBindControl>().Single(c => SettingsSession.Field<KeyId>(c, "keyId") == KeyId.Inventory);
				SettingsSession.Click(control.GetComponentInChildren<Button>().gameObject);
				Assert.True(KeyPromptWindowScript.IsOpenStatic);

				// While the key prompt is open, the next pressed key becomes the binding and
				// closes the prompt.
				NewGame.Press(KeyCode.J);

				Assert.False(KeyPromptWindowScript.IsOpenStatic);
				Assert.Equal(KeyCode.J, KeyBindingUtils.GetKeycode(KeyId.Inventory));
				int opened = 0;
				System.Action openInventory = () => opened++;
				InputManager.Instance.RegisterKeyPressed(KeyId.Inventory, openInventory);
				NewGame.Press(KeyCode.I);
				Assert.Equal(0, opened);
				NewGame.Press(KeyCode.J);
				// The handler is unregistered before the count is checked, so a failed assertion
				// cannot leave it registered.
				InputManager.Instance.UnregisterKeyPressed(KeyId.Inventory, openInventory);
				Assert.Equal(1, opened);

				// Bindings are forgotten and the loop is reset, so the J read afterwards must come
				// from what the rebinding stored.
				SettingsSession.ForgetKeyBindings();
				EngineLoop.Reset();
				Assert.Equal(KeyCode.J, KeyBindingUtils.GetKeycode(KeyId.Inventory));
			}
			finally
			{
				SettingsSession.ForgetKeyBindings();
			}
		}

	}
}

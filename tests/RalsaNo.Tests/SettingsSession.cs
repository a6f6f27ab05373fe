using System.Linq;
using RalsaNo;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.SceneManagement;

namespace RalsaNo.Tests
{
	/// <summary>
	/// Opens the title screen as the player reaches it and clicks the game's own controls.
	/// </summary>
	internal static class SettingsSession
	{
		public static TitleScreenMenuScript LoadTitle()
		{
			GameConfig.SetLocalizationKey("en");
			EngineLoop.SceneLoader = Player.Program.BuildScene;
			SceneManager.LoadScene("TitleScene");
			NewGame.RunFrames(3);
			return Object.FindObjectsOfType<TitleScreenMenuScript>().Single();
		}

		public static SettingsWindowScript OpenTitleSettings()
		{
			var title = LoadTitle();
			Click(Field<Component>(title, "settingsButton").gameObject);
			return Field<SettingsWindowScript>(title, "settingsWindow");
		}

		public static T Field<T>(object owner, string name)
		{
			return (T)owner.GetType().GetField(name, System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Public).GetValue(owner);
		}

		/// <summary>Drops the key bindings cached for the process, as a new session starts without them.</summary>
		public static void ForgetKeyBindings()
		{
			typeof(KeyBindingUtils).GetField("_keyBindings", System.Reflection.BindingFlags.Static | System.Reflection.BindingFlags.NonPublic).SetValue(null, null);
		}

		public static void Click(GameObject target)
		{
			foreach (var handler in target.GetComponents<IPointerClickHandler>())
			{
				handler.OnPointerClick(new PointerEventData(EventSystem.current) { button = PointerEventData.InputButton.Left });
			}
			NewGame.RunFrames(1);
		}
	}
}

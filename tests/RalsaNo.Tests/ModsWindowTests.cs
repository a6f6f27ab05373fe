/*
 * Writes a mod that sets config.worker-thread-count to 5 and checks that Data alone gives 2. It
 * then turns the mod's toggle on in the title's mods window and closes the window. After two
 * frames the mod must be enabled and the config must read 5.
 */
using System.IO;
using Infrastructure;
using RalsaNo;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

namespace RalsaNo.Tests
{
	public class ModsWindowTests
	{
		[Fact]
		public void AModSwitchedOnInTheModsWindowIsInTheNextConfigLoad()
		{
			using var environment = new GameTestEnvironment();
			var modFolder = Path.Combine(ModUtils.ModsFolder, "WorkerMod");
			Directory.CreateDirectory(modFolder);
			File.WriteAllText(Path.Combine(modFolder, "ModConfig.json"), "{ title: \"Workers\" }");
			File.WriteAllText(Path.Combine(modFolder, "Config.json"), "{ config.worker-thread-count: 5 }");
			// The reset comes after the folder is written, so the new mod is listed when the title
			// loads.
			GameConfig.ResetConfig(new[] { "Data" });
			var title = SettingsSession.LoadTitle();
			Assert.Equal(2, GameConfig.Config.GetValue<int>("config.worker-thread-count"));

			SettingsSession.Click(SettingsSession.Field<Component>(title, "modsButton").gameObject);
			// The window is read from the title's field under its existing name, modsWidnow.
			var window = SettingsSession.Field<ModsWindowScript>(title, "modsWidnow");
			var slab = window.GetComponentInChildren<ModSlabScript>();
			// The first text on the mod's slab must show the title from ModConfig.json.
			Assert.Equal("Workers", slab.GetComponentsInChildren<TMPro.TextMeshProUGUI>()[0].text);
			// The toggle is set directly rather than clicked.
			slab.GetComponentInChildren<Toggle>().isOn = true;
			window.Close();
			NewGame.RunFrames(2);

			Assert.True(GameConfig.ModUtilsInstance.ModList[0].IsModEnabled());
			Assert.Equal(5, GameConfig.Config.GetValue<int>("config.worker-thread-count"));
		}
	}
}

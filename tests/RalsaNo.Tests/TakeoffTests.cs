/*
 * Starts a game with the Takeoff mod, then launches the city from the HUD and picks the first
 * destination. The optional confirmation window is accepted. The test checks that the map number
 * advances while the same map stays displayed, and that input and camera are released after
 * landing.
 */
using System.IO;
using System.Linq;
using System.Runtime.CompilerServices;
using Infrastructure;
using RalsaNo;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

namespace RalsaNo.Tests
{
	public class TakeoffTests
	{
		private static MapInstance Start(GameTestEnvironment environment, [CallerFilePath] string source = null)
		{
			var mod = Directory.CreateDirectory(Path.Combine(ModUtils.ModsFolder, "Takeoff")).FullName;
			// Every file in the TakeoffConfig folder beside this source is copied into a new mod
			// folder.
			foreach (var file in Directory.GetFiles(Path.Combine(Path.GetDirectoryName(source), "TakeoffConfig")))
			{
				File.Copy(file, Path.Combine(mod, Path.GetFileName(file)));
			}
			// Single requires the mod list to hold exactly this one mod, which is then enabled
			// before the game starts.
			GameConfig.ModUtilsInstance.SetModEnabled(GameConfig.ModUtilsInstance.ModList.Single(), true);
			return NewGame.Start(environment, 1234);
		}

		[Fact]
		public void TheCityLaunchesFromTheHudAndLandsOnThePickedDestination()
		{
			using var environment = new GameTestEnvironment();
			var map = Start(environment);
			Assert.True(map.CityAreaManager.IsCityTile(PlayerCharacter.Instance.Position.ToGridPosition()));
			var hud = Object.FindObjectsOfType<HudLaunchCityScript>().Single();
			WorldSetup.Click(SettingsSession.Field<TextButtonSlabScript>(hud, "launchButton"));
			Assert.True(map.TakeoffManager.IsTakeoffCountdownStarted);

			DestinationSelectWindowScript destinations = null;
			WorldSetup.RunUntil(() => (destinations = Object.FindObjectsOfType<DestinationSelectWindowScript>().FirstOrDefault()) != null, 20);
			Assert.True(map.TakeoffManager.IsInAir);
			WorldSetup.Click(destinations.GetComponentsInChildren<DestinationSelectionSlabScript>().First());
			var harder = Object.FindObjectsOfType<YesNoWindowScript>().FirstOrDefault();
			// The confirmation window may not appear, so it is clicked only if present.
			if (harder != null)
			{
				WorldSetup.Click(SettingsSession.Field<Button>(harder, "yesButton"));
			}
			Assert.Equal(1, SystemsManager.Instance.MapManager.MapNumber);
			Assert.Empty(Object.FindObjectsOfType<DestinationSelectWindowScript>());
			WorldSetup.RunUntil(() => !map.TakeoffManager.IsInAir, 20);

			Assert.Same(map, SystemsManager.Instance.MapManager.DisplayedMap);
			Assert.False(InputManager.Instance.KeysIntercepted);
			Assert.False(CameraScript.Instance.IsCameraLocked);
		}
	}
}

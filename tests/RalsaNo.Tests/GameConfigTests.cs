/*
 * Checks how GameConfig assembles its config from Data and mods. A mod folder on disk changes
 * nothing until it is enabled and the config is reset. The localization key picks which texts
 * GetText returns. A RangeValue read from Data draws whole numbers across its whole span. Each
 * test uses its own GameTestEnvironment, so mods, prefs and language do not carry over.
 */
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Infrastructure;
using RalsaNo;
using Xunit;

namespace RalsaNo.Tests
{
	public class GameConfigTests
	{
		[Fact]
		public void AnActiveModOverridesTheBaseData()
		{
			using var environment = new GameTestEnvironment();
			float baseTickTime = GameConfig.CycleTimeInSeconds;
			var modFolder = Path.Combine(ModUtils.ModsFolder, "FasterTicks");
			Directory.CreateDirectory(modFolder);
			File.WriteAllText(Path.Combine(modFolder, "ModConfig.json"), "{ title: \"Faster ticks\" }");
			File.WriteAllText(Path.Combine(modFolder, "Config.json"), "{ config.economy.economyticktime: 4 }");
			// The mod is on disk but not enabled, so this reset must leave the tick time as it
			// was.
			GameConfig.ResetConfig();
			Assert.Equal(baseTickTime, GameConfig.CycleTimeInSeconds);

			var mod = GameConfig.ModUtilsInstance.ModList.Single(m => m.title == "Faster ticks");
			GameConfig.ModUtilsInstance.SetModEnabled(mod, true);
			GameConfig.ResetConfig();

			// This guards against Data already using 4, which would make the override prove
			// nothing.
			Assert.NotEqual(4f, baseTickTime);
			Assert.Equal(4f, GameConfig.CycleTimeInSeconds);
		}

		[Fact]
		public void TextsComeInTheChosenLanguageAndMissingKeysTakeTheDefault()
		{
			using var environment = new GameTestEnvironment();
			// Asking for a missing value returns the default that was passed in.
			Assert.Equal("Disabled", GameConfig.Config.GetValueOrDefault("no.such.value", "Disabled"));
			Assert.Equal("Disabled", TextUtils.GetText("general.disabled"));

			GameConfig.SetLocalizationKey("de");
			// The new language only shows up after the config is reset.
			GameConfig.ResetConfig();
			Assert.NotNull(GameConfig.Config);

			Assert.Equal("Deaktiviert", TextUtils.GetText("general.disabled"));
			// A missing text key falls back to the string given.
			Assert.Equal("fallback", "no.such.text".GetTextOrDefault("fallback"));
			Assert.Equal(7, GameConfig.Config.GetValueOrDefault("config.no-such-value", 7));
		}

		[Fact]
		public void ARangeReadFromConfigDrawsWholeNumbersFromBothEnds()
		{
			using var environment = new GameTestEnvironment();
			var range = GameConfig.Config.GetValue<RangeValue>("config.economy.max-harvester-cart-interval");
			// A fixed seed makes the 200 draws repeatable. 200 draws are enough for every value to
			// appear, and the set must be exactly 1 through 5, so both ends are included and
			// nothing falls outside them.
			Utils.SetRandomSeed(7);

			var drawn = Enumerable.Range(0, 200).Select(_ => range.GetRandomInt()).ToHashSet();

			Assert.Equal(new HashSet<int> { 1, 2, 3, 4, 5 }, drawn);
		}
	}
}

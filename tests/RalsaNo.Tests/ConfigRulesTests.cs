/*
 * Exercises the config loader end to end. JSON-like files with comments and unquoted or dotted
 * keys are written into folders, then either joined in folder order by GameConfig.ResetConfig or
 * parsed directly by ConfigManager. The tests check the merged values, localized texts, mod
 * metadata, error messages, and set and dictionary conversions. Each test owns a
 * GameTestEnvironment, which is disposed through using.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using Infrastructure;
using RalsaNo;
using Xunit;

namespace RalsaNo.Tests
{
	public class ConfigRulesTests
	{
		/// <summary>
		/// A config folder of the test's own with the given files ("Config" → "{ ... }"), loaded
		/// after Data/ as GameConfig joins them.
		/// </summary>
		private static string AddConfigFolder(GameTestEnvironment environment, string name, Dictionary<string, string> files, Encoding encoding = null)
		{
			// The folder is created under environment.DataPath, and its full path is returned for
			// ResetConfig or LoadConfig.
			var folder = Path.Combine(environment.DataPath, name);
			Directory.CreateDirectory(folder);
			foreach (var file in files)
			{
				// Each key becomes a .json file name; without an encoding, UTF-8 is written with
				// no byte order mark, while a caller may pass another such as UTF-16.
				File.WriteAllText(Path.Combine(folder, file.Key + ".json"), file.Value, encoding ?? new UTF8Encoding(false));
			}
			return folder;
		}

		[Fact]
		public void DottedKeysNestAndALaterFolderMergesObjectsAndReplacesValues()
		{
			using var environment = new GameTestEnvironment();
			// Mixes line and block comments with a dotted key and a nested object for the same
			// branch, which must merge into one harvest node holding time 5 and carts 2.
			var first = AddConfigFolder(environment, "first", new Dictionary<string, string>
			{
				["Config"] = "{\n\t// base values\n\trulestest.harvest.time: 5\n\trulestest: { harvest: { carts: 2 }, name: \"base\" }, /* a block\n comment */\n\trulestest.tags: [\"a\", \"b\"]\n}",
			});
			var second = AddConfigFolder(environment, "second", new Dictionary<string, string>
			{
				["Config"] = "{ rulestest: { harvest.time: 8, extra: 1 }, rulestest.name: \"mod\", rulestest.tags: [\"c\"], rulestest.url: \"http://x/*y*/\" }",
			});
			// Later folders win: Data first, then first, then second.
			GameConfig.ResetConfig(new[] { "Data", first, second });

			var config = GameConfig.Config.GetChild("rulestest");
			// harvest.time is 8 from second, while carts 2 survives from first because objects
			// merge instead of being replaced.
			Assert.Equal(8, config.GetValue<int>("harvest.time"));
			Assert.Equal(2, config.GetValue<int>("harvest.carts"));
			Assert.Equal(1, config.GetValue<int>("extra"));
			Assert.Equal("mod", config.GetValue<string>("name"));
			// Arrays are replaced whole, so tags holds only c, not a, b and c.
			Assert.Equal(new HashSet<string> { "c" }, config.ParseSet("tags"));
			Assert.Equal("http://x/*y*/", config.GetValue<string>("url"));
			// Keys keep the order they first appear in (the key bindings window lists them so).
			Assert.Equal(new[] { "harvest", "name", "tags", "extra", "url" }, config.ChildNames);
			// Keys from Data stay present beside the test folders.
			Assert.True(GameConfig.Config.HasPath("config.economy.economyticktime"));
		}

		[Fact]
		public void TextFilesInTheGamesOwnWriterFormatReadBack()
		{
			using var environment = new GameTestEnvironment();
			// The values carry a quote, a newline, a tab, a backslash, a comma followed by // and
			// a control character, each of which must pass through the writer and the reader
			// unchanged.
			var texts = new Dictionary<string, string>
			{
				["rulestest.menu.start"] = "Go \"now\"\n\tC:\\games",
				["rulestest.menu.quit"] = "Quit: {0}, // not a comment",
				["rulestest.title"] = "Titel\u0001",
			};
			// As LangModToolsWindowScript.CreateAllJsons writes a translation: UTF-16 files.
			var folder = AddConfigFolder(environment, "lang", new Dictionary<string, string>
			{
				["Texts-xx"] = TestLocalizationMaker.SerializeLanguage(texts),
				["Languages"] = "{ languages.entities.xx.name: \"Xish\" }\n",
			}, Encoding.Unicode);
			// The language is chosen before the config is reset and loaded.
			GameConfig.SetLocalizationKey("xx");
			GameConfig.ResetConfig(new[] { "Data", folder });

			foreach (var text in texts)
			{
				Assert.Equal(text.Value, GameConfig.Texts.GetText(text.Key));
			}
			// Languages.json from the same UTF-16 folder is read as well.
			Assert.Equal("Xish", GameConfig.Config.GetValue<string>("languages.entities.xx.name"));
		}

		[Fact]
		public void AModConfigInTheEditWindowsFormatReadsBack()
		{
			using var environment = new GameTestEnvironment();
			// ModUtils reads mods from ModsFolder, not from the config folders, so the file goes
			// there.
			var folder = Path.Combine(ModUtils.ModsFolder, "EditedMod");
			Directory.CreateDirectory(folder);
			// As ModEditWindowScript.SaveMod writes it: every value quoted, a comma after each.
			File.WriteAllText(Path.Combine(folder, "ModConfig.json"), "{\n\ttitle: \"" + "The \"best\" mod".EscapeStringToJson() + "\",\n\tdesc: \"Two\\nlines\",\n\tuid: \"3012345678\",\n\tvisibility: \"1\",\n\tcreator: \"Me\",\n\ttags: \"Balance,Maps\",\n}\n");

			// A fresh ModUtils scans the folder; Single requires EditedMod to be the only mod
			// found.
			var mod = new ModUtils().ModList.Single();
			Assert.Equal("The \"best\" mod", mod.title);
			// The escaped \n in the file reads back as a real newline.
			Assert.Equal("Two\nlines", mod.description);
			// The quoted uid becomes a ulong; 3012345678 is above int's maximum of 2147483647.
			Assert.Equal(3012345678UL, mod.uid);
			// The quoted "1" maps to the FriendsOnly visibility.
			Assert.Equal(MyModInfo.Visibility.FriendsOnly, mod.visibility);
			// Comma-separated tags are split; Sorted makes the check independent of order.
			Assert.Equal(new[] { "Balance", "Maps" }, Sorted(mod.tags));
		}

		[Fact]
		public void ATranslationMissingInTheChosenLanguageFallsBackToEnglish()
		{
			using var environment = new GameTestEnvironment();
			var folder = AddConfigFolder(environment, "texts", new Dictionary<string, string>
			{
				["Texts"] = "{ rulestest: { hello: \"Hello\", bye: \"Bye\" } }",
				["Texts-de"] = "{ rulestest.hello: \"Hallo\" }",
				["NamePools-de"] = "{ namepools.rulestest: \"Anna, Bert\" }",
			});
			// Only hello has a de translation, so bye must come from the English Texts file.
			GameConfig.SetLocalizationKey("de");
			GameConfig.ResetConfig(new[] { "Data", folder });

			Assert.Equal("Hallo", GameConfig.Texts.GetText("rulestest.hello"));
			Assert.Equal("Bye", GameConfig.Texts.GetText("rulestest.bye"));
			// Subkeys join both files, hello from de and bye from English, each listed once.
			Assert.Equal(new[] { "bye", "hello" }, Sorted(GameConfig.Texts.GetSubkeys("rulestest")));
			// The name pool string is split at commas and the space after the comma is trimmed,
			// giving Anna and Bert; an unknown pool gives null, not an empty array.
			Assert.Equal(new[] { "Anna", "Bert" }, Sorted(GameConfig.Texts.GetNamePool("rulestest")));
			Assert.Null(GameConfig.Texts.GetNamePool("no-such-pool"));
		}

		[Fact]
		public void AMalformedFileStopsTheLoadNamingTheFileAndLine()
		{
			using var environment = new GameTestEnvironment();
			var folder = AddConfigFolder(environment, "broken", new Dictionary<string, string>
			{
				["Config"] = "{\n\trulestest.a: 1,\n\trulestest.b: yes\n}",
				["Items"] = "{ rulestest: { a: \"open }\n}",
			});
			GameConfig.ResetConfig(new[] { "Data", folder });

			var error = Assert.Throws<FormatException>(() => GameConfig.Config);
			Assert.Contains(Path.Combine(folder, "Config.json"), error.Message);
			Assert.Contains("line 3", error.Message);
			// Loading only Items from the folder reports the unterminated string with the file
			// name and line.
			var unterminated = Assert.Throws<FormatException>(() => ConfigManager.LoadConfig(new[] { "Items" }, new[] { folder }, null));
			Assert.Contains("Items.json line 2", unterminated.Message);

			// A mod whose ModConfig.json does not parse is left out of the mod list.
			foreach (var mod in new[] { "Broken", "Fine" })
			{
				Directory.CreateDirectory(Path.Combine(ModUtils.ModsFolder, mod));
				File.WriteAllText(Path.Combine(ModUtils.ModsFolder, mod, "ModConfig.json"), mod == "Broken" ? "{ title: " : "{ title: \"Fine\" }");
			}
			// Broken's title has no value, so only Fine is listed.
			Assert.Equal(new[] { "Fine" }, new ModUtils().ModList.Select(x => x.title));
		}

		[Fact]
		public void SetsAndDictionariesConvertTheShapesTheTypesUse()
		{
			using var environment = new GameTestEnvironment();
			var config = new ConfigEntity();
			// One source holds each shape: a comma string with spaces, an array, an object whose
			// values form a set, numbers given as numbers or strings, and an enum list mixing a
			// name and an integer.
			ConfigManager.Parse("{ tags: \" a, b ,c\", poles: [\"x\", \"y\"], specifiers: { one: \"p\", two: \"q\" }, costs: { wood: 3, stone: \"2\" }, weights: { a: \"0.5\", b: 1.5 }, modes: [\"begin\", 1] }", config, "test");

			// Entries are trimmed, so " a, b ,c" gives a, b and c.
			Assert.Equal(new HashSet<string> { "a", "b", "c" }, config.ParseSet("tags"));
			Assert.Equal(new HashSet<string> { "x", "y" }, config.ParseSet("poles"));
			// For an object, the set is built from its values, not its keys.
			Assert.Equal(new HashSet<string> { "p", "q" }, config.ParseSet("specifiers"));
			// ParseSet of a missing key is empty, while ParseSetType called with true throws.
			Assert.Empty(config.ParseSet("no-such-set"));
			Assert.Throws<KeyNotFoundException>(() => config.ParseSetType<string>("no-such-set", true));
			// The string "2" converts to 2 just as the number 3 does.
			Assert.Equal(new Dictionary<string, int> { ["wood"] = 3, ["stone"] = 2 }, config.ParseDictionary<int>("costs"));
			Assert.Equal(new Dictionary<string, float> { ["a"] = 0.5f, ["b"] = 1.5f }, config.GetChild("weights").ParseDictionary<float>());
			Assert.Empty(config.ParseDictionary<int>("no-such-costs"));
			// "begin" matches SeekOrigin.Begin despite its case, and 1 converts to Current.
			Assert.Equal(new HashSet<SeekOrigin> { SeekOrigin.Begin, SeekOrigin.Current }, config.ParseSetType<SeekOrigin>("modes"));
		}

		/// <summary>
		/// Sorts the array in place with ordinal comparison and returns that same array.
		/// </summary>
		private static string[] Sorted(string[] values)
		{
			Array.Sort(values, StringComparer.Ordinal);
			return values;
		}
	}
}

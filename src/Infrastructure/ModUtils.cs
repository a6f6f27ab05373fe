using System.Collections.Generic;
using System.IO;
using System.Linq;
using UnityEngine;

namespace Infrastructure
{
	/// <summary>
	/// The mods in the "Mods" folder under persistentDataPath, one sub-folder each with an optional
	/// ModConfig.json. Which are enabled is kept in PlayerPrefs.
	/// </summary>
	public class ModUtils
	{
		private const string EnabledPrefPrefix = "~MOD~ENABLED~";

		public static string ModsFolder => Path.Combine(Application.persistentDataPath, "Mods");

		public List<MyModInfo> ModList { get; }

		public ModUtils()
		{
			ModList = new List<MyModInfo>();
			if (!Directory.Exists(ModsFolder))
			{
				return;
			}
			foreach (var folder in Directory.GetDirectories(ModsFolder).OrderBy(x => x))
			{
				var config = new ConfigEntity();
				var file = Path.Combine(folder, "ModConfig.json");
				try
				{
					if (File.Exists(file))
					{
						ConfigManager.Parse(File.ReadAllText(file), config, file);
					}
					ModList.Add(new MyModInfo(folder, config));
				}
				catch (System.Exception e)
				{
					Debug.LogError("Skipping mod " + folder);
					Debug.LogException(e);
				}
			}
		}

		public IEnumerable<MyModInfo> ActiveMods => ModList.Where(IsModEnabled);

		public string[] ActiveModTitles => ActiveMods.Select(x => x.title).ToArray();

		public static bool IsModEnabled(MyModInfo mod)
		{
			return PlayerPrefs.GetInt(EnabledPrefPrefix + Path.GetFileName(mod.modFolder), 0) == 1;
		}

		public static bool IsLocalMod(MyModInfo mod)
		{
			return Path.GetFullPath(mod.modFolder).StartsWith(Path.GetFullPath(ModsFolder));
		}

		/// <summary>
		/// Takes effect when the config is next built (GameConfig.ResetConfig).
		/// </summary>
		public void SetModEnabled(MyModInfo mod, bool enabled)
		{
			PlayerPrefs.SetInt(EnabledPrefPrefix + Path.GetFileName(mod.modFolder), enabled ? 1 : 0);
			PlayerPrefs.Save();
		}
	}
}

/*
 * Translation tools for modders, built around the two text sources named in txtFileNames. Export
 * writes one tab-separated .csv per source with keys, English values and the chosen language's
 * values, all read from the game config. Create JSON reads the two .txt sources from relative
 * paths and asks for a language code; for an unknown code it also asks for a name. It then writes
 * one .json per source plus Languages.json. The click handlers and CreateAllJsons catch exceptions
 * and show at most the first 400 characters of the error.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using FileHelpers;
using Infrastructure;
using UnityEngine;
using UnityEngine.UI;

namespace RalsaNo
{
	/// <summary>
	/// Shows options to create a json file from text files
	/// </summary>
	public class LangModToolsWindowScript : WindowPanelBaseScript
	{
		public void Initialize()
		{
			base.Initialize("");
			this.exportCsvButton.SetOnClick(new UnityEngine.Events.UnityAction(this.ExportCsvClicked));
			this.createJsonButton.SetOnClick(new UnityEngine.Events.UnityAction(this.CreateJsonClicked));
			this.moddingGuideButton.SetOnClick(new UnityEngine.Events.UnityAction(this.OpenModdingGuideClicked));
		}

		protected override void RefreshDisplay()
		{
		}

		private void ExportCsvClicked()
		{
			try
			{
				List<string> list = new List<string>();
				ConfigEntity child = GameConfig.Config.GetChild("languages", false);
				List<ConfigEntity> langs = child.GetChild("entities", false).GetChildEntities().ToList<ConfigEntity>();
				foreach (ConfigEntity configEntity in langs)
				{
					// English is offered as New translation; picking it exports with no language
					// code, so the translated column stays empty.
					if (configEntity.Key == "en")
					{
						list.Add("New translation");
					}
					else
					{
						list.Add(configEntity.GetValue<string>("name"));
					}
				}
				PanelManagerScript.OpenTextDropdown("Select language to export", list.ToArray(), null, delegate(int index, string option)
				{
					// The dropdown index lines up with langs because both lists were built in the
					// same order.
					this.ExportLocalizationFiles((langs[index].Key == "en") ? null : langs[index].Key);
				});
			}
			catch (Exception ex)
			{
				PanelManagerScript.OpenMessageWindow("Operation Failed", "Operation failed. Error message:\n\n" + ex.ToString().Substring(0, Math.Min(400, ex.ToString().Length)), null);
				Debug.LogException(ex);
			}
		}

		private void CreateJsonClicked()
		{
			try
			{
				foreach (string path in this.txtFileNames)
				{
					// Every source needs a matching .txt file, for example Texts.txt; if any is
					// absent, nothing is written.
					if (!File.Exists(path + ".txt"))
					{
						PanelManagerScript.OpenMessageWindow("Source files not found", "Source files 'Texts.txt' and/or 'TutorialTexts.txt' not found in the game installation folder.\n\nPlease make sure they are there and try again. Refer to the modding guide for more information.", null);
						return;
					}
				}
				PanelManagerScript.OpenStringInput("Language code", "Please enter the language code for your translation. This is a 2 letter code that represents your language and must be unique. For example, Spanish would be 'es'.\n\nYou can search for your language code online.", "Code...", delegate(string langCode)
				{
					// Accepts codes of 2 to 4 characters.
					if (string.IsNullOrEmpty(langCode) || langCode.Length < 2 || langCode.Length > 4)
					{
						PanelManagerScript.OpenMessageWindow("Incorrect language code", "A language code is required, please try again.", null);
						return;
					}
					// A code that is already in the config reuses its configured name instead of
					// asking for one.
					if (GameConfig.Config.HasPath("languages.entities." + langCode + ".name"))
					{
						this.CreateAllJsons(langCode, GameConfig.Config.GetValue<string>("languages.entities." + langCode + ".name"));
						return;
					}
					PanelManagerScript.OpenStringInput("Language name", "Please enter the language name. This is what users will see in the language selection window.", "Language...", delegate(string langName)
					{
						if (string.IsNullOrEmpty(langName) || langName.Length < 2)
						{
							PanelManagerScript.OpenMessageWindow("Language name missing", "A language name is required. Please try again.", null);
							return;
						}
						this.CreateAllJsons(langCode, langName);
					});
				});
			}
			catch (Exception ex)
			{
				PanelManagerScript.OpenMessageWindow("Operation Failed", "Operation failed. Perhaps the source file format is wrong?\nError message:\n\n" + ex.ToString().Substring(0, Math.Min(400, ex.ToString().Length)), null);
				Debug.LogException(ex);
			}
		}

		private void CreateAllJsons(string langCode, string langName)
		{
			try
			{
				foreach (string fileName in this.txtFileNames)
				{
					this.CreateJsonFile(fileName, langCode);
				}
				MyStringBuilder myStringBuilder = new MyStringBuilder();
				// The single line puts the name at languages.entities.<code>.name;
				// Encoding.Unicode writes the file as UTF-16 little-endian.
				myStringBuilder.AddTextNextLine("{ languages.entities." + langCode + ".name: \"" + langName + "\" }");
				File.WriteAllText("Languages.json", myStringBuilder.ToString(), Encoding.Unicode);
				// Reads exactly two source names. For code es, it lists Texts-es.json,
				// TutorialTexts-es.json and Languages.json.
				string message = string.Format("The following JSON files were created in your installation folder:\n\n{0}\n{1}\n{2}\n\nCopy them to your mod folder and follow the instructions in the modding guide.", this.txtFileNames[0] + "-" + langCode + ".json", this.txtFileNames[1] + "-" + langCode + ".json", "Languages.json");
				PanelManagerScript.OpenMessageWindow("Json files created", message, null);
			}
			catch (Exception ex)
			{
				PanelManagerScript.OpenMessageWindow("Operation Failed", "Operation failed. Perhaps the source file format is wrong?\nError message:\n\n" + ex.ToString().Substring(0, Math.Min(400, ex.ToString().Length)), null);
				Debug.LogException(ex);
			}
		}

		private void OpenModdingGuideClicked()
		{
			Application.OpenURL("https://dream-engines.fandom.com/wiki/Modding_Guide");
		}

		private void CreateJsonFile(string fileName, string langCode)
		{
			FileHelperEngine<LcMappingEnglishAndSingle> fileHelperEngine = new FileHelperEngine<LcMappingEnglishAndSingle>();
			LcMappingEnglishAndSingle[] array = fileHelperEngine.ReadFile(fileName + ".txt");
			Dictionary<string, string> dictionary = new Dictionary<string, string>();
			// The first record is the header row and is skipped; a repeated key later on
			// overwrites the earlier value.
			bool isHeaderRow = true;
			foreach (LcMappingEnglishAndSingle lcMappingEnglishAndSingle in array)
			{
				if (!isHeaderRow)
				{
					dictionary[lcMappingEnglishAndSingle.key] = lcMappingEnglishAndSingle.lc;
				}
				else
				{
					isHeaderRow = false;
				}
			}
			// For example, Texts with code es is written to Texts-es.json.
			string text = fileName + "-" + langCode + ".json";
			File.WriteAllText(text, TestLocalizationMaker.SerializeLanguage(dictionary), Encoding.Unicode);
			Debug.Log("Written: " + text);
		}

		private void ExportLocalizationFiles(string langCode)
		{
			string separator = "\t";
			// English-only export has no suffix and gives Texts.csv; with es the file is
			// Texts-es.csv.
			string langSuffix = (langCode == null) ? "" : ("-" + langCode);
			string[] array = this.txtFileNames;
			for (int i = 0; i < array.Length; i++)
			{
				// The languages config is read again for each source file.
				ConfigEntity child = GameConfig.GetConfigFromFile("languages").GetChild("languages.entities", false);
				List<ConfigEntity> list = new List<ConfigEntity>();
				list.Add(child.GetChild("en", false));
				if (!string.IsNullOrEmpty(langCode))
				{
					list.Add(child.GetChild(langCode, false));
				}
				else
				{
					list.Add(null);
				}
				// Slot 0 holds this source's English texts, and slot 1 holds the chosen language's
				// texts or null.
				ConfigEntity[] langConfigs = new ConfigEntity[list.Count];
				int num = 0;
				foreach (ConfigEntity configEntity in list)
				{
					if (configEntity == null)
					{
						langConfigs[num] = null;
					}
					else
					{
						// English texts come from the config named after the source, and another
						// language from the source name plus its code, for example Texts-es.
						ConfigEntity configFromFile = GameConfig.GetConfigFromFile((configEntity.Key == "en") ? array[i] : (array[i] + "-" + configEntity.Key));
						langConfigs[num] = configFromFile;
						num++;
					}
				}
				IEnumerator<KeyValuePair<string, object>> enumerator = langConfigs[0].GetEnumeratorRecursive();
				MyStringBuilder myStringBuilder = new MyStringBuilder();
				// The header row holds Key, English and the language's configured name, or
				// Translated for an English-only export.
				myStringBuilder.AddTextNextLine("Key" + separator + "English" + separator + ((list[1] == null) ? "Translated" : list[1].GetValue<string>("name")));
				while (enumerator.MoveNext())
				{
					KeyValuePair<string, object> keyValuePair = enumerator.Current;
					string key = keyValuePair.Key;
					// English values are CSV-escaped and stripped of carriage returns; translated
					// values are only escaped.
					string englishValue = keyValuePair.Value.ToString().StringToCSVCell().Replace("\r", "");
					myStringBuilder.AddTextNextLine(key + separator + englishValue);
					int k = 1;
					while (k < langConfigs.Length)
					{
						myStringBuilder.AddText(separator);
						if (langConfigs[k] != null)
						{
							// A key that is missing from the translation gives an empty cell;
							// without a translation config, only the separator is written.
							myStringBuilder.AddText(langConfigs[k].GetValueOrDefault(keyValuePair.Key, "").StringToCSVCell());
						}
						k++;
					}
				}
				Debug.Log("Writing file content: " + myStringBuilder.ToString());
				File.WriteAllText(array[i] + langSuffix + ".csv", myStringBuilder.ToString(), Encoding.Unicode);
				Debug.Log("Localization Files Created");
			}
			// Shown once, after every source file has been written.
			PanelManagerScript.OpenMessageWindow("Files created", "CSV files exported. You can find them in your game installation folder.", null);
		}

		[SerializeField]
		private Button exportCsvButton;

		[SerializeField]
		private Button createJsonButton;

		[SerializeField]
		private Button moddingGuideButton;

		/// <summary>
		/// Base names of the text sources, from which the .txt, .csv and .json file names are all
		/// derived.
		/// </summary>
		private string[] txtFileNames = new string[]
		{
			"Texts",
			"TutorialTexts"
		};
	}
}

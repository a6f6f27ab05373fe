/*
 * Builds a tab-separated change report for the "Texts" and "TutorialTexts" sets and runs it on
 * Start. For each key of the first language's config, it compares the value with the one in
 * "<name>-prev.txt" and marks it New, Changed or Same. Every other language's value is then
 * appended to the row. The language list comes from the "languages" config. Each set is written to
 * "<name>.csv" as UTF-16.
 */
using System;
using System.IO;
using System.Text;
using Infrastructure;
using System.Collections.Generic;
using System.Linq;
using FileHelpers;
using UnityEngine;

namespace RalsaNo
{
    public class LocalizationExporter : MonoBehaviour
    {
        private void Start()
        {
            ExportLocalizationFiles();
        }
        public void ExportLocalizationFiles()
        {
            // Cells are separated by tabs even though the output file ends in .csv.
            string delim = "\t";
            foreach (string fileName in new string[] { "Texts", "TutorialTexts" })
            {
                // Configs are reloaded for each text set. configFiles keeps the languages config's
                // child order, and that order is the column order.
                ConfigEntity config = GameConfig.GetConfigFromFile("languages").GetChild("languages.entities", false);
                ConfigEntity[] configFiles = new ConfigEntity[config.GetChildEntities().Count()];
                int index = 0;
                foreach (ConfigEntity language in config.GetChildEntities())
                {
                    // The "en" entry uses the bare set name; any other key adds a suffix, so "de"
                    // reads "Texts-de".
                    ConfigEntity languageConfig = GameConfig.GetConfigFromFile(language.Key == "en" ? fileName : (fileName + "-" + language.Key));
                    configFiles[index] = languageConfig;
                    ++index;
                }

                // Only keys present in the first language's config become rows; keys found only in
                // other languages are left out.
                var enumerator = configFiles[0].GetEnumeratorRecursive();
                MyStringBuilder stringBuilder = new MyStringBuilder();
                string prevFileName = fileName + "-prev.txt";
                // An empty dictionary when the previous file is absent, which makes every row
                // "New".
                var prevTextValueDict = GetPrevEnglishTexts(prevFileName);
                stringBuilder.AddTextNextLine("Key" + delim + "Change Status" + delim + "New Value" + delim + "Previous Value");

                while (enumerator.MoveNext())
                {
                    var keyValuePair = enumerator.Current;

                    var currentKey = keyValuePair.Key;
                    // Both sides go through StringToCSVCell and lose carriage returns, so a
                    // difference in line endings alone does not count as "Changed".
                    var currentValue = keyValuePair.Value.ToString().StringToCSVCell().Replace("\r", "");
                    var prevValue = prevTextValueDict.GetOrDefault(currentKey, "").StringToCSVCell().Replace("\r", "");
                    var status = "Same";
                    // An empty previous value counts as New, even when the key existed before with
                    // an empty text. For example, previous "Hello" and current "Hello!" gives
                    // Changed.
                    if (prevValue == "")
                    {
                        status = "New";
                    }
                    else if (prevValue != currentValue)
                    {
                        status = "Changed";
                        // Extra logging for values containing one fixed title: both strings, their
                        // character codes, their lengths and every differing position up to the
                        // shorter length.
                        if (currentValue.Contains("Dream Engines: Nomad Cities"))
                        {
                            Debug.Log("values not equal.");
                            Debug.Log(currentValue);
                            Debug.Log(prevValue);
                            Debug.Log(string.Join(", ", currentValue.ToCharArray().Select(x => ((int)x).ToString()).ToArray()));
                            Debug.Log(string.Join(", ", prevValue.ToCharArray().Select(x => ((int)x).ToString()).ToArray()));
                            Debug.Log("Lengths: " + currentValue.Length + " , " + prevValue.Length);
                            for (int i = 0; i < prevValue.Length && i < currentValue.Length; ++i)
                            {
                                if (prevValue[i] != currentValue[i])
                                {
                                    Debug.LogFormat("Difference found at position {0}: '{1}'|{3} vs '{2}'|{4}", i, currentValue[i], prevValue[i], (int)currentValue[i], (int)prevValue[i]);
                                }
                            }
                        }
                    }

                    stringBuilder.AddTextNextLine(currentKey + delim + status + delim + currentValue + delim + prevValue);
                    // Starts at 1 because column 0 was already written as the New Value. Missing
                    // keys produce an empty cell.
                    for (int i = 1; i < configFiles.Length; ++i)
                    {
                        stringBuilder.AddText(delim);
                        stringBuilder.AddText(configFiles[i].GetValueOrDefault(keyValuePair.Key, "").StringToCSVCell());
                    }
                }



                Debug.Log("Writing file content: "+ stringBuilder.ToString());
                // Encoding.Unicode is UTF-16 little-endian, and File.WriteAllText writes its byte
                // order mark first.
                System.IO.File.WriteAllText(fileName + ".csv", stringBuilder.ToString(), System.Text.Encoding.Unicode);
                Debug.Log("Localization Files Created");
            }
        }

        /// <summary>
        /// Maps key to English text from the previous export, using the LcPreviousMappingClass
        /// record layout.
        /// </summary>
        public Dictionary<string, string> GetPrevEnglishTexts(string prevFileName)
        {
            if (!File.Exists(prevFileName))
            {
                return new Dictionary<string, string>();
            }
            var fileHelperEngine = new FileHelperEngine<LcPreviousMappingClass>();
            var records = fileHelperEngine.ReadFile(prevFileName);

            var valueDict = new Dictionary<string, string>();
            foreach (var record in records)
            {
                // Turns the literal two characters backslash and n back into a newline so the
                // values compare equal to config text. A repeated key keeps its last record.
                valueDict[record.key] = record.english.Replace("\\n", "\n");
            }

            return valueDict;
        }
    }
}

/*
 * Turns translation tables into per-language JSON-style files with nested keys, and runs on Start.
 * In single mode, each code in singleLangs reads "<name>[-code].csv" and writes
 * "<name>[-code].json". Otherwise one "<name>.txt" with seven language columns is split into seven
 * files. Both paths go through SerializeLanguage: AddToDict nests dotted keys, and SerializeJson
 * renders the result with tab indentation.
 */
using Infrastructure;
using System;
using System.Collections.Generic;
using System.IO;
using UnityEngine;
using FileHelpers;

namespace RalsaNo
{
    public class TestLocalizationMaker : MonoBehaviour
    {
        /// <summary>
        /// Chooses between the singleLangs mode and the seven-column file mode.
        /// </summary>
        public bool isSingles;
        public string[] singleLangs;

        void Start()
        {
            if(isSingles)
            {
                SerializeFileSingles("Texts");
                SerializeFileSingles("TutorialTexts");
            } else
            {
                SerializeFilePredefined("Texts");
                SerializeFilePredefined("TutorialTexts");
            }
        }

        protected void SerializeFileSingles(string fileName)
        {
            foreach(string lang in singleLangs)
            {
                 var fileHelperEngine = new FileHelperEngine<LcMappingSingle>();
                 // An empty language code means the unsuffixed base file. A repeated key keeps its
                 // last record.
                 var records = fileHelperEngine.ReadFile(fileName + (string.IsNullOrEmpty(lang)? "" : "-"+ lang) + ".csv");
                var valueDict = new Dictionary<string, string>();
                foreach (var record in records)
                {
                    valueDict[record.key] = record.lc;
                }

                string filePath = fileName + (string.IsNullOrEmpty(lang)? "" : "-"+ lang) + ".json";
                File.WriteAllText(filePath, SerializeLanguage(valueDict));
                Debug.Log("Written: "+ filePath);
            }
        }

        protected void SerializeFilePredefined(string fileName)
        {
            var fileHelperEngine = new FileHelperEngine<LcPreviousMappingClass>();
            var records = fileHelperEngine.ReadFile(fileName + ".txt");

            // The empty code is the English column and gets no file suffix; the other codes become
            // "-code" suffixes.
            string[] languages = new string[] { "", "zhs", "zht", "jp", "de", "fr", "ru" };
            Dictionary<string, Dictionary<string, string>> structure = new Dictionary<string, Dictionary<string, string>>();
            foreach (var language in languages)
            {
                structure[language] = new Dictionary<string, string>();
            }

            // The first record is dropped, as the table's header row.
            bool skip = true;
            foreach (var record in records)
            {
                if(skip)
                {
                    skip = false;
                    continue;
                }
                // Each record fills the same key in all seven language dictionaries.
                structure[""][record.key] = record.english;
                structure["zhs"][record.key] = record.schinese;
                structure["zht"][record.key] = record.tchinese;
                structure["jp"][record.key] = record.japanese;
                structure["de"][record.key] = record.german;
                structure["fr"][record.key] = record.french;
                structure["ru"][record.key] = record.russian;
            }

            foreach (var languageFile in structure)
            {
                string filePath = fileName + (string.IsNullOrEmpty(languageFile.Key) ? "" : "-" + languageFile.Key) + ".json";
                File.WriteAllText(filePath, SerializeLanguage(languageFile.Value));
                Debug.Log("Written: " + filePath );
            }
        }
     

        /// <summary>
        /// Builds a nested dictionary from the flat dotted keys and serializes it from indent level
        /// 0.
        /// </summary>
        public static string SerializeLanguage(Dictionary<string, string> values)
        {
            Dictionary<string, object> jsonDict = new Dictionary<string, object>();

            foreach (var keyValue in values)
            {
                AddToDict(jsonDict, keyValue.Key, (keyValue.Value));
            }
            return SerializeJson(jsonDict,0);
        }

        public static string SerializeJson(object obj, int ident)
        {
            MyStringBuilder stringBuilder = new MyStringBuilder();
            for (int i = 0; i < ident; ++i)
            {
                stringBuilder.AddText("\t");
            }

            // Indentation is one tab per level; nested values are rendered one tab deeper.
            var identString = stringBuilder.ToString();
            var identLargerString = identString + "\t";

            if (obj is string stringVal)
            {
                // Strings become quoted values after escaping with EscapeStringToJson.
                return '"'+stringVal.EscapeStringToJson()+'"';

            }
            if (obj is Dictionary<string, object> dictVal)
            {
                var stringBuilder2 = new MyStringBuilder();
                stringBuilder2.AddText("{");
                foreach (var pair in dictVal)
                {
                    // Each pair is written as indent, the raw key, a colon and the value. Keys are
                    // not quoted, and no separator is added between pairs.
                    stringBuilder2.AddTextNextLine(identLargerString + pair.Key + ": " + SerializeJson(pair.Value, ident + 1));
                }
                stringBuilder2.AddTextNextLine(identString + "}");
                return stringBuilder2.ToString();
            }
            // Any other type is logged through Utils.LogException and rendered as an empty string.
            Utils.LogException("obj of unknown type: " + obj.GetType().Name);

            return "";
        }

        public static void AddToDict(Dictionary<string, object> jsonDict, string key, string val)
        {
            // For example, "menu.start.title" creates jsonDict["menu"]["start"] and stores the
            // value under "title". Each part except the last becomes a nested dictionary, created
            // the first time it is needed.
            string[] keyArray = key.Split('.');
            var dictToAdd = jsonDict;
            for (int i = 0; i < keyArray.Length - 1; ++i)
            {
                string str = keyArray[i];
                if (!dictToAdd.ContainsKey(str))
                {
                    dictToAdd[str] = new Dictionary<string, object>();
                }
                dictToAdd = dictToAdd[str] as Dictionary<string, object>;
            }

            // The last key part holds the string, and a later duplicate key overwrites it.
            dictToAdd[keyArray[keyArray.Length - 1]] = val;
        }
    }
}

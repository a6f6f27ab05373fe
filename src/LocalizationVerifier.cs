/*
 * Checks every language's translations of the "Texts" and "TutorialTexts" sets against the first
 * language's config, which serves as the reference, and runs on Start. For each reference key it
 * warns when a language has an empty value while the reference has text. It also warns when a
 * non-empty translation lacks one of the reference's single-digit placeholders. The warnings are
 * then totalled per set.
 */
using Infrastructure;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;
using UnityEngine;

namespace RalsaNo
{
    public class LocalizationVerifier : MonoBehaviour
    {
        private void Start()
        {
            VerifyLocalizationFormats();
        }

        public void VerifyLocalizationFormats()
        {
            foreach (string fileName in new string[] { "Texts", "TutorialTexts" })
            {
                Debug.Log("Testing file: " + fileName);
                // Languages are loaded in the languages config's child order; the "#" index in the
                // warnings is the position in that order.
                ConfigEntity config = GameConfig.GetConfigFromFile("languages").GetChild("languages.entities", false);
                ConfigEntity[] configFiles = new ConfigEntity[config.GetChildEntities().Count()];

                int index = 0;
                foreach (ConfigEntity language in config.GetChildEntities())
                {
                    ConfigEntity languageConfig = GameConfig.GetConfigFromFile(language.Key == "en" ? fileName : (fileName + "-" + language.Key));
                    configFiles[index] = languageConfig;
                    ++index;
                }

                var enumerator = configFiles[0].GetEnumeratorRecursive();
                var allMismatches = 0;
                while (enumerator.MoveNext())
                {
                    var entry = enumerator.Current;
                    var key = entry.Key;
                    // The reference config is included at index 0, so it is checked against
                    // itself.
                    var currentValues = configFiles.Select(x => x.GetValueOrDefault(entry.Key, "")).ToArray();

                    for (int i = 0; i < currentValues.Length; ++i)
                    {
                        if (string.IsNullOrEmpty(currentValues[i]))
                        {
                            // An empty translation only counts when the reference value is
                            // non-empty.
                            if (!string.IsNullOrEmpty(entry.Value?.ToString()))
                            {
                                Debug.LogWarningFormat("Missing translation: '" + key + "' in language #" + i);
                                ++allMismatches;
                            }
                        }
                    }


                    // Matches only single-digit placeholders {0} to {9}; a placeholder such as
                    // {10} is not checked.
                    var regex = new Regex("({[0-9]})", RegexOptions.Multiline);
                    var matches = regex.Matches(entry.Value.ToString());

                    foreach (Match match in matches)
                    {
                        for (int i = 0; i < currentValues.Length; ++i)
                        {
                            // Empty translations are skipped here because they were already
                            // counted as missing. For example, reference "Hi {0}" against "Salut"
                            // logs one missing {0}.
                            if (!string.IsNullOrEmpty(currentValues[i]) && currentValues[i].IndexOf(match.Value) < 0)
                            {
                                Debug.LogWarningFormat("Missing match in key {0} language #{1} - {2}", key, i, match.Value);
                                ++allMismatches;
                            }
                        }
                    }
                }


                // The counter is reset for each set, so this total covers one file only.
                Debug.Log("Mismatches found: "+ allMismatches);
            }
        }
    }
}

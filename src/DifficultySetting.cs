using System.Collections.Generic;
using System.Linq;
using Infrastructure;


namespace RalsaNo
{
    /// <summary>
    /// One difficulty setting (for example, need radiation or not setting), which has several values
    /// </summary>
    public class DifficultySetting : ICreateFromConfig
    {
        public Dictionary<string, DifficultySettingValue> possibleValues;
        public string defaultValue;
        public bool isMainSetting;

        public DifficultySetting(ConfigEntity config)
        {
            // Each child of "values" becomes an option, keyed by its config key.
            possibleValues = config.GetChild("values").GetChildEntities().ToDictionary(x => x.Key, x => new DifficultySettingValue(x));
            isMainSetting = config.GetValueOrDefault("is-main-setting", false);
            defaultValue = GetDefaultFromDifficultyConfig(config, true);
        }

        /// <summary>
        /// The saved choice is used only if it is still a listed value; otherwise the configured
        /// default, or "normal" if none, is returned.
        /// </summary>
        public static string GetDefaultFromDifficultyConfig(ConfigEntity config, bool useMemory)
        {
            string defaultVal = config.GetValueOrDefault("default", "normal");
            string chosenVal = useMemory ? DifficultyManager.GetSavedDifficultyVal(config.Key, config.GetValueOrDefault("default", "normal")) : defaultVal;
            return config.HasPath("values." + chosenVal) ? chosenVal : defaultVal;
        }
    }

    /// <summary>
    /// One difficulty setting value, which describes all the modifications it implies, score points, start items...
    /// </summary>
    public class DifficultySettingValue : ICreateFromConfig
    {
        public ModifierSet modifiers;
        public float scorePoints;
        public Inventory startItems;
        public string valueKey;

        public DifficultySettingValue(ConfigEntity config)
        {
            valueKey = config.Key;
            modifiers = ModifierSet.CreateFromParentConfig(config, config.ConfigPath);
            // "score-points" is read as required, unlike start items.
            scorePoints = config.GetValue<float>("score-points");
            startItems = GameUtils.ParseInventory(config, "start-items");
        }

        /// <summary>
        /// The hover text for the setting option, which shows all description for the setting value (custom desc if there is one, and auto-generated
        /// description of the modifiers...)
        /// </summary>
        public string GetHover(string settingId)
        {            
            MyStringBuilder builder = new MyStringBuilder();
            string DescKey = "difficulty.settings." + settingId + ".options-desc." + valueKey;
            if (TextUtils.HasKey(DescKey))
                builder.AddTextNextParagraph(TextUtils.GetText(DescKey));
            builder.AddTextNextParagraph(modifiers.DescWithUnlocks);

            // Start items are listed only when there is at least one item type.
            if(startItems.TypesCount > 0)
            {
                builder.AddTextNextParagraph(TextUtils.GetText("difficulty.start-items"));
                builder.AddTextNextLine(startItems.ToString());
            }
            return builder.ToString();
        }
    }
}

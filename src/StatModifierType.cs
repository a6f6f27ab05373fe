/*
 * Defines a kind of stat modifier: how its values combine and how a value is shown as colored,
 * localized text. LoadFromConfig parses the formula type, which fixes both the neutral value and
 * the Aggregate function. GetStatText and GetSummedStatText then format single or summed values.
 */
using System;
using Infrastructure;
using UnityEngine;

namespace RalsaNo
{
    public class StatModifierType : TypeBase
    {
        public StatFormulaType FormulaType { get; protected set; }
        public bool Boolean { get; protected set; }
        public bool BooleanNoValue { get; protected set; }
        public bool Hidden { get; protected set; }
        public bool ShowInGame { get; protected set; }
        public string PositiveColor { get; protected set; }
        public string NegativeColor { get; protected set; }
        public float NeutralNumber { get; protected set; }
        public Func<float, float, float> Aggregate { get; protected set; }

        protected override string TypeConfigKey => "statmodifiers";

        public override void LoadFromConfig()
        {
            base.LoadFromConfig();

            FormulaType = (StatFormulaType) Enum.Parse(typeof(StatFormulaType), Config.GetValue<string>("type"));
            // The neutral value is 0 for additive stats and 1 for every other formula type.
            NeutralNumber = FormulaType == StatFormulaType.Additive ? 0 : 1;
            // Exponential stats compound through Mul, x*(1+y), and all other types sum. Starting
            // at 1 with two +0.1 modifiers, Mul gives 1.1 and then 1.21, while Add would give 1.2.
            Aggregate = FormulaType == StatFormulaType.Exponential ? (Func<float, float, float>) Mul : Add;

            Hidden = configEntity.GetValueOrDefault("hidden", false);
            Boolean = configEntity.GetValueOrDefault("boolean", false);
            BooleanNoValue = configEntity.GetValueOrDefault("bool-no-val", false);

            // Defaults to the opposite of Hidden.
            ShowInGame = configEntity.GetValueOrDefault("show-in-game", !Hidden);
            PositiveColor = Config.GetValueOrDefault<string>("pos-color");
            NegativeColor = Config.GetValueOrDefault<string>("neg-color");

            // Hidden stats keep the raw key as their name and skip the text lookup.
            Name = Hidden ? Key : $"modifiers.stats.{Key}".GetText();
        }

        public string GetStatText(StatModifierInstance instance)
        {
            return GetStatText(instance.specifier, instance.value);
        }

        public string GetStatText(string spec, float val)
        {
            // Hidden stats produce no text at all.
            if (Hidden)
                return "";
            
            var format = Boolean
                ? BooleanNoValue ? "modifiers.bool-no-val-format" : "modifiers.bool-format"
                : "modifiers.format";
            var valueStr = Boolean
                ? val > 0 ? "modifiers.bool-on".GetText() : "modifiers.bool-off".GetText()
                : GetValueStr(val);

            // The sign of the raw value picks the color, for boolean stats too. Specifiers in
            // GameConfig.FlipSpecs swap the positive and negative colors, and zero gets no color.
            var sign = val == 0 ? 0 : Mathf.Sign(val);
            if (IsFlipSpec(spec)) sign = -sign; 
            var color = sign > 0 ? PositiveColor : (sign < 0 ? NegativeColor : null);
            if (!string.IsNullOrEmpty(color))
                valueStr = $"<color={color}>{valueStr}</color>";
            return GameUtils.GetTextWithSpecifier(spec, format.GetText(Name, valueStr));
        }

        private bool IsFlipSpec(string spec)
        {
            return GameConfig.FlipSpecs.Contains(spec);
        }

        public string GetSummedStatText(string spec, float val)
        {
            // Subtracts the neutral number so a total shows as a change: a multiplicative total of
            // 1.25 shows as 0.25, and an additive 3 stays 3.
            return GetStatText(spec, val - NeutralNumber);
        }

        protected string GetValueStr(float value)
        {
            // Non-negative values get a leading "+". Additive values keep up to two decimals (2.5
            // gives "+2.5"); others go through the percent formatter.
            return (value >= 0 ? "+" : "") + (FormulaType == StatFormulaType.Additive
                       ? value.ToString("0.##")
                       : TextUtils.GetPercentValueText(value));
        }

        protected float Add(float x, float y)
        {
            return x + y;
        }

        protected float Mul(float x, float y)
        {
            return x * (1 + y);
        }
    }
}

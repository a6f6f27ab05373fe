/*
 * Ability action that puts a configured status effect on the player's own unit for a configured
 * number of seconds of game time.
 */
using Infrastructure;
using UnityEngine;

namespace RalsaNo
{
    public class PlayerActionAddStatusEffect : PlayerActionBase
    {
        public StatusEffectType StatusEffect { get; protected set; }
        public float Duration { get; protected set; }
        protected StatModifierType healModifier;

        public PlayerActionAddStatusEffect(ConfigEntity config, ActiveAbilityType ability) : base(config, ability)
        {
            this.StatusEffect = config.GetValue<StatusEffectType>("statuseffect");
            this.Duration = config.GetValue<float>("duration");
        }

        public override void PerformActionInternal(PlayerCharacter player, PlayerActionInfo actionInfo)
        {
            // The effect is given an absolute end time; at game time 100 with a duration of 5 it
            // ends at 105.
            SystemsManager.Instance.StatusEffectsSystem.AddStatusEffect(player.PlayerUnit, SystemsManager.Instance.TimeManager.GameTime + Duration, this.StatusEffect);
        }

        public override string GetDesctiprionText(PlayerCharacter player)
        {
            return FullDescription;
        }

        /// <summary>
        /// Runs once through AfterConstructor, so the stored text shows the effect's name,
        /// description and duration as configured.
        /// </summary>
        protected override string GetFullDescription()
        {
            MyStringBuilder sb = new MyStringBuilder();

            sb.AddTextNextLine(TextUtils.GetText("statuseffects.title", this.StatusEffect.Name));
            sb.AddTextNextLine(this.StatusEffect.FullDescription);
            sb.AddTextNextLine(TextUtils.GetText("statuseffects.duration", this.Duration));

            return sb.ToString();
        }
    }
}

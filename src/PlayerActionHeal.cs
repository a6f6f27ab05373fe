/*
 * Ability action that heals the player unit by a configured amount after applying the
 * "repairkit-heal" stat modifiers. It can be used only while the player is below full health.
 */
using Infrastructure;
using UnityEngine;

namespace RalsaNo
{
    public class PlayerActionHeal : PlayerActionBase
    {
        public float HealAmount { get; protected set; }
        protected StatModifierType healModifier;

        public PlayerActionHeal(ConfigEntity config, ActiveAbilityType ability) : base(config, ability)
        {
            this.HealAmount = config.GetValue<float>("heal");
            this.healModifier = TypesManager.GetByKeyWithNull<StatModifierType>("repairkit-heal");
        }

        public override void PerformActionInternal(PlayerCharacter player, PlayerActionInfo actionInfo)
        {
            float amount = StatModifiersManager.Instance.ApplyModifiers(this.HealAmount, player.PlayerUnit, this.healModifier, this.ability.ModifierSpecifiers);
            player.PlayerUnit.HealthComponent.ChangeHealth(amount);
        }

        /// <summary>
        /// Unlike GetFullDescription, which shows the base amount, this text shows the amount after
        /// modifiers for the given player.
        /// </summary>
        public override string GetDesctiprionText(PlayerCharacter player)
        {
            MyStringBuilder sb = new MyStringBuilder();
            float healAmount = StatModifiersManager.Instance.ApplyModifiers(this.HealAmount, player.PlayerUnit, this.healModifier, this.ability.ModifierSpecifiers);
            sb.AddTextNextLine(TextUtils.GetText("stats.healamount", healAmount));

            return sb.ToString();
        }

        public override bool CanUseNow()
        {
            MapEntityComponentHealth healthComponent = RalsaNo.PlayerCharacter.Instance?.PlayerUnit?.HealthComponent;
            // Health is rounded up and max health rounded down before comparing, so tiny gaps do
            // not count: health 99.2 of 100 gives 100 < 100 and blocks use, while 98.5 gives 99 <
            // 100 and allows it. A missing player, unit or health component also blocks use.
            return !(healthComponent is null) && Mathf.CeilToInt(healthComponent.Health) < Mathf.FloorToInt(healthComponent.MaxHealth);
        }

        protected override string GetFullDescription()
        {
            MyStringBuilder sb = new MyStringBuilder();
            float healAmount = this.HealAmount;
            sb.AddTextNextLine(TextUtils.GetText("stats.healamount", healAmount));

            return sb.ToString();
        }
    }
}

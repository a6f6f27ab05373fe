/*
 * Ability action that grants a number of free buildings of one construction type, with the amount
 * shown in its description.
 */
using Infrastructure;
using System.Collections.Generic;
using UnityEngine;

namespace RalsaNo
{
    public class PlayerActionFreeBuilding : PlayerActionBase
    {
        public ConstructionType Construction { get; protected set; }
        public int Amount { get; protected set; }
        protected StatModifierType damageModifier;

        public PlayerActionFreeBuilding(ConfigEntity config, ActiveAbilityType ability) : base(config, ability)
        {
            this.Construction = config.GetValue<ConstructionType>("construction");
            // Amount defaults to 1 when the config leaves it out.
            this.Amount = config.GetValueOrDefault("amount", 1);
            this.damageModifier = TypesManager.GetByKeyWithNull<StatModifierType>("dmg");
        }

        public override void PerformActionInternal(PlayerCharacter player, PlayerActionInfo actionInfo)
        {
            GameUtils.AddFreeBuilding(this.Construction, this.Amount);
        }

        public override string GetDesctiprionText(PlayerCharacter player)
        {
            return FullDescription;
        }

        protected override string GetFullDescription()
        {
            MyStringBuilder sb = new MyStringBuilder();

            // The text is the construction's name followed by the amount as formatted by
            // GetPlusMinusText.
            sb.AddTextNextLine(this.Construction.Name + ": " + GameUtils.GetPlusMinusText(this.Amount, true));

            return sb.ToString();
        }
    }
}

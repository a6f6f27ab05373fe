/*
 * Ability action that spawns a configured unit at the target point and turns it to face roughly
 * along the camera's horizontal view direction.
 */
using Infrastructure;
using UnityEngine;

namespace RalsaNo
{
    public class PlayerActionCreateUnit : PlayerActionBase
    {
        public UnitType Unit { get; protected set; }
        protected StatModifierType damageModifier;

        public PlayerActionCreateUnit(ConfigEntity config, ActiveAbilityType ability) : base(config, ability)
        {
            this.Unit = config.GetValue<UnitType>("unit");
            this.damageModifier = TypesManager.GetByKeyWithNull<StatModifierType>("dmg");
        }

        public override void PerformActionInternal(PlayerCharacter player, PlayerActionInfo actionInfo)
        {
            WorldPosition createPos = this.GetTargetPosition(player, actionInfo);

            State.UnitState us = this.Unit.CreateUnitState(createPos);

            Unit newUnit = player.PlayerUnit.MapInstance.AddUnit(us);

            // The camera's yaw plus a random offset between -15 and 15 degrees; rotating the
            // forward vector by it gives a ground-plane facing direction.
            float randomRotation = CameraScript.Instance.transform.eulerAngles.y + RandomGenerator.StaticFloat(-15, 15);
            Vector3 facingVector = Quaternion.Euler(new Vector3(0, randomRotation, 0)) * Vector3.forward;
            newUnit.SetFacing(WorldPosition.FromVector3(facingVector), 180f);
        }

        public override string GetDesctiprionText(PlayerCharacter player)
        {
            return FullDescription;
        }

        /// <summary>
        /// No description lines are added, so the text is empty.
        /// </summary>
        protected override string GetFullDescription()
        {
            MyStringBuilder sb = new MyStringBuilder();

            return sb.ToString();
        }
    }
}

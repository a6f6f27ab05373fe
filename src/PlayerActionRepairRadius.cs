/*
 * Repairs health components on the player's map that lie within Range of the player. Each one
 * found within range has its MaxHealth passed to ChangeHealth. Both description methods show only
 * the range.
 */
using System;
using Infrastructure;
using UnityEngine;

namespace RalsaNo {
    public class PlayerActionRepairRadius : PlayerActionBase {

        public float Range { get; protected set; }

        public PlayerActionRepairRadius(Infrastructure.ConfigEntity config, ActiveAbilityType ability)
            : base(config, ability) {
            Range = config.GetValue<float>("range");
        }

        public override void PerformActionInternal(PlayerCharacter player, PlayerActionInfo actionInfo) {
            WorldPosition center = player.Position;
            // Comparing squared values avoids a square root. With Range 3 the limit is 9, so an
            // object 2.5 away (6.25) is repaired and one 3.5 away (12.25) is not.
            float rangeSq = Range * Range;
            foreach (MapEntityComponentHealth health in player.PlayerUnit.MapInstance.ObjectsManager.GetAllComponentsOfType<MapEntityComponentHealth>()) {
                if ((health.MapEntity as MapObject).GetDistanceSquared(center) <= rangeSq) {
                    health.ChangeHealth(health.MaxHealth);
                }
            }
        }

        public override string GetDesctiprionText(PlayerCharacter player) {
            MyStringBuilder sb = new MyStringBuilder();
            sb.AddTextNextLine(TextUtils.GetText("stats.range", Range));
            return sb.ToString();
        }

        protected override string GetFullDescription() {
            MyStringBuilder sb = new MyStringBuilder();
            sb.AddTextNextLine(TextUtils.GetText("stats.range", Range));
            return sb.ToString();
        }

    }

}

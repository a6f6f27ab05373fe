/*
 * Sends the player back to the start point, first spawning the inherited EffectPrefab, when one is
 * set, at the player unit's location.
 */
using Infrastructure;
using UnityEngine;

namespace RalsaNo {
    public class PlayerActionTeleportToCity : PlayerActionBase {

        public string DisappearEffect { get; protected set; }

        public PlayerActionTeleportToCity(Infrastructure.ConfigEntity config, ActiveAbilityType ability)
            : base(config, ability) {
            DisappearEffect = config.GetValue<string>("disappear-effect");
        }

        public override void PerformActionInternal(PlayerCharacter player, PlayerActionInfo actionInfo) {
            if (!string.IsNullOrEmpty(EffectPrefab)) {
                var prefab = ResourceLoader<GameObject>.GetResource("Prefabs/Effects", EffectPrefab);

                // find unit
                var unit = player.PlayerUnit;
                var mapScript = GameUtils.GetMapEntityScript(unit);
                // The effect is created under the unit's transform so it takes the unit's
                // position, then detached so it stays behind when MoveBackToStartPoint moves the
                // unit.
                var effect = Utils.InstantiateChild(prefab, mapScript.MonoBehaviour.transform);
                effect.transform.SetParent(null);
            }
            player.MoveBackToStartPoint();
        }

        public override string GetDesctiprionText(PlayerCharacter player) {
            return FullDescription;
        }

        /// <summary>
        /// The full description is empty, and GetDesctiprionText returns it unchanged.
        /// </summary>
        protected override string GetFullDescription() {
            MyStringBuilder sb = new MyStringBuilder();
            return sb.ToString();
        }

    }

}

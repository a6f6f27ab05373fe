/*
 * Applies one hit from an attacker to an attackable target and returns how many kills it caused,
 * counting both the direct damage and each of the attacker's attack effects. The hit also
 * dispatches a target-hit event, may raise attack warnings, plays the hit sound and spawns any
 * hit-effect prefabs. Simulate samples the wall-warning setting each frame, so a hit uses the
 * value from the latest simulated frame.
 */
using Infrastructure;
using UnityEngine;

namespace RalsaNo
{
    public class AttackEffectsManager
    {
        public static AttackEffectsManager Instance { get; protected set; }
        bool isWarnOnAttackWalls;

        public AttackEffectsManager()
        {
            Instance = this;
        }

        public void Simulate(float deltaTime, float unscaledTime)
        {
            isWarnOnAttackWalls = SettingsWindowScript.IsWallAttackedWarning;
        }

        /// <summary>
        /// The count can exceed one, because the direct damage and each effect can add kills.
        /// </summary>
        public int TargetHit(MapEntityComponentAttackable target, float dmg, IAttacker attacker) {
            PubsubManager.Instance.DispatchTargetHit(target);
            int numKills = 0;
            if (target.TakeDamage(dmg, attacker.AttackerPosition)) {
                numKills++;
            }
            // Targets flagged for warnings always warn; wall targets warn only when the
            // wall-attack setting is on.
            if (target.IsWarnOnAttack || (isWarnOnAttackWalls && target.IsWarnOnAttackWall)) {
                SystemsManager.Instance.warningsSystem.DoWarnOnAttack(target);
            }
            // Gives a small warning when the player unit is hit while the camera is free,
            // presumably because the player may not be looking at it.
            if (target.MapEntity == PlayerCharacter.Instance?.PlayerUnit && CameraScript.Instance.CurrentlyFreeCamera) {
                SystemsManager.Instance.warningsSystem.DoTinyAttackedWarning();
            }
            AudioManager.PlayClipAtPoint(attacker.HitSoundEffect, target.MapEntity.CenterPosition);

            if (attacker.GetAttackEffects(target) != null) {
                foreach (var effect in attacker.GetAttackEffects(target)) {
                    numKills += effect.DoAttackEffect(attacker, target, dmg);
                    var eff = string.IsNullOrEmpty(effect.HitEffectPrefab) ? null : ResourceLoader<GameObject>.GetResource("Prefabs/Effects", effect.HitEffectPrefab);
                    if (eff != null) {
                        var pos = target.MapEntity.CenterPosition;
                        // Spawned at the target's center, at the floor height including extras for
                        // that grid cell.
                        var hitEffect = Object.Instantiate(eff, pos.ToVector3(target.Map.FloorHeightManager.GetHeightWithExtras(pos.ToGridPosition())), Quaternion.identity);
                        // Points the effect's forward direction from the target toward the
                        // attacker.
                        hitEffect.transform.forward = (attacker.AttackerPosition - pos).ToVector3();
                    }
                }
            }
            return numKills;
        }
    }
}

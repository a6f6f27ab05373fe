/*
 * Fires weapon.BurstCount separate pellet objects fanned around the facing, which may first get a
 * random yaw, and then ends its own life. Every pellet shares the same onHit and weapon, so kills
 * are counted per pellet. The shotgun object itself only spawns the pellets.
 */
using System;
using Infrastructure;
using UnityEngine;

namespace RalsaNo {
	public class PlayerAttackScriptShotgun : PlayerAttackScriptRangedBase {
		[SerializeField] protected PlayerAttackScriptProjectile shotPrefab = default;

		protected float totalTime;
		protected Vector3 startPos;
		protected Vector3 endPos;

		public override void Initialize(WorldPosition facing, Func<MapEntityComponentAttackable, int> onHit, AttackerScript attacker, ItemComponentWeapon weapon, float maxOffsetAngle) {
			base.Initialize(facing, onHit, attacker, weapon);

			if (maxOffsetAngle > 0) {
				float random = UnityEngine.Random.Range(-maxOffsetAngle, maxOffsetAngle);
				transform.forward = Quaternion.Euler(0, random, 0) * transform.forward;
			}

			// Pellets are spread evenly from -BurstAngle to +BurstAngle; with 3 pellets and 10
			// degrees they go at -10, 0 and 10. A BurstCount of 1 makes this divide by zero,
			// giving infinity, so a single pellet is aimed straight ahead instead.
			float spreadStep = 1f / (weapon.BurstCount - 1);
			for (int i = 0; i < weapon.BurstCount; ++i) {
				// Pellets are not parented here; each pellet's own Initialize places it at the
				// attacker's spawn point.
				PlayerAttackScriptBase proj = Instantiate(shotPrefab);
				// Each pellet's fan angle is applied about the world up axis to the forward that
				// may already be offset.
				WorldPosition pelletDirection = WorldPosition.FromVector3(Quaternion.AngleAxis(Mathf.Lerp(-weapon.BurstAngle, weapon.BurstAngle, weapon.BurstCount > 1 ? spreadStep * i : 0.5f), Vector3.up) * transform.forward);
				if (proj is PlayerAttackScriptRangedBase rangedProj) {
					rangedProj.Initialize(pelletDirection, onHit, attacker, weapon, 0);
				} else {
					Utils.LogException($"{nameof(PlayerAttackScriptShotgun)} didn't get a {nameof(PlayerAttackScriptRangedBase)} but a {proj.GetType().Name}");
					proj.Initialize(pelletDirection, onHit, attacker, weapon);
				}
			}
			// A zero lifetime makes the base Update destroy the shotgun object on its next frame;
			// the pellets are separate objects and keep flying.
			time = 0;
		}

		public override void Initialize(WorldPosition facing, Func<MapEntityComponentAttackable, int> onHit, AttackerScript attacker, ItemComponentWeapon weapon) {
			Initialize(facing, onHit, attacker, weapon, 0);
		}
	}
}

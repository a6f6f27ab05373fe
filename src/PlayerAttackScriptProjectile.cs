/*
 * Moves a player projectile in a straight line from its spawn point to weapon range over a
 * configured time, with an optional random yaw. The base countdown doubles as the interpolation
 * value.
 */
using System;
using Infrastructure;
using UnityEngine;

namespace RalsaNo {
	public class PlayerAttackScriptProjectile : PlayerAttackScriptRangedBase {
		[SerializeField] protected Rigidbody rigidBody;

		protected float totalTime;
		protected Vector3 startPos;
		protected Vector3 endPos;

		protected override void Update() {
			// time runs from totalTime down to 0, so the position goes from startPos to endPos;
			// halfway through the time it is midway.
			rigidBody.MovePosition(Vector3.Lerp(endPos, startPos, time / totalTime));
			base.Update();
		}

		public override void Initialize(WorldPosition facing, Func<MapEntityComponentAttackable, int> onHit, AttackerScript attacker, ItemComponentWeapon weapon, float maxOffsetAngle) {
			base.Initialize(facing, onHit, attacker, weapon);

			if (maxOffsetAngle > 0) {
				// The yaw is in degrees, between -maxOffsetAngle and +maxOffsetAngle, about the up
				// axis.
				float random = UnityEngine.Random.Range(-maxOffsetAngle, maxOffsetAngle);
				transform.forward = Quaternion.Euler(0, random, 0) * transform.forward;
			}

			startPos = transform.position;
			endPos = startPos + transform.forward.normalized * weapon.Range;
			// Replaces the 0.2 second lifetime set by the base.
			totalTime = time = GameConfig.Config.GetValue<float>("config.mech.projectile-time");
		}

		public override void Initialize(WorldPosition facing, Func<MapEntityComponentAttackable, int> onHit, AttackerScript attacker, ItemComponentWeapon weapon) {
			Initialize(facing, onHit, attacker, weapon, 0);
		}
	}
}

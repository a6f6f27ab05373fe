/*
 * A unit projectile that flies straight toward the target's point, out to the attacker's range
 * plus an extra margin. It moves on each pubsub timePassed tick, not in Update. A trigger or
 * collision contact calls onHit for an attackable matching the attacker's tags, once per target
 * and by default only once overall, and then destroys the projectile. It also destroys itself on
 * reaching endPos.
 */
using System;
using System.Collections.Generic;
using Infrastructure;
using UnityEngine;

namespace RalsaNo {
	public class UnitAttackScriptProjectile : MonoBehaviour, IAttackEffectScript {
		[SerializeField] protected bool followParent;
		[SerializeField] protected bool allowYMovement;
		[SerializeField] protected bool destroyOnHit = true;
		[SerializeField] protected bool singleHit = true;

		[SerializeField] protected Rigidbody rbody = default;

		public float speed;
		protected MapEntityComponentAttacker attacker;

		protected Vector3 startPos;
		protected Vector3 endPos;

		protected Action<MapEntityComponentAttackable> onHit;
		protected bool alreadyhit = false;
		protected HashSet<MapEntityComponentAttackable> hitTargets = new HashSet<MapEntityComponentAttackable>();

		private void OnDestroy() {
			// Check for null because the destroy check is sometimes called after destroying the game
			if (SystemsManager.Instance != null) {
				SystemsManager.Instance.PubsubManager.timePassed -= TimePassed;
			}
		}

		protected virtual void OnTriggerEnter(Collider other) {
			// Contacts before Initialize are ignored, since attacker is set there.
			if(attacker == null) {
				return;
			}
			if(alreadyhit && singleHit) {
				return;
			}

			MapEntityComponentAttackable targetAttackable = other.GetComponent<MapEntityScript>()?.MapEntity.ThisMapEntity?.Attackable;
			if(targetAttackable != null && !hitTargets.Contains(targetAttackable) && targetAttackable.IsAttackableAnyTag(attacker.AttackTags)) {
				hitTargets.Add(targetAttackable);
				onHit?.Invoke(targetAttackable);

				alreadyhit = true;

				if (destroyOnHit) {
					Destroy(gameObject);
				}
			}
		}

		protected virtual void OnCollisionEnter(Collision collision) {
			OnTriggerEnter(collision.collider);
		}

		public void Initialize(MapEntityComponentAttacker attacker, MapEntityComponentAttackable target, Vector3 spawnPos, Action<MapEntityComponentAttackable> onHit) {
			this.attacker = attacker;
			this.onHit = onHit;
			Vector3 targetPos = target.TargetPosition.ToVector3(target.TargetHeight);
			// A speed of 0.1 or less is replaced by 20, so an unset inspector value still moves.
			if (speed <= .1) {
				speed = 20;
			}
			Vector3 direction = targetPos - spawnPos;
			// Flattening keeps the flight at spawn height. For example, spawn (0,1,0), target
			// (3,0,4), range 5 and no margin give endPos (3,1,4).
			if(!allowYMovement) {
				direction.y = 0;
			}
			endPos = spawnPos + direction.normalized * (attacker.Range + GameConfig.EnemyProjectileExtraRange);
			// The tick subscription is removed in OnDestroy.
			SystemsManager.Instance.PubsubManager.timePassed += TimePassed;

			transform.position = spawnPos;
			transform.forward = endPos - spawnPos;
		}

		private void TimePassed(float deltaTime, float unscaledTime) {
			if (rbody != null) {
				// MoveTowards never passes endPos; at speed 20 with a 0.05 second tick, it moves 1
				// unit per tick.
				rbody.MovePosition(Vector3.MoveTowards(transform.position, endPos, speed * deltaTime));
			} else {
				transform.position = Vector3.MoveTowards(transform.position, endPos, speed * deltaTime);
			}
			// Reaching endPos ends the projectile even if it hit nothing.
			if(Utils.Vectors2Equal(transform.position, endPos)) {
				GameObject.Destroy(gameObject);
			}
		}
	}
}

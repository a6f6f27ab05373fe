/*
 * A short-lived hit volume for player attacks. On trigger or collision contact it finds the
 * touched entity's attackable component, checks it against the weapon's attack tags, and calls
 * onHit once per target; onHit returns how many enemies died. Initialize must run first, to set
 * onHit, weapon and the lifetime. Update counts down and destroys the object at zero.
 */
using System;
using System.Collections.Generic;
using Infrastructure;
using UnityEngine;

namespace RalsaNo {
	public class PlayerAttackScriptBase : MonoBehaviour {
		[SerializeField] protected bool isMelee = default;
		[SerializeField] protected bool followParent = true;
		[SerializeField] protected bool destroyOnHit = true;
		[SerializeField] protected bool singleHit = true;
		
		/// <summary>
		/// Returns the number of enemies killed by that hit.
		/// </summary>
		protected Func<MapEntityComponentAttackable, int> onHit;
		protected float time;
		protected bool alreadyhit = false;
		protected HashSet<MapEntityComponentAttackable> hitTargets = new HashSet<MapEntityComponentAttackable>();
		protected ItemComponentWeapon weapon;
		protected int destroyedEnemies = 0;

		protected virtual void OnTriggerEnter(Collider other) {
			if(alreadyhit && singleHit) {
				return;
			}
			MapEntityComponentAttackable targetAttackable = other.GetComponent<MapEntityScript>()?.MapEntity.ThisMapEntity?.Attackable;
			// hitTargets stops the same attack from hitting a target twice when it re-enters.
			if(targetAttackable != null && !hitTargets.Contains(targetAttackable) && targetAttackable.IsAttackableAnyTag(weapon.AttackTags)) {
				hitTargets.Add(targetAttackable);
				int killedNow = onHit(targetAttackable);
				destroyedEnemies += killedNow;

				if(killedNow > 0) {
					// The running total for this attack object is reported, so a piercing shot
					// that kills 1 and then 2 reports 1 and then 3.
					SystemsManager.Instance.AchievementsManager.SetAchievementProgressMax(isMelee ? "multikill-melee" : "multikill-ranged", destroyedEnemies);
					GameUtils.PlayerKilledEnemy(killedNow);
				}

				// alreadyhit is set here, so a non-destroying single-hit attack ignores later
				// contacts.
				alreadyhit = true;
				if(destroyOnHit) {
					Destroy(gameObject);
				}
			}
		}

		protected virtual void OnCollisionEnter(Collision collision) {
			OnTriggerEnter(collision.collider);
		}

		protected virtual void Update() {
			time -= TimeManager.SimulationFrameTime;
			if(time <= 0) {
				Destroy(gameObject);
			}
		}

		public virtual void Initialize(WorldPosition facing, Func<MapEntityComponentAttackable, int> onHit, AttackerScript attackerScript, ItemComponentWeapon weapon) {
			transform.forward = facing.ToVector3();
			this.onHit = onHit;
			// The default lifetime is 0.2 seconds; subclasses set time again after calling this.
			this.time = .2f;
			this.weapon = weapon;

			transform.position = attackerScript.projectileSpawnPos.position;
			// A following attack sticks to the spawn point and takes its rotation, replacing the
			// facing set above.
			if (followParent) {
				transform.SetParent(attackerScript.projectileSpawnPos.transform);
				transform.localPosition = Vector3.zero;
				transform.localEulerAngles = Vector3.zero;
			}
		}

		/// <summary>
		/// Piercing keeps the object alive and lets it hit more targets; each target is still hit
		/// only once.
		/// </summary>
		public void SetPiercing(bool val) {
			destroyOnHit = !val;
			singleHit = !val;
		}
	}
}

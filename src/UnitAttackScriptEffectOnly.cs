/*
 * A visual-only attack effect for units. It faces from the spawn point toward the target and,
 * after hitTime seconds of simulated time, calls onHit on that target without any collision. Time
 * comes from the pubsub timePassed event, which is subscribed in Initialize and removed in
 * OnDestroy. CreateAttackEffect loads the attacker's projectile prefab and initializes whatever
 * IAttackEffectScript that prefab carries.
 */
using System;
using Infrastructure;
using UnityEngine;

namespace RalsaNo {
	public class UnitAttackScriptEffectOnly : MonoBehaviour, IAttackEffectScript {
		public float effectTime;
		public float hitTime;
		public bool destroyOnHit;

		protected Action<MapEntityComponentAttackable> onHit;
		protected float passedTime = 0;
		protected MapEntityComponentAttackable target;

		private void OnDestroy() {
			// Check for null because the destroy check is sometimes called after destroying the game
			if (SystemsManager.Instance != null) {
				SystemsManager.Instance.PubsubManager.timePassed -= TimePassed;
			}
		}

		public static IAttackEffectScript CreateAttackEffect(MapEntityComponentAttacker attacker, MapEntityComponentAttackable target, Vector3 spawnPos, Transform parent, Action<MapEntityComponentAttackable> onHit) {
			// BulletPrefab is used when the attacker names no projectile prefab.
			GameObject prefab = ResourceLoader<GameObject>.GetResource("Prefabs/Projectiles", attacker.ProjectilePrefab ?? "BulletPrefab");
			GameObject obj = Instantiate(prefab);
			obj.transform.SetParent(parent);
			obj.transform.localScale = prefab.transform.localScale;
			IAttackEffectScript script = obj.GetComponent<IAttackEffectScript>();
			script.Initialize(attacker, target, spawnPos, onHit);
			return script;
		}

		public void Initialize(MapEntityComponentAttacker attacker, MapEntityComponentAttackable target, Vector3 spawnPos, Action<MapEntityComponentAttackable> onHit) {
			this.onHit = onHit;
			this.target = target;
			Vector3 targetPos = target.TargetPosition.ToVector3(target.TargetHeight);
			transform.position = spawnPos;
			transform.forward = targetPos - transform.position;
			SystemsManager.Instance.PubsubManager.timePassed += TimePassed;
		}

		private void TimePassed(float deltaTime, float unscaledTime) {
			// Only scaled deltaTime counts; unscaledTime is ignored.
			passedTime += deltaTime;
			if(passedTime >= hitTime && onHit != null) {
				onHit(target);
				// Clearing onHit makes the hit fire at most once, even if more ticks arrive before
				// destruction.
				onHit = null;
				if(destroyOnHit && gameObject != null) {
					Destroy(gameObject);
				}
			}
			// If effectTime is below hitTime, the object is destroyed and unsubscribed before the
			// hit time is reached, so onHit is never called.
			if(passedTime >= effectTime && gameObject != null) {
				Destroy(gameObject);
			}
		}
	}
}

/*
 * Player attack that stays where Initialize put it for appearTime seconds, 0.25 by default,
 * replacing the base 0.2, before the base countdown destroys it.
 */
using System;
using UnityEngine;

namespace RalsaNo {
	public class PlayerAttackScriptStatic : PlayerAttackScriptBase {
		public float appearTime = .25f;

		protected float totalTime;

		protected override void Update() {
			base.Update();
		}

		public override void Initialize(Infrastructure.WorldPosition facing, Func<MapEntityComponentAttackable, int> onHit, AttackerScript attacker, ItemComponentWeapon weapon) {
			base.Initialize(facing, onHit, attacker, weapon);
			totalTime = time = appearTime;
		}
	}
}

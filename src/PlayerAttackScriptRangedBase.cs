/*
 * Adds an Initialize overload that takes a maximum random yaw offset, in degrees, for ranged
 * player attacks.
 */
using System;
using Infrastructure;

namespace RalsaNo {
	public abstract class PlayerAttackScriptRangedBase : PlayerAttackScriptBase {
		public abstract void Initialize(WorldPosition facing, Func<MapEntityComponentAttackable, int> onHit, AttackerScript attacker, ItemComponentWeapon weapon, float maxOffsetAngle);
	}
}

/*
 * Applies splash damage when an attack lands: every unit that GetUnitsInRange returns for the
 * Enemy owner around the target's position, other than the target itself, takes a scaled share of
 * the hit, and the number of units whose TakeDamage reported a hit is returned.
 */
using System.Linq;
using Infrastructure;

namespace RalsaNo
{
	public class AttackEffectAoe : AttackEffectBase
	{
		public float range;
		public float damageRatio;

		public AttackEffectAoe(ConfigEntity config) : base(config)
		{
			range = config.GetValue<float>("range");
			damageRatio = config.GetValue<float>("dmg-ratio");
		}

		public override int DoAttackEffect(IAttacker attacker, MapEntityComponentAttackable target, float dmg)
		{
			UnitPositionManager.UnitOwner owner = UnitPositionManager.UnitOwner.Enemy;
			var count = 0;

			foreach (var unit in target.Map.UnitsManager.UnitPositionManager.GetUnitsInRange(target.TargetPosition, range, owner).ToArray())
			{
				var attackableTarget = unit.GetComponentOfType<MapEntityComponentAttackable>();
				if (attackableTarget != target && attackableTarget != null)
				{
					// Each splash victim takes dmg times damageRatio, e.g. 40 × 0.5 = 20, and only
					// calls where TakeDamage returns true add to the count.
					if (attackableTarget.TakeDamage(dmg * damageRatio, attacker.AttackerPosition, 1))
					{
						count += 1;
					}
				}
			}

			return count;
		}

		protected override string GetDescriptionTextInternal()
		{
			return TextUtils.GetText("attackeffects.aoe.desc", range, damageRatio.ToString("0%"));
		}
	}
}

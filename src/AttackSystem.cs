/*
 * Drives attacks between entities that carry an attack task component. Tasks are registered from
 * both the units and the objects managers through a delayed add register. Its queued adds and
 * removals are applied at the start of each Simulate. Each frame a task either waits out its
 * attack animation while facing the target, or, once the animation has ended, rechecks range and
 * fires when the attacker's cooldown is done. Damage is applied in the display manager's callback,
 * either right away or when a projectile lands.
 */
using System;
using System.Collections.Generic;
using Infrastructure;
using UnityEngine;

namespace RalsaNo
{
	public class AttackSystem
	{
		public HashSet<MapEntityComponentAttackTask> attackTasks;
		/// <summary>
		/// Adds and removals are applied only when CallHandlers runs at the top of Simulate.
		/// </summary>
		public DelayedAddRegister<MapEntityComponentAttackTask> addRegistrer;
		protected StatModifierType dmgReceivedModifier;
		protected StatModifierType dmgToModifier;

		public AttackSystem(MapInstance map)
		{
			attackTasks = new HashSet<MapEntityComponentAttackTask>();
			addRegistrer = new DelayedAddRegister<MapEntityComponentAttackTask>(AddAttackTask, RemoveAttackTask);
			map.UnitsManager.RegisterComponentHandler<MapEntityComponentAttackTask>(addRegistrer.ObjectAdded, addRegistrer.ObjectRemoved);
			map.ObjectsManager.RegisterComponentHandler<MapEntityComponentAttackTask>(addRegistrer.ObjectAdded, addRegistrer.ObjectRemoved);

			dmgReceivedModifier = TypesManager.GetByKeyWithNull<StatModifierType>("receive-dmg");
			dmgToModifier = TypesManager.GetByKeyWithNull<StatModifierType>("dmg-to");
		}

		public void AddAttackTask(MapEntityComponentAttackTask component)
		{
			attackTasks.Add(component);
			MapScript.DisplayedMapInstance.AttackDisplayManager.SetAttackingMode(component.Attacker, true);
		}

		public void RemoveAttackTask(MapEntityComponentAttackTask component)
		{
			attackTasks.Remove(component);
			MapScript.DisplayedMapInstance.AttackDisplayManager.SetAttackingMode(component.Attacker, false);
		}

		public void Simulate(float deltaTime)
		{
			float curTime = SystemsManager.Instance.TimeManager.GameTime;
			addRegistrer.CallHandlers();
			// Iterates over a copy, and Contains skips any task no longer in the set when its turn
			// comes.
			foreach (var component in attackTasks.GetCopy())
			{
				if (attackTasks.Contains(component))
				{
					MapEntityComponentAttacker attacker = component.Attacker;
					MapEntityComponentAttackable attackable = component.Target;
					if (attackable != null)
					{
						if (component.AttackEndtime > curTime)
						{
							//Attack animation playing
							MapScript.DisplayedMapInstance.AttackDisplayManager.FaceTarget(attacker, attackable);
						}
						else
						{
							// The first attack skips the range check and relies on IsValid as
							// already set. After that, range is rechecked only each time an
							// animation finishes.
							if (!component.FirstAttack)
							{
								//if range check is fine, assume it stays valid until selected animation is over
								float range = attacker.Range;
								// Squared distance against the squared range: with range 5, a
								// target at distance 4 gives 16 <= 25 and counts as in range.
								bool inRange = attacker.MapEntity.GetDistanceSquared(attackable.MapEntity) <= range * range;
								component.IsValid = inRange;
							}

							if (component.IsValid)
							{
								MapScript.DisplayedMapInstance.AttackDisplayManager.FaceTarget(attacker, attackable);
								if (attacker.IsCooldownComplete)
								{
									MapScript.DisplayedMapInstance.AttackDisplayManager.PerformAttack(attacker, delegate ()
									{
										if (attacker.ProjectilePrefab != null)
										{
											MapScript.DisplayedMapInstance.AttackDisplayManager.CreateProjectile(attacker, attackable, delegate (MapEntityComponentAttackable hitTarget)
											{
												AttackTargetHit(attacker, hitTarget);
											});
										}
										else
										{    //hitscan
											AttackTargetHit(attacker, attackable);
										}

										AudioManager.PlayClipAtPoint(attacker.ShootSoundEffect, attacker.MapEntity.CenterPosition);
									});

									attacker.ResetCooldown();
									// The attack counts as playing until curTime plus the
									// animation time. Until then only FaceTarget runs for this
									// task.
									component.AttackEndtime = curTime + attacker.AnimationTime;
									component.FirstAttack = false;
								}
							}
						}
					}
				}
			}
		}
		
		/// <summary>
		/// Each matching tag multiplies the result by one plus its bonus, so bonuses compound: tags
		/// worth 0.5 and 0.2 give 1.5 × 1.2 = 1.8, and no matching tag leaves 1.
		/// </summary>
		private float GetTargetTypeDmgMul(MapEntityComponentAttacker attacker, MapEntityComponentAttackable target)
		{
			float result = 1;
			foreach (var typeMultiplier in attacker.TargetTypeDmgModifiers)
			{
				if(target.TargetTypeTags.Contains(typeMultiplier.Key))
				{
					result *= 1 + typeMultiplier.Value;
				}
			}

			return result;
		}

		private void AttackTargetHit(MapEntityComponentAttacker attacker, MapEntityComponentAttackable hitTarget)
		{
			// Applies the target's received-damage modifiers to a base of 1 and clamps the result
			// at 0, so modifiers can weaken or cancel damage but never turn it into healing.
			float dmgModifier = Mathf.Max(0,
				StatModifiersManager.Instance.ApplyModifiers(1,
					hitTarget.MapEntity,
					dmgReceivedModifier,
					attacker.ModifierSpecifiers));

			float dmgTypeModifier = GetTargetTypeDmgMul(attacker, hitTarget);

			// The attacker's damage is scaled by both multipliers before the random variation is
			// applied.
			float baseDamage = GameUtils.GetRandomDamage(attacker.Damage * dmgModifier * dmgTypeModifier, attacker.DamageVariation);
			AttackEffectsManager.Instance.TargetHit(hitTarget, baseDamage, attacker);
		}
	}
}

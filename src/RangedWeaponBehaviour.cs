/*
 * Drives a charged ranged weapon. While charging, an accuracy marker shows a spread that narrows
 * as charge builds; on release, a projectile is spawned with the matching maximum angle offset.
 * Charge below full scales damage by a configured partial-strength factor. ChargingStarted must
 * create the marker before ChargingHeld uses it, and ChargingEnded destroys it.
 */
using System;
using UnityEngine;

using Infrastructure;

namespace RalsaNo
{
	public class RangedWeaponBehaviour : ChargingWeaponBehaviourBase
	{
		/// <summary>
		/// Spread angle at zero charge; full charge reduces it to zero.
		/// </summary>
		protected float maxOffsetAngle;

		protected RangedAccuracyMarkerScript accuracyMarker;

		public RangedWeaponBehaviour(ItemComponentWeapon weapon, PlayerCharacter playerCharacter, int weaponIndex, ConfigEntity behaviourConfig) : base(weapon, playerCharacter, weaponIndex, behaviourConfig)
		{
			this.maxOffsetAngle = behaviourConfig.GetValue<float>("max-projectile-offset");
		}

		protected override void ChargingStarted()
		{
			base.ChargingStarted();

			accuracyMarker = RangedAccuracyMarkerScript.CreateObject(this.WeaponScript.projectileSpawnPos,
				PlayerCharacterScript.Instance.attackFacingTransform.forward, maxOffsetAngle);
		}

		protected override void ChargingEnded()
		{
			base.ChargingEnded();

			if (this.accuracyMarker != null && accuracyMarker.gameObject != null)
				UnityEngine.Object.Destroy(this.accuracyMarker.gameObject);

			this.accuracyMarker = null;
		}

		protected override void ChargingHeld(float deltaTime, float unscaledTime)
		{
			base.ChargingHeld(deltaTime, unscaledTime);

			// The charge fraction is the current charge divided by the weapon's maximum charge
			// time.
			accuracyMarker.SetAngle(GetMaxOffsetForCurrentCharge(this.currentCharge / weapon.MaxChargeTime));
		}

		protected override void CreateBullet(WorldPosition facing, float chargeLevelPercent)
		{
			PlayerAttackScriptBase bullet = GameObject.Instantiate<PlayerAttackScriptBase>(ResourceLoader<PlayerAttackScriptBase>.GetResource("Prefabs/PlayerAttacks", weapon.ProjectilePrefab, false));

			bullet.SetPiercing(weapon.IsPiercing);

			// Only ranged projectile scripts accept the offset; any other prefab is logged and
			// initialized without one.
			if (bullet is PlayerAttackScriptRangedBase rangedBullet)
			{
				rangedBullet.Initialize(facing,
					(MapEntityComponentAttackable target) => { return EnemyHit(target, chargeLevelPercent); },
					this.WeaponScript,
					weapon,
					GetMaxOffsetForCurrentCharge(chargeLevelPercent));
			}
			else
			{
				Utils.LogException("RangedWeaponBehaviour didn't get a PlayerAttackScriptRangedBase projectile but a " + bullet.GetType().Name);
				bullet.Initialize(facing,
					(MapEntityComponentAttackable target) => { return EnemyHit(target, chargeLevelPercent); },
					this.WeaponScript,
					weapon);
			}
			AudioManager.PlayClipAtPoint(weapon.ShootSoundEffect, playerCharacter.PlayerUnit.CenterPosition);

			// Non-automatic weapons clear the attack-ready state after each shot.
			if (!weapon.IsAuto)
			{
				this.WeaponScript.SetAttackReadyParam(false);
				this.isReadyAnimation = false;
			}
			PubsubManager.Instance.DispatchOnPlayerAttack(weapon);
		}

		protected override float GetDamage(float chargeLevelPercent)
		{
			float halfStrengthMul = GameConfig.Config.GetValue<float>("config.ranged-partial-strength");
			// Charge of 0.99 or more counts as full; for example, damage 20 at 0.5 charge with a
			// factor of 0.5 gives a base of 10 before random variation.
			return GameUtils.GetRandomDamage(weapon.Damage * (chargeLevelPercent >= 0.99 ? 1.0f : halfStrengthMul), weapon.DamageVariation);
		}

		protected float GetMaxOffsetForCurrentCharge(float chargeLevelPercent)
		{
			// Linear in charge: with a maximum of 10, a charge of 0.25 gives 7.5 and full charge
			// gives 0.
			return (1.0f - chargeLevelPercent) * this.maxOffsetAngle;
		}
	}
}

/*
 * Per-frame attack logic for one player weapon slot. Simulate, given whether the attack button is
 * held, builds up charge while it is held and fires on release; an auto weapon with no charge time
 * fires whenever it is off cooldown. The attack cooldown ends any charge in progress.
 * PerformAttack turns the player toward the mouse and starts the attack with a callback that
 * spends ammo and spawns the projectile, then applies heat and cooldown. Each hit derives damage
 * from the charge fraction and the target's received-damage modifiers. The melee variant shows a
 * progress window while charging and fires a shockwave prefab at full charge.
 */
using UnityEngine;
using System.Collections.Generic;
using Infrastructure;
using RalsaNo.State;

namespace RalsaNo
{
    public class ChargingWeaponBehaviourBase : IAttacker
    {
        public ItemComponentWeapon Weapon => weapon;

        protected ItemComponentWeapon weapon;

        protected PlayerCharacter playerCharacter;

        protected int weaponIndex;

        protected ConfigEntity behaviourConfig;

        protected MechWeaponScript _weaponScript;
        /// <summary>
        /// Fetches the script again from PlayerCharacterScript when the cached one is null or its
        /// game object is gone, then caches the result.
        /// </summary>
        protected MechWeaponScript WeaponScript
        {
            get
            {
                if (_weaponScript != null && _weaponScript.gameObject != null)
                {
                    return _weaponScript;
                }

                return _weaponScript = PlayerCharacterScript.Instance.GetWeaponScript(weaponIndex);
            }
        }

        /// <summary>
        /// Seconds of charge, kept between 0 and the weapon's MaxChargeTime and reset to 0 by each
        /// attack.
        /// </summary>
        protected float currentCharge;

        /// <summary>
        /// True while a charge is in progress; on release, its being true is what makes Simulate
        /// attack.
        /// </summary>
        protected bool wasCharging;

        /// <summary>
        /// Tracks the ready-animation parameter so SetAttackReadyParam is sent only when it
        /// changes.
        /// </summary>
        protected bool isReadyAnimation;

        protected bool auto;

        protected StatModifierType dmgReceivedModifier;

        public WorldPosition AttackerPosition => playerCharacter.PlayerUnit.WorldPosition;
        public string HitSoundEffect => weapon.HitSoundEffect;

        public ChargingWeaponBehaviourBase(ItemComponentWeapon weapon, PlayerCharacter playerCharacter, int weaponIndex,
            ConfigEntity behaviourConfig)
        {
            this.weapon = weapon;
            this.playerCharacter = playerCharacter;
            this.weaponIndex = weaponIndex;
            this.behaviourConfig = behaviourConfig;
            currentCharge = 0f;
            auto = weapon.IsAuto;
            dmgReceivedModifier = TypesManager.GetByKeyWithNull<StatModifierType>("receive-dmg");
        }

        public virtual void Simulate(float deltaTime, float unscaledTime, bool attackButtonHeld)
        {
            // Releasing the button clears the ready pose even during cooldown.
            if (!attackButtonHeld && isReadyAnimation)
            {
                WeaponScript.SetAttackReadyParam(false);
                isReadyAnimation = false;
            }
            
            // During cooldown, a charge in progress is ended without attacking; currentCharge is
            // not reset here.
            if (playerCharacter.IsOnAttackCooldown)
            {
                if (wasCharging)
                {
                    ChargingEnded();
                }
                wasCharging = false;
                return;
            }
            
            if (attackButtonHeld && !isReadyAnimation)
            {
                WeaponScript.SetAttackReadyParam(true);
                isReadyAnimation = true;
            }

            // A release after charging fires with the charge built so far, then closes the charge.
            if (!attackButtonHeld) // Not charging
            {
                if (wasCharging)
                {
                    PerformAttack();
                    ChargingEnded();
                }
                wasCharging = false;
            }
            else // Holding charge
            {
                // Example: with MaxChargeTime 2 and frames of 0.5 s, full charge is reached after
                // four frames; with MaxChargeTime 0, the clamp keeps the charge at 0.
                currentCharge = Mathf.Clamp(currentCharge + deltaTime, 0f, weapon.MaxChargeTime);

                if (weapon.MaxChargeTime > 0f)
                {
                    if (!wasCharging)
                    {
                        ChargingStarted();
                    }
                    ChargingHeld(deltaTime, unscaledTime);
                    wasCharging = true;
                }
                else
                {
                    // Without charge time, only auto weapons fire while the button is held, and
                    // ChargingEnded runs on every such frame.
                    if (auto)
                    {
                        PerformAttack();
                    }
                    wasCharging = false;
                    ChargingEnded();
                }
            }
        }

        public virtual IEnumerable<AttackEffectBase> GetAttackEffects(MapEntityComponentAttackable target)
        {
            return playerCharacter.PlayerUnit.GetAttackStatusEffects(target, weapon.ItemType.ModifierSpecifiers);
        }

        protected virtual void ChargingStarted()
        { }

        protected virtual void ChargingEnded()
        { }

        protected virtual void ChargingHeld(float deltaTime, float unscaledTime)
        { }

        /// <summary>
        /// The charge fraction is taken before currentCharge is reset at the end. The callback
        /// reads the mouse position again when it runs, so the projectile aims where the cursor is
        /// at that moment.
        /// </summary>
        protected void PerformAttack()
        {
            playerCharacter.CancelAction();
            WorldPosition facing = SystemsManager.Instance.InputManager.GetMapMousePositionWithOffset(0.5f) - playerCharacter.Position;
            PlayerCharacterScript.Instance.FaceTarget(facing);
            // Weapons without charge time count as fully charged; otherwise, for example, 1.5 of 2
            // seconds gives 0.75.
            float chargeLevelPercent = weapon.MaxChargeTime > 0f ? currentCharge / weapon.MaxChargeTime : 1f;

            PlayerCharacterScript.Instance.PerformAttack(WeaponScript,
                () => {
                    // Without ammo, no projectile or local animation is made, but the heat and
                    // cooldown below are still applied.
                    if (AmmoManager.Instance.TryRemoveAmmo(weapon))
                    {
                        WorldPosition realFacing = SystemsManager.Instance.InputManager.GetMapMousePositionWithOffset(0.5f) - playerCharacter.Position;
                        CreateBullet(realFacing, chargeLevelPercent);
                        WeaponScript.TriggerLocalAttackAnimation(realFacing);
                    }
                });

            playerCharacter.AttackAnimationRemaining = weapon.AnimationTime;

            playerCharacter.IncreaseHeat(weapon.HeatPerAttack);

            currentCharge = 0f;
            playerCharacter.SetAttackCooldown(weapon.Cooldown);
        }

        protected virtual void CreateBullet(WorldPosition facing, float chargeLevelPercent)
        {
            CreateBullet(facing, chargeLevelPercent, weapon.ProjectilePrefab);
        }

        protected virtual void CreateBullet(WorldPosition facing, float chargeLevelPercent, string prefabName)
        {
            PlayerAttackScriptBase attackScript = UnityEngine.Object.Instantiate(
                ResourceLoader<PlayerAttackScriptBase>.GetResource("Prefabs/PlayerAttacks", prefabName));
            // Each hit calls EnemyHit with the charge fraction captured when the attack was made.
            attackScript.Initialize(facing, target => EnemyHit(target, chargeLevelPercent), WeaponScript, weapon);
            AudioManager.PlayClipAtPoint(weapon.ShootSoundEffect, playerCharacter.PlayerUnit.CenterPosition);
            PubsubManager.Instance.DispatchOnPlayerAttack(weapon);
        }

        /// <summary>
        /// Passes 1 through the target's received-damage modifiers, floors the result at 0, and
        /// multiplies it by the rolled weapon damage; the value from TargetHit is returned to the
        /// caller.
        /// </summary>
        protected int EnemyHit(MapEntityComponentAttackable target, float chargeLevelPercent)
        {
            // Have to do this independetely to player's attack in case multiple against one target
            float damage = Mathf.Max(0f, StatModifiersManager.Instance.ApplyModifiers(1f, target.MapEntity, dmgReceivedModifier, weapon.ModifierSpecifiers)) * GetDamage(chargeLevelPercent);
            return AttackEffectsManager.Instance.TargetHit(target, damage, this);
        }

        /// <summary>
        /// Scales linearly from a configured minimum at no charge up to full damage. For example, a
        /// minimum of 0.4 at half charge gives 0.4 + 0.6 × 0.5 = 0.7 of weapon damage, before
        /// variation.
        /// </summary>
        protected virtual float GetDamage(float chargeLevelPercent)
        {
            float perChargeMinDamageMul = GameConfig.Config.GetValue<float>("config.min-attack-strength");
            float perChargeDamageMul = (1f - perChargeMinDamageMul) * chargeLevelPercent;
            float totalDamagePercent = perChargeMinDamageMul + perChargeDamageMul;
            return GameUtils.GetRandomDamage(weapon.Damage * totalDamagePercent, weapon.DamageVariation);
        }
    }

    /// <summary>
    /// Melee variant that shows an attack-strength progress window while charging and fires the
    /// shockwave prefab instead of the usual projectile when the charge is nearly full.
    /// </summary>
    public class MeleeWeaponBehaviour : ChargingWeaponBehaviourBase
    {
        protected InteractionProgressWindowScript interactionProgressPanel;

        protected string shockwaveAttackPrefabName;

        public MeleeWeaponBehaviour(ItemComponentWeapon weapon, PlayerCharacter playerCharacter, int weaponIndex,
            ConfigEntity behaviourConfig): base(weapon, playerCharacter, weaponIndex, behaviourConfig)
        {
            shockwaveAttackPrefabName = behaviourConfig.GetValue<string>("shockwave-prefab");
        }

        protected override void ChargingStarted()
        {
            base.ChargingStarted();

            if (weapon.MaxChargeTime > 0f)
            {
                interactionProgressPanel = SystemsManager.Instance.PanelManager.OpenInteractionProgressWindow(
                    "Attack Strength");
            }
        }

        protected override void ChargingEnded()
        {
            base.ChargingEnded();
            // Uses the null-conditional call because ChargingEnded also runs for weapons that
            // never opened a window.
            interactionProgressPanel?.Close();
            interactionProgressPanel = null;
        }

        protected override void ChargingHeld(float deltaTime, float unscaledTime)
        {
            base.ChargingHeld(deltaTime, unscaledTime);
            if (weapon.MaxChargeTime > 0f)
            {
                // Depends on the window being open; Simulate calls ChargingStarted before the
                // first ChargingHeld of each charge.
                interactionProgressPanel.SetProgress(currentCharge / weapon.MaxChargeTime);
            }
        }

        protected override void CreateBullet(WorldPosition facing, float chargeLevelPercent)
        {
            // A charge of 99% or more counts as full; weapons without charge time report a
            // fraction of 1 and so always take the shockwave path.
            if (chargeLevelPercent >= 0.99f)
            {
                CreateBullet(facing, chargeLevelPercent, shockwaveAttackPrefabName);
            }
            else
            {
                base.CreateBullet(facing, chargeLevelPercent);
            }
        }
    }
}

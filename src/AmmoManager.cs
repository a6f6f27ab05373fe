/*
 * Charges ammunition for each weapon shot and lets fractional per-shot costs build up as a credit
 * per ammo type. If the credit covers the modified cost, the cost is taken from the credit.
 * Otherwise the cost is rounded up to whole items, those items are taken from shared storage, and
 * the unused fraction is added to the credit. A failed removal shows an out-of-ammo message,
 * limited by a configured real-time cooldown, and low remaining stock triggers a tutorial.
 */
using System.Collections.Generic;
using Infrastructure;
using UnityEngine;
using UnityEngine.Assertions;

namespace RalsaNo
{
    public class AmmoManager
    {
        public static AmmoManager Instance { get; protected set; }

        /// <summary>
        /// Ammo already paid for in whole items but not yet spent on shots, keyed by ammo item
        /// type.
        /// </summary>
        public Dictionary<ItemType, float> partialAmmo = new Dictionary<ItemType, float>();
        /// <summary>
        /// Real in-game time of the last out-of-ammo message; it starts at 0, so the first failure
        /// shows the message once the clock passes the cooldown.
        /// </summary>
        private float lastErrorMsg;
        private float errorMsgCooldown = 3f;
        private int lowAmmoAmount;

        public AmmoManager()
        {
            Instance = this;
            errorMsgCooldown = GameConfig.Config.GetValue<float>("display.splash.out-of-ammo-cd");
            lowAmmoAmount = GameConfig.Config.GetValue<int>("config.tutorial.low-ammo-amount");
        }

        public bool TryRemoveAmmo(ItemComponentWeapon weapon) {
            ItemType ammo = weapon.AmmoType;
            if (ammo == null) {
                // A weapon with no ammo type always fires for free.
                return true;
            }
            float ammoRequired = StatModifiersManager.Instance.ApplyModifiers(
                weapon.AmmoPerShot, PlayerCharacter.Instance.PlayerUnit, "df-ammo-costs", weapon.ModifierSpecifiers
            );

            float partial = partialAmmo.GetOrDefault(ammo, 0);
            if (partial >= ammoRequired) {
                partialAmmo[ammo] = partial - ammoRequired;
                return true;
            }

            // Example: cost 0.3 with a credit of 0.1 removes 1 item, and the credit becomes 0.1 +
            // 0.7 = 0.8, which covers two more shots before another item is taken.
            int int_ammo = Mathf.CeilToInt(ammoRequired);
            float newPartial = int_ammo - ammoRequired;
            if (!GameUtils.RemoveSharedCosts(ammo, int_ammo)) {
                if (SystemsManager.Instance.TimeManager.RealTimeInGame >= lastErrorMsg + errorMsgCooldown) {
                    GameUtils.ShowErrorMessageWithSound(TextUtils.GetText("messages.error.out-of-ammo"), "error");
                    lastErrorMsg = SystemsManager.Instance.TimeManager.RealTimeInGame;
                }
                // On failure the credit is left unchanged, so nothing is charged.
                return false;
            }
            // Checked after the removal, so the count is the stock that is left.
            if (GameUtils.GetSharedItemCount(ammo) < lowAmmoAmount) {
                GameUtils.ActivateTutorial("running-out-of-ammo");
            }
            partialAmmo[ammo] = partial + newPartial;
            return true;
        }
    }
}

/*
 * Shows one equipped weapon slot: an item icon and, for weapons that use ammo, an ammo icon with a
 * have/need count. Initialize binds the character and slot index. Refresh, called repeatedly,
 * rebuilds the icons only when the slot holds a different weapon object, and updates the ammo text
 * on every call.
 */
using Infrastructure;
using UnityEngine;

namespace RalsaNo
{
	public class HudWeaponSlabScript : MonoBehaviour
	{
		[SerializeField]
		protected IconTextSlabScript itemIconObj;

		[SerializeField]
		protected IconTextSlabScript ammoObj;

		private PlayerCharacter character;

		private int weaponId;

		private ItemComponentWeapon weapon;

		private IconTextSlabData itemData;

		private IconTextSlabData ammoData;

		public void Initialize(PlayerCharacter character, int weaponId)
		{
			this.character = character;
			this.weaponId = weaponId;
			Refresh();
		}

		public void Refresh()
		{
			ItemComponentWeapon itemComponentWeapon = character.PlayerEquipment.ActiveWeapons[weaponId];
			if (weapon == itemComponentWeapon)
			{
				RefreshAmmo();
				return;
			}
			weapon = itemComponentWeapon;
			itemData = GameUtils.CreateIconTextSlabDataFromItem(weapon.ItemType, "");
			itemIconObj.Initialize(itemData);
			if (weapon.AmmoType != null)
			{
				ammoObj.gameObject.SetActive(true);
				ammoData = GameUtils.CreateIconTextSlabDataFromItem(weapon.AmmoType, "");
				ammoObj.Initialize(ammoData);
			}
			else
			{
				ammoObj.gameObject.SetActive(false);
				ammoData = null;
			}
			RefreshAmmo();
		}

		private void RefreshAmmo()
		{
			if (ammoData != null)
			{
				// Ammo per shot is passed through the df-ammo-costs stat modifiers; the text pairs
				// the shared stock of that ammo with this per-shot need.
				float ammoPerShot = StatModifiersManager.Instance.ApplyModifiers(weapon.AmmoPerShot, PlayerCharacter.Instance.PlayerUnit, "df-ammo-costs", weapon.ModifierSpecifiers);
				ammoData.SetText(GameUtils.GetHaveNeedTextWithColor(GameUtils.GetSharedItemCount(weapon.AmmoType), ammoPerShot));
				ammoObj.RefreshText();
			}
		}
	}
}

/*
 * Holds the weapon slabs assigned in the inspector. Initialize binds slab i to weapon slot i and
 * publishes the static Instance, and every Simulate call refreshes all slabs.
 */
using UnityEngine;

namespace RalsaNo
{
	public class HudWeaponsArea : MonoBehaviour
	{
		[SerializeField]
		protected HudWeaponSlabScript[] weapons;

		public static HudWeaponsArea Instance { get; protected set; }

		public void Initialize(PlayerCharacter character)
		{
			Instance = this;
			for (int i = 0; i < weapons.Length; i++)
			{
				weapons[i].Initialize(character, i);
			}
		}

		public void Simulate(float deltaTime, float unscaledTime)
		{
			Refresh();
		}

		private void Refresh()
		{
			for (int i = 0; i < weapons.Length; i++)
			{
				weapons[i].Refresh();
			}
		}
	}
}

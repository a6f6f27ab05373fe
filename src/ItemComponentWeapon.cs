/*
 * Builds a weapon item component from its config: it reads attack data, charge, heat, ammo and
 * burst settings once in the constructor, and then composes a stat description from those raw
 * values. Damage, Range, Cooldown and MaxChargeTime are recomputed on each read by passing the
 * base value through StatModifiersManager for the current player unit, so they need a
 * PlayerCharacter instance to exist. CreateBehaviour turns the nested behaviour config into a
 * runtime ChargingWeaponBehaviourBase.
 */
using System.Collections.Generic;
using System.Linq;
using Infrastructure;
using UnityEngine;
using static RalsaNo.GameConfig;
using static Infrastructure.TextUtils;
using static Infrastructure.Utils;
using Debug = UnityEngine.Debug;

namespace RalsaNo
{
	public class ItemComponentWeapon : TypeComponent
	{
		/// <summary>
		/// Unscaled charge time from config; callers should use MaxChargeTime, which applies the
		/// charge-speed modifier.
		/// </summary>
		protected float maxChargeTime;
		/// <summary>
		/// Looked up with GetByKeyWithNull, so this may hold null if no "dmg" modifier type is
		/// registered.
		/// </summary>
		protected StatModifierType dmgModifier;
		protected StatModifierType chargeSpeedModifier;

		public ItemType ItemType => (ItemType)TypeEntity.Type;
		public MapEntityComponentAttacker.ComponentConfigData AttackerData {get; protected set;}

		public HashSet<string> AttackTags => AttackerData.attackTags;
		public float Damage => StatModifiersManager.Instance.ApplyModifiers(AttackerData.damage, PlayerCharacter.Instance.PlayerUnit, dmgModifier, ItemType.ModifierSpecifiers);
		public HashSet<string> ModifierSpecifiers => ItemType.ModifierSpecifiers;
		public float DamageVariation => AttackerData.dmgVariation;
		public float Range => StatModifiersManager.Instance.ApplyModifiers(AttackerData.range, PlayerCharacter.Instance.PlayerUnit, "attackrange", ItemType.ModifierSpecifiers);
		public string ProjectilePrefab => AttackerData.projectilePrefab;
		public string ShootSoundEffect => AttackerData.shootSound;
		public string HitSoundEffect => AttackerData.hitSound;
		public Vector3 ProjectileOffset => AttackerData.projectilePosition;
		/// <summary>
		/// Attack rate is obtained by modifying a base of 1 and dividing the cooldown by it, e.g.
		/// cooldown 0.5 with a modified rate of 1.25 gives 0.4.
		/// </summary>
		public float Cooldown => AttackerData.cooldown / StatModifiersManager.Instance.ApplyModifiers(1, PlayerCharacter.Instance.PlayerUnit, "attackrate", ItemType.ModifierSpecifiers);
		public float AnimationTime => AttackerData.animTime;
		/// <summary>
		/// The divisor is clamped to at least 0.1, so the charge time can grow to at most ten times
		/// the base value.
		/// </summary>
		public float MaxChargeTime => maxChargeTime / Mathf.Max(0.1f, StatModifiersManager.Instance.ApplyModifiers(1, PlayerCharacter.Instance.PlayerUnit, chargeSpeedModifier, ItemType.ModifierSpecifiers));
		public ConfigEntity WeaponBehaviourConfig {get; protected set;}
		public float HeatPerAttack {get; protected set;}
		public bool IsAuto {get; protected set;}
		public bool IsPiercing {get; protected set;}
		public ItemType AmmoType {get; protected set;}
		public float AmmoPerShot {get; protected set;}
		public string WeaponPrefabName {get; protected set;}
		public int BurstCount {get; protected set;}
		public float BurstAngle {get; protected set;}

		public ItemComponentWeapon(GameComponentState state, TypeEntity entity, ConfigEntity componentConfig) : base(state, entity, componentConfig)
		{
			// Only logs; construction continues, and the ItemType cast is not reached until
			// ItemType is read.
			if (!(entity.Type is ItemType))
			{
				Debug.LogException(new LoggedException("ItemComponentWeapon did not receive a ItemType but " + entity.Type.GetType().Name));
			}

			AttackerData = new MapEntityComponentAttacker.ComponentConfigData(componentConfig);
			// "charge-time" and "behaviour" are read with GetValue rather than a default, so
			// unlike the keys below they are expected in the config.
			maxChargeTime = componentConfig.GetValue<float>("charge-time");
			WeaponBehaviourConfig = componentConfig.GetValue<ConfigEntity>("behaviour");
			HeatPerAttack = componentConfig.GetValueOrDefault("heat", 0f);
			IsAuto = componentConfig.GetValueOrDefault("auto", false);
			IsPiercing = componentConfig.GetValueOrDefault("piercing", false);

			AmmoType = componentConfig.GetValueOrDefault<ItemType>("ammo", null);
			AmmoPerShot = componentConfig.GetValueOrDefault("ammo-per-shot", 1f);
			WeaponPrefabName = componentConfig.GetValueOrDefault<string>("weapon-prefab", "~Default~");
			BurstCount = componentConfig.GetValueOrDefault<int>("burst-count", 1);
			BurstAngle = componentConfig.GetValueOrDefault<float>("burst-angle", 0);

			// Must run after every config field above is assigned, because the description reads
			// BurstCount, HeatPerAttack, IsAuto, AmmoType and IsPiercing.
			DescriptionText = GetDesctiprionText();
			dmgModifier = TypesManager.GetByKeyWithNull<StatModifierType>("dmg");
			chargeSpeedModifier = TypesManager.GetByKeyWithNull<StatModifierType>("charge-speed");
		}

		public ChargingWeaponBehaviourBase CreateBehaviour(PlayerCharacter playerCharacter, int weaponIndex)
		{
			// The concrete class is named by the behaviour config, and its constructor receives
			// this weapon, the player, the slot index and that config, in that order.
			return Utils.InstantiateByClass<ChargingWeaponBehaviourBase>(WeaponBehaviourConfig.GetValue<string>(ConfigConstants.PropertyClass), typeof(ChargingWeaponBehaviourBase), new object[]{this, playerCharacter, weaponIndex, WeaponBehaviourConfig});
		}

		private string AddComparisonIfNeeded(string str, float val, object existing)
		{
			if (existing == null)
			{
				return str;
			}

			float existingFloat = (float)existing;

			if (val >= existingFloat)
			{
				// The difference is shown with a leading sign, e.g. val 12 against 10 gives "
				// (+2)", and 8 against 10 gives " (-2)".
				return str + " (+" + (val - existingFloat).ToString("0.#") + ")";
			}
			else
			{
				return str + " (" + (val - existingFloat).ToString("0.#") + ")";
			}
		}

		private ItemComponentWeapon GetMatchingEquippedWeapon()
		{
			if(PlayerCharacter.Instance == null)
				return null;
			// Ranged items map to the ranged behaviour slot; every other equip slot falls back to
			// the melee slot.
			int slot = ItemType.EquipSlot == PlayerEquipment.WeaponsCategoryRanged ? PlayerEquipment.RangedWeaponBehaviourIndex : PlayerEquipment.MeleeWeaponBehaviourIndex;
			return PlayerCharacter.Instance.PlayerEquipment.ActiveWeapons[slot];
		}

		private string GetDesctiprionText()
		{
			MyStringBuilder stb = new MyStringBuilder();
			
			// The description uses unmodified config values, so it does not reflect the player's
			// stat modifiers.
			GameUtils.GetDamageMinMax(AttackerData.damage, AttackerData.dmgVariation, out float dmgMin, out float dmgMax);
			stb.AddTextNextLine(GetText("stats.range", AttackerData.range));
			stb.AddTextNextLine(GetText("stats.damage", $"{dmgMin.ToString("0.#")} - {dmgMax.ToString("0.#")}"));
			stb.AddTextNextLine(GetText("stats.attackrate", (1 / AttackerData.cooldown).ToString("0.#")));
			if(BurstCount > 1)
			{
				stb.AddTextNextLine(GetText("stats.burst-count", BurstCount));
				stb.AddTextNextLine(GetText("stats.burst-angle", BurstAngle));
			}
			if(HeatPerAttack > 0)
			{
				// E.g. heat 30 gives ceil(100/30) = 4 attacks per combo.
				int combosize = Mathf.CeilToInt(100/HeatPerAttack);
				float clearTime = GameConfig.OverheatClearTime+GameConfig.HeatNoUseBeforeDrop;
				float waitSinceLastShot = (combosize-1)*AttackerData.cooldown;
				// When the cooldown alone exceeds clearTime, the sustained figure reduces to one
				// attack per cooldown, the same as the no-heat formula.
				if(AttackerData.cooldown > clearTime)
				{
					combosize = 1;
					clearTime = 0;
					waitSinceLastShot = AttackerData.cooldown;
				}

				// E.g. damage 10, combo 4, burst 1, clearTime 2 and cooldown 0.5 give a wait of
				// 1.5, so 40 / 3.5 ≈ 11.4.
				float sustainableDps = AttackerData.damage*combosize * BurstCount / (clearTime+waitSinceLastShot);
				stb.AddTextNextLine(GetText("stats.combosize", combosize));
				stb.AddTextNextLine(GetText("stats.sustained-dps", sustainableDps.ToString("0.#")));
			}
			else
			{
				// E.g. damage 10, burst 3 and cooldown 0.5 give 60.
				stb.AddTextNextLine(GetText("stats.dps", (AttackerData.damage*BurstCount/AttackerData.cooldown).ToString("0.#")));
			}
			if(IsAuto)
			{
				stb.AddTextNextLine(GetText("stats.autoattack"));
			}
			if(AmmoType != null && AmmoPerShot > 0)
			{
				stb.AddTextNextLine(GetText("stats.ammo-type", AmmoType.Name));
				stb.AddTextNextLine(GetText("stats.ammo-per-shot", AmmoPerShot));
			}
			// Starts a new paragraph, separating the numeric stats from the trait lines that
			// follow.
			stb.AddTextNextParagraph("");
			if(IsPiercing)
			{
				stb.AddTextNextLine(GetText("stats.piercing"));
			}
			foreach(var kv in AttackerData.targetTypeDmgModifiers)
			{
				stb.AddTextNextLine(MapEntityComponentAttacker.GetTargetTypeModifierText(kv.Key, kv.Value));
			}

			return stb.ToString();
		}
	}
}

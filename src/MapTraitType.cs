/*
 * Loads a map trait from the "map-traits" config section: its icon, modifier set, spawn type,
 * level range and positive/negative flags. After loading, it rebuilds its description from the
 * loaded modifiers. It also works out which other traits it cancels by comparing stat modifiers
 * pairwise across all loaded traits, and caches that set on first access.
 */
using System.Collections.Generic;
using System.Linq;
using Infrastructure;
using UnityEngine;

namespace RalsaNo
{
	public class MapTraitType : TypeBase, IHasIcon
	{
		private HashSet<MapTraitType> _cancelsTraits;

		public ModifierSet Modifiers { get; protected set; }
		public Sprite Icon { get; protected set; }
		public MapSpawnType PoiType { get; protected set; }
		public RangeValue LevelRange { get; protected set; }
		public bool IsPositive { get; protected set; }
		public bool IsNegative { get; protected set; }
		/// <summary>
		/// The set is computed once, on first read, from every MapTraitType the TypesManager holds
		/// at that moment, so traits loaded afterwards never enter it.
		/// </summary>
		public HashSet<MapTraitType> CancelsTraits => _cancelsTraits ?? (_cancelsTraits = GetCancels());

		protected override string TypeConfigKey => "map-traits";

		public override void LoadFromConfig()
		{
			base.LoadFromConfig();

			Icon = Utils.GetSpriteWithFallback("Sprites/MapTraits", configEntity.GetValueOrDefault(ConfigConstants.PropertySprite, "maptrait_" + Key), "maptrait_missing", null, false);
			Modifiers = ModifierSet.CreateFromParentConfig(configEntity, "maptrait-" + Key);
			PoiType = configEntity.GetValueOrDefault<MapSpawnType>("poi");
			LevelRange = configEntity.GetValueOrDefault<RangeValue>("levels");
			IsPositive = configEntity.GetValueOrDefault<bool>("is-positive");
			IsNegative = configEntity.GetValueOrDefault<bool>("is-negative");
			// This has to run after Modifiers is set, because GetTraitDesc reads Modifiers and
			// starts from the Description value present before this assignment.
			Description = GetTraitDesc();
		}
		protected string GetTraitDesc()
		{
			MyStringBuilder stringBuilder = new MyStringBuilder();
			stringBuilder.AddTextNextParagraph(Description);
			if (Modifiers != null)
			{
				stringBuilder.AddTextNextParagraph(Modifiers.Desc);
				// Only the first ActiveAbilityType among the unlocks adds its full description,
				// and a null link anywhere in the unlock chain skips this step.
				var ability = Modifiers.Unlocks?.Unlocks?.Where(x => x is ActiveAbilityType).FirstOrDefault() as ActiveAbilityType;
				if (ability != null)
				{
					stringBuilder.AddTextNextParagraph(ability.FullDescription);
				}
			}
			return stringBuilder.ToString();
		}
		private HashSet<MapTraitType> GetCancels()
		{
			HashSet<MapTraitType> hashSet = new HashSet<MapTraitType>();
			foreach (MapTraitType otherTrait in TypesManager.Instance.GetAllEntities<MapTraitType>())
			{
				if (otherTrait != this && IsCancelsTrait(otherTrait))
				{
					hashSet.Add(otherTrait);
				}
			}
			return hashSet;
		}
		private bool IsCancelsTrait(MapTraitType mt)
		{
			if (mt.Modifiers == null || Modifiers == null)
			{
				return false;
			}
			foreach (StatModifierInstance statModifier in mt.Modifiers.StatModifiers)
			{
				foreach (StatModifierInstance statModifier2 in Modifiers.StatModifiers)
				{
					// An empty specifier on either side matches any specifier.
					bool specifiersMatch = string.IsNullOrEmpty(statModifier.specifier) || string.IsNullOrEmpty(statModifier2.specifier) || statModifier.specifier == statModifier2.specifier;
					// Two traits cancel when they change the same stat with opposite signs, and
					// zero counts as non-positive: +10 against -5 cancels, but 0 against -5 does
					// not.
					if (statModifier.stat == statModifier2.stat && specifiersMatch && (statModifier.value > 0f) != (statModifier2.value > 0f))
					{
						return true;
					}
				}
			}
			return false;
		}
	}
}

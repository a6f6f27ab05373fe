/*
 * Loads a player perk from the "perks" config section. It takes the level from the last character
 * of the key and uses the rest of the key for icon and name fallbacks. It reads modifiers, a
 * prerequisite perk, extra equipment slots and stat requirements, and the highest requirement
 * becomes the primary stat. GetRequirementsText checks the prerequisite and each requirement
 * against the player's current skills and returns colored status lines.
 */
using System.Collections.Generic;
using System.Linq;
using Infrastructure;
using UnityEngine;

namespace RalsaNo
{
	public class PlayerPerkType : UnlockRequiringType, IHasIcon, IHasLevelIcon
	{
		public ModifierSet Modifiers { get; protected set; }
		public PlayerPerkType Prereq { get; protected set; }
		public Dictionary<string, int> AddedEquipmentSlots { get; protected set; }
		public Dictionary<PlayerStatType, int> StatReqs { get; protected set; }
		public int Level { get; protected set; }
		public Sprite LevelIcon { get; protected set; }
		public PlayerStatType PrimaryStat { get; protected set; }
		public int PrimaryStatVal { get; protected set; }

		protected override string TypeConfigKey => "perks";

		public override void LoadFromConfig()
		{
			base.LoadFromConfig();
			// The last character is the level: key miner3 gives level 3 and base key miner, while
			// a non-digit last character gives level 0.
			var strippedKey = Key.Substring(0, Key.Length - 1);
			if (!int.TryParse(Key.Substring(Key.Length - 1), out var level))
			{
				level = 0;
			}
			Level = level;
			LevelIcon = GameUtils.GetLevelSprite(Level, 2);
			Icon = Utils.GetSprite("Sprites/Perks", configEntity.GetValueOrDefault(ConfigConstants.PropertySprite, "perk_" + Key), true);
			if (Icon == null)
			{
				// Falls back to the base key's sprite, so every level of a perk can share one
				// image.
				Icon = Utils.GetSpriteWithFallback("Sprites/Perks", "perk_" + strippedKey, "playerperk_missing", null, false);
			}
			Modifiers = ModifierSet.CreateFromParentConfig(configEntity, "playerperk-" + Key);
			Prereq = configEntity.GetValueOrDefault<PlayerPerkType>("prereq");
			AddedEquipmentSlots = configEntity.ParseDictionary<int>("equipment-slots");
			StatReqs = configEntity.ParseDictionarySpecificKey<PlayerStatType, int>("stat-reqs");
			IsRequiresUnlock = false;
			if (StatReqs.Count == 0)
			{
				Utils.LogException("Perk doesn't have stat req. Don't know where to show it.");
			}
			else
			{
				// The requirement with the highest value becomes primary, so {A: 3, B: 5} gives B
				// with 5; with no requirements, both fields keep their defaults.
				var primStat = StatReqs.OrderByDescending(x => x.Value).FirstOrDefault();
				PrimaryStat = primStat.Key;
				PrimaryStatVal = primStat.Value;
			}
			var titleKey = configEntity.GetValueOrDefault("name", $"{TypeConfigKey}.{Key}");
			var baseTitleKey = $"{TypeConfigKey}.{strippedKey}";
			// Uses the perk's own name if one exists, otherwise the base perk name formatted with
			// the level, otherwise the raw Key.
			Name = titleKey.HasName() ? titleKey.GetName() :
				(baseTitleKey.HasName() ? "perks.level-format".GetText(baseTitleKey.GetName(), level) : Key);
			Description = GetSkillDesc();
		}

		public string GetRequirementsText()
		{
			MyStringBuilder stringBuilder = new MyStringBuilder();
			stringBuilder.AddTextNextParagraph("");
			if (Prereq != null)
			{
				var owned = PlayerCharacter.Instance.SkillsManager.IsPerkOwned(Prereq);
				var colorStr = owned ? "#7DE286" : "#E27D7F";
				var ammountStr = ("general." + (owned ? "owned" : "missing")).GetText();
				stringBuilder.AddTextNextLine($"{Prereq.Name}: " + GetColorStr(colorStr, ammountStr));
			}
			foreach (var statReq in StatReqs)
			{
				var curVal = PlayerCharacter.Instance.SkillsManager.GetStat(statReq.Key);
				// A stat counts as met once the current value reaches the required one, and it is
				// shown as current / required, for example 4 / 5 in the unmet color.
				var colorStr = curVal >= statReq.Value ? "#7DE286" : "#E27D7F";
				var ammountStr = $"{curVal} / {statReq.Value}";
				stringBuilder.AddTextNextLine($"{statReq.Key.Name}: " + GetColorStr(colorStr, ammountStr));
			}
			return stringBuilder.ToString();
		}
		protected string GetColorStr(string colorStr, string str)
		{
			// An empty color leaves the text unwrapped; any other color wraps it in a rich-text
			// color tag.
			var start = string.IsNullOrEmpty(colorStr) ? "" : $"<color={colorStr}>";
			var end = string.IsNullOrEmpty(colorStr) ? "" : "</color>";
			return $"{start}{str}{end}";
		}
		protected string GetSkillDesc()
		{
			MyStringBuilder stringBuilder = new MyStringBuilder();
			stringBuilder.AddTextNextParagraph(Description);
			stringBuilder.AddTextNextParagraph("");
			if (Modifiers != null)
			{
				stringBuilder.AddTextNextParagraph(Modifiers.Desc);
				var ability = Modifiers.Unlocks?.Unlocks?.Where(x => x is ActiveAbilityType).FirstOrDefault() as ActiveAbilityType;
				if (ability != null)
				{
					stringBuilder.AddTextNextParagraph(ability.FullDescription);
				}
			}
			return stringBuilder.ToString();
		}
	}
}

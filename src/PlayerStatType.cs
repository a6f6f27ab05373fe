/*
 * Loads a player stat from the "playerstats" config section with its icon, per-level modifiers and
 * maximum value, which defaults to 10. It builds a description that lists what each level grants.
 * It can also list the perks whose primary stat is this one.
 */
using System.Collections.Generic;
using System.Linq;
using Infrastructure;
using UnityEngine;

namespace RalsaNo
{
	public class PlayerStatType : TypeBase, IHasIcon
	{
		protected List<PlayerPerkType> relatedPerks;

		public Sprite Icon { get; private set; }
		public ModifierSet ModifiersPerLevel { get; protected set; }
		public int MaxValue { get; protected set; }

		protected override string TypeConfigKey => "playerstats";

		public override void LoadFromConfig()
		{
			base.LoadFromConfig();
			Icon = Utils.GetSprite("Sprites/Perks", configEntity.GetValueOrDefault(ConfigConstants.PropertySprite, "playerstat_" + Key), false);
			ModifiersPerLevel = ModifierSet.CreateFromParentConfig(configEntity, "playerstat-" + Key);
			MaxValue = configEntity.GetValueOrDefault("max-value", 10);
			Description = GetSkillDesc();
		}
		protected string GetSkillDesc()
		{
			MyStringBuilder stringBuilder = new MyStringBuilder();
			stringBuilder.AddTextNextParagraph(Description);
			stringBuilder.AddTextNextParagraph("windows.skills.per-level".GetText());
			if (ModifiersPerLevel != null)
			{
				stringBuilder.AddTextNextLine(ModifiersPerLevel.Desc);
			}
			return stringBuilder.ToString();
		}
		public IEnumerable<PlayerPerkType> GetRelatedPerks()
		{
			// The list is cached on the first call from the perks loaded at that time and sorted
			// by ascending PrimaryStatVal.
			return relatedPerks ?? (relatedPerks = TypesManager.Instance.GetAllEntities<PlayerPerkType>().Where(x => x.PrimaryStat == this).OrderBy(x => x.PrimaryStatVal).ToList());
		}
	}
}

/*
 * Loads a permanent modifier from the "permanent-modifiers" config section. It derives what the UI
 * shows for it: a list of icon-and-text slabs, an icon and a name. The slabs come from the
 * modifier set's visible unlocks plus one bonus slab for its description, and the icon and name
 * fall back to those unlocks when the config gives none.
 */
using System.Collections.Generic;
using System.Linq;
using Infrastructure;
using UnityEngine;

namespace RalsaNo
{
	public class PermanentModifierType : TypeBase
	{
		public virtual Sprite Icon { get; protected set; }
		public ModifierSet Modifiers { get; protected set; }
		public MyContainer<IIconTextSlabData> UnlockIcons { get; protected set; }

		protected override string TypeConfigKey => "permanent-modifiers";

		public override void LoadFromConfig()
		{
			base.LoadFromConfig();
			Modifiers = ModifierSet.CreateFromParentConfig(configEntity, "perm-mod-" + Key);
			UnlockIcons = new MyContainer<IIconTextSlabData>();
			// Holds the name of the first unlock with ShowUnlock set, which the name fallback uses
			// later.
			string unlockName = null;
			if (Modifiers?.Unlocks?.Unlocks != null)
			{
				Modifiers.Unlocks.Unlocks.Where(x => x.ShowUnlock).Iterate(x =>
				{
					if (unlockName == null)
					{
						unlockName = x.Name;
					}
					UnlockIcons.Add((IIconTextSlabData)x);
				});
			}
			if (!string.IsNullOrEmpty(Modifiers?.Desc))
			{
				UnlockIcons.Add(new IconTextSlabData(Utils.GetSprite("Sprites/Ui", "unlock_bonus"), "bonuses", "general.unlock-bonuses".GetText(), Modifiers.Desc));
			}

			Icon = Utils.GetSprite("Sprites/Unlocks", configEntity.GetValueOrDefault(ConfigConstants.PropertySprite, "perm-mod_" + Key), true);
			if (Icon == null)
			{
				// When there is no sprite of its own, the icon is taken from the first slab, which
				// is the first shown unlock if one exists.
				Icon = ((IHasIcon)UnlockIcons.FirstOrDefault())?.Icon;
			}

			var titleKey = configEntity.GetValueOrDefault(ConfigConstants.PropertyName, "permanent-modifiers");
			// The name is the configured key's text if it exists, otherwise a blueprint name built
			// from the first unlock, then passive income, then global storage, and finally Key
			// with a warning.
			Name = titleKey.HasKey() ? titleKey.GetText() : GetNameFromUnlock(unlockName);
			if(Name == null)
			{
				Debug.LogWarning($"Can't find name for permanent modifier: {Key}");
				Name = Key;
			}
		}

		private string GetNameFromUnlock(string unlockName)
		{
			if (unlockName == null)
			{
				if (Modifiers.PassiveIncome != null && Modifiers.PassiveIncome.values.Count > 0)
				{
					return "general.passive-income-format".GetText(Modifiers.PassiveIncome.values.First().Key.Name);
				}
				if (Modifiers.GlobalCapacityChange != null && Modifiers.GlobalCapacityChange.TypesCount > 0)
				{
					return "general.global-storage-format".GetText(Modifiers.GlobalCapacityChange.First().ItemType.Name);
				}
				return null;
			}
			else
			{
				return "general.blueprint-format".GetText(unlockName);
			}
		}
	}
}

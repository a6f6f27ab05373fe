/*
 * Describes an item that applies effects while equipped. The constructor parses a modifier set
 * under an 'item-' plus item key prefix and a set of status effect types. The description is the
 * modifier text followed by one line per status effect.
 */
using System;
using UnityEngine;
using Infrastructure;

namespace RalsaNo
{
	public class ItemComponentEquipEffect : TypeComponent
	{
		public ItemType ItemType => (ItemType)(this.TypeEntity.Type);

		public ModifierSet Modifiers { get; protected set; }
		public System.Collections.Generic.HashSet<StatusEffectType> StatusEffects { get; protected set; }

		public ItemComponentEquipEffect(GameComponentState state, TypeEntity entity, ConfigEntity componentConfig) : base(state, entity, componentConfig)
		{
			if (!(entity.Type is ItemType))
				Debug.LogException(new LoggedException("ItemComponentEquipEffect did not receive a ItemType but " + entity.Type.GetType().Name));

			this.Modifiers = ModifierSet.CreateFromParentConfig(componentConfig, "item-" + this.ItemType.Key, true);
			this.StatusEffects = ConfigUtils.ParseSetType<StatusEffectType>(componentConfig, "status-effects", false);

			this.DescriptionText = GetDesctiprionText();
		}

		public ModifierSet GetModifiersWithAddedPrefix(string prefix)
		{
			return ModifierSet.CopyWithAddedPrefix(this.Modifiers, prefix);
		}

		private string GetDesctiprionText()
		{
			MyStringBuilder desc = new MyStringBuilder();
			if (this.Modifiers != null)
				desc.AddTextNextParagraph(this.Modifiers.Desc);

			// Each status effect adds its full description on its own line, after the modifier
			// paragraph.
			foreach (var effect in StatusEffects)
			{
				desc.AddTextNextLine(effect.FullDescription);
			}

			return desc.ToString();
		}
	}
}

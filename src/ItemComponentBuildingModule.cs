/*
 * Describes an item that installs as a building module. The constructor parses a modifier set from
 * its config under an 'item-' plus item key prefix and reads whether only one may be installed. It
 * then composes the description from the modifier text, the equip slot name and the single-module
 * note.
 */
using System;
using UnityEngine;
using Infrastructure;

namespace RalsaNo
{
	public class ItemComponentBuildingModule : TypeComponent
	{
		public ItemType ItemType => (ItemType)(this.TypeEntity.Type);

		public ModifierSet Modifiers { get; protected set; }
		public bool IsSingle { get; protected set; }

		public ItemComponentBuildingModule(GameComponentState state, TypeEntity entity, ConfigEntity componentConfig) : base(state, entity, componentConfig)
		{
			if (!(entity.Type is ItemType))
				Debug.LogException(new LoggedException("ItemComponentBuildingModule did not receive a ItemType but " + entity.Type.GetType().Name));

			this.Modifiers = ModifierSet.CreateFromParentConfig(componentConfig, "item-" + this.ItemType.Key, true);
			// Defaults to true when 'is-single' is absent.
			this.IsSingle = componentConfig.GetValueOrDefault<bool>("is-single", true);

			this.DescriptionText = GetDesctiprionText();
		}

		public ModifierSet GetModifiersWithAddedPrefix(string prefix)
		{
			return ModifierSet.CopyWithAddedPrefix(this.Modifiers, prefix);
		}

		private string GetDesctiprionText()
		{
			MyStringBuilder desc = new MyStringBuilder();
			// When Modifiers is null, the description holds only the slot line and, for single
			// modules, the single-module line.
			if (this.Modifiers != null)
				desc.AddTextNextParagraph(this.Modifiers.Desc);

			desc.AddTextNextParagraph(TextUtils.GetText("general.installed-at", ItemType.EquipSlotName));

			if (this.IsSingle)
				desc.AddTextNextLine(TextUtils.GetText("general.is-single-module"));

			return desc.ToString();
		}
	}
}

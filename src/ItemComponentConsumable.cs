/*
 * Describes a consumable item. The constructor reads an optional active ability, an optional
 * permanent modifier and three usage flags, then builds the description once from them.
 * GetDisplayBuilderData adds an unlocks section to the base display widgets when the permanent
 * modifier carries unlock icons.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using Infrastructure;

namespace RalsaNo
{
	public class ItemComponentConsumable : TypeComponent
	{
		public ItemType ItemType => (ItemType)(this.TypeEntity.Type);

		public ActiveAbilityType Ability { get; protected set; }
		public PermanentModifierType PermanentModifier { get; protected set; }

		public bool IsQuickBar { get; protected set; }
		public bool IsRightClick { get; protected set; }
		public bool IsAutoUse { get; protected set; }


		public ItemComponentConsumable(GameComponentState state, TypeEntity entity, ConfigEntity componentConfig) : base(state, entity, componentConfig)
		{
			if (!(entity.Type is ItemType))
				Debug.LogException(new LoggedException("ItemComponentWeapon did not receive a ItemType but " + entity.Type.GetType().Name));

			this.Ability = componentConfig.GetValueOrDefault<ActiveAbilityType>("ability", null);
			this.PermanentModifier = componentConfig.GetValueOrDefault<PermanentModifierType>("permanent-modifier", null);

			// Quick-bar and right-click use default to on and auto-use defaults to off when their
			// keys are absent.
			this.IsQuickBar = componentConfig.GetValueOrDefault<bool>("quick-bar", true);
			this.IsRightClick = componentConfig.GetValueOrDefault<bool>("right-click", true);
			this.IsAutoUse = componentConfig.GetValueOrDefault<bool>("auto-use", false);

			this.DescriptionText = GetDesctiprionText();
		}

		private string GetDesctiprionText()
		{
			MyStringBuilder desc = new MyStringBuilder();

			// Auto-use items are labelled as immediate and all others as consumables; the ability
			// and modifier texts follow only when present.
			if (this.IsAutoUse)
				desc.AddTextNextParagraph(TextUtils.GetText("items.immediate"));
			else
				desc.AddTextNextParagraph(TextUtils.GetText("items.consumable"));

			if (Ability != null)
				desc.AddTextNextLine(Ability.FullDescription);

			if (PermanentModifier != null)
				desc.AddTextNextParagraph(PermanentModifier.Modifiers.Desc);

			return desc.ToString();
		}

		public override System.Collections.Generic.List<DisplayBuilderWidgetData> GetDisplayBuilderData()
		{
			// The base list may be null; a list is created here only when there are unlock icons
			// to add, so null can still be returned.
			List<DisplayBuilderWidgetData> results = base.GetDisplayBuilderData();

			if (this.PermanentModifier != null && this.PermanentModifier.UnlockIcons.Count > 0)
			{
				if (results == null)
					results = new List<DisplayBuilderWidgetData>();

				results.AddSubtitle(TextUtils.GetText("general.unlocks"));
				results.AddIconTextSlabList(this.PermanentModifier.UnlockIcons);
			}

			return results;
		}
	}
}

/*
 * Keeps an item type's armor config and builds its description from it. The config is read as
 * health component settings, and the description shows the resulting maximum health.
 */
using System;
using UnityEngine;
using Infrastructure;

namespace RalsaNo
{
	public class ItemComponentArmor : TypeComponent
	{
		public ItemType ItemType => (ItemType)(this.TypeEntity.Type);

		public ConfigEntity ArmorConfig { get; protected set; }

		public ItemComponentArmor(GameComponentState state, TypeEntity entity, ConfigEntity componentConfig) : base(state, entity, componentConfig)
		{
			if (!(entity.Type is ItemType))
				Debug.LogException(new LoggedException("ItemComponentArmor did not receive a ItemType but " + entity.Type.GetType().Name));

			this.ArmorConfig = componentConfig;
			this.DescriptionText = GetDesctiprionText();
		}

		private string GetDesctiprionText()
		{
			// The armor config is read in the health component's config layout; maximum health is
			// printed with no decimals, so 125.4 shows as 125.
			MapEntityComponentHealth.ComponentConfigData config = new MapEntityComponentHealth.ComponentConfigData(ArmorConfig);

			MyStringBuilder desc = new MyStringBuilder();
			desc.AddTextNextLine(TextUtils.GetText("stats.maxhealth", config.maxHealth.ToString("0")));

			return desc.ToString();
		}
	}
}

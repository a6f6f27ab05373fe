/*
 * Works out what an item yields when scrapped, the first time ScrapValue is read, and caches the
 * result. An explicit 'scrap-value' inventory takes precedence. Otherwise a positive
 * 'craft-multiplier' scales the matching crafting recipe's costs per crafted item and adds the
 * scrap value of any item that recipe upgrades. Failing both, an empty inventory is returned.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using Infrastructure;

namespace RalsaNo
{
	public class ItemComponentScrappable : TypeComponent
	{
		ConfigEntity config;
		Inventory _scrapValue;

		public ItemType ItemType => (ItemType)(this.TypeEntity.Type);

		public Inventory ScrapValue
		{
			// Computed on the first read; an empty result is still a non-null inventory, so it is
			// cached too.
			get { return this._scrapValue ?? (this._scrapValue = CalculateScrapValue(this.config)); }
		}

		public ItemComponentScrappable(GameComponentState state, TypeEntity entity, ConfigEntity componentConfig) : base(state, entity, componentConfig)
		{
			if (!(entity.Type is ItemType))
				Debug.LogException(new LoggedException("ItemComponentScrappable did not receive a ItemType but " + entity.Type.GetType().Name));

			this.config = componentConfig;
		}

		private Inventory CalculateScrapValue(ConfigEntity config)
		{
			if (config.HasPath("scrap-value"))
			{
				return GameUtils.ParseInventory(config, "scrap-value");
			}

			float craftMul = config.GetValueOrDefault<float>("craft-multiplier", 0.0f);
			if (craftMul > 0.0f)
			{
				return GetCraftCostsMul(craftMul);
			}

			// else return default
			return new Inventory();
		}

		private Inventory GetCraftCostsMul(float mul)
		{
			// Recipes are looked up by the item key, then by the key prefixed with 'store-', then
			// as the first recipe flagged for scrap value that crafts this item type.
			CraftingType foundCraftingTpe = TypesManager.Instance.HasEntity<CraftingType>(this.ItemType.Key) ? TypesManager.GetByKeyWithNull<CraftingType>(this.ItemType.Key) : null;
			if (foundCraftingTpe == null)
			{
				foundCraftingTpe = TypesManager.Instance.HasEntity<CraftingType>("store-" + this.ItemType.Key) ? TypesManager.GetByKeyWithNull<CraftingType>("store-" + this.ItemType.Key) : null;
			}

			if (foundCraftingTpe == null)
			{
				foundCraftingTpe = TypesManager.Instance.GetAllEntities<CraftingType>().Where(x => x.UseForScrapValue && x.CraftedItem.ItemType == this.ItemType).FirstOrDefault();
			}

			if (foundCraftingTpe != null)
			{
				Inventory invCosts = foundCraftingTpe.Costs.MakeCopy();
				// Costs are scaled per crafted item: a recipe making 2 items with a multiplier of
				// 0.5 scales every cost by 0.5 / 2 = 0.25.
				invCosts.Multiply(mul / foundCraftingTpe.CraftedItem.Amount, null);

				if (foundCraftingTpe.UpgradedItem != null)
				{
					Inventory upgradedObjVal = ScrapManager.Instance.GetScrapValue(foundCraftingTpe.UpgradedItem);
					if (upgradedObjVal != null)
					{
						invCosts.AddInventory(upgradedObjVal);
					}
				}

				return invCosts;
			}

			return new Inventory();
		}
	}
}

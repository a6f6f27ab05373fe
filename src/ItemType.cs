/*
 * Holds one item definition loaded from the "items" config section: its icon, level, equip slot,
 * flags and the description text that is extended at load time. LoadFromConfig derives the level
 * and a base key from the item key, picks or builds the icon, and appends global and flight notes
 * to the description. The hover builders feed display widgets. For gamepedia views they scan every
 * production, construction, crafting and map-spawn type held by the TypesManager to list where the
 * item is used, where it comes from and in which biomes it appears. Biome data and the building
 * module are computed once and then cached on the instance.
 */
using Infrastructure;
using System.Collections.Generic;
using UnityEngine;
using System.Linq;
using System;

namespace RalsaNo
{
	[System.Serializable]
	public class ItemType : Infrastructure.TypeBase, Infrastructure.IHasIcon, Infrastructure.IHasLevelIcon, IGamepediaEntry, Infrastructure.IIdentifiable
	{
		/// <summary>
		/// Cache for the BuildingModule getter, with a separate flag so that a missing component
		/// (null) is also cached and not looked up again.
		/// </summary>
		private ItemComponentBuildingModule _buildingModule;
		private bool _buildingModuleSet;

		/// <summary>
		/// Biome to lowest spawn level at which this item's resource appears, built on first use by
		/// PopulateBiomeAppearances and kept afterwards.
		/// </summary>
		private Dictionary<BiomeType, int> biomeAppearances;

		protected override string TypeConfigKey { get { return "items"; } }

		public Sprite Icon { get; private set; }
		public bool IsGlobal { get; private set; }
		public string EquipSlot { get; private set; }
		/// <summary>
		/// A slot starting with "objtype-" names a map object type, matching the "objtype-" + Key
		/// specifier that MapEntityType adds, so its display name comes from that map object's name
		/// text; other slots use the character slot-type text, and no slot gives an empty string.
		/// </summary>
		public string EquipSlotName
		{
			get
			{
				if (!string.IsNullOrEmpty(this.EquipSlot))
				{
					// The rest after the prefix is the map object id placed into
					// "mapobjects.{0}.name".
					if (this.EquipSlot.StartsWith("objtype-"))
					{
						return Infrastructure.TextUtils.GetTextFromKeyAndId("mapobjects.{0}.name", this.EquipSlot.Substring("objtype-".Length));
					}
					return Infrastructure.TextUtils.GetText("character.slot-type." + this.EquipSlot);
				}
				return "";
			}
		}
		public bool CanCart { get; private set; }
		public bool CanTrack { get; private set; }
		public HashSet<string> ModifierSpecifiers { get; protected set; }
		public bool DestroyedOnFlight { get; protected set; }
		public virtual bool ShowInGamepedia { get; protected set; }
		public virtual bool ShowAsNewInGamepedia { get; protected set; }
		public virtual bool IsSingle { get; protected set; }
		public HashSet<string> ExpeditionPrereq{ get; protected set; }
		public int Level { get; protected set; }
		public Sprite LevelIcon { get; protected set; }
		public string CartPrefab { get; private set; }

		public ItemComponentBuildingModule BuildingModule
		{
			get
			{

				// Look-up runs once per instance; later calls return the cached value even if it
				// is null.
				if(!this._buildingModuleSet)
				{
					this._buildingModule = this.TypeComponents.GetComponentOfType<ItemComponentBuildingModule>();
					this._buildingModuleSet = true;
				}
				return this._buildingModule;
			}
		}

		public override void LoadFromConfig()
		{
			this.EquipSlot = this.configEntity.GetValueOrDefault<string>("equipslot", null);
			this.ModifierSpecifiers = Infrastructure.ConfigUtils.ParseSet(this.configEntity, "modifier-specifiers");
			base.LoadFromConfig();
			// The key's last character is read as the level: "sword3" gives baseKey "sword" and
			// level 3, and "sword-super" fails the parse, ends in "-super" and gives baseKey
			// "sword" and level 6; otherwise the level is 0.
			string baseKey = this.Key.Substring(0, this.Key.Length - 1);
			int lvl;
			if (!int.TryParse(this.Key.Substring(this.Key.Length - 1), out lvl))
			{
				if (this.Key.EndsWith("-super"))
				{
					baseKey = this.Key.Substring(0, this.Key.Length - "-super".Length);
					lvl = 6;
				}
				else
				{
					lvl = 0;
				}
			}
			this.Level = lvl;
			// With "passive-income-icon" set, the icon is built from the first item that the
			// consumable's permanent modifier gives as positive passive income, overlaid with a
			// marker sprite; if no such item is found, the flag is cleared so the normal sprite
			// path below runs instead.
			bool iconPassive = this.configEntity.GetValueOrDefault<bool>("passive-income-icon", false);
			if (iconPassive)
			{
				ItemType passiveType = this.TypeComponents.GetComponentOfType<ItemComponentConsumable>().PermanentModifier?.Modifiers?.PassiveIncome?.values?.Where(x => x.Value > 0f)?.FirstOrDefault().Key;
				if (passiveType != null)
				{
					Sprite markerIcon = Infrastructure.Utils.GetSprite("Sprites/Items/passive-income-marker", false);
					this.Icon = Infrastructure.Utils.CombineSprites(passiveType.Icon, markerIcon);
				}
				else
					iconPassive = false;
			}
			if(!iconPassive)
			{
				// The sprite name comes from config, or "item_" + Key by default; if that finds
				// nothing, "item_" + baseKey is tried, then the missing-image sprite.
				this.Icon = Infrastructure.Utils.GetSprite("Sprites/Items", this.configEntity.GetValueOrDefault<string>(ConfigConstants.PropertySprite, "item_" + this.Key), true);
				if (this.Icon == null)
				{
					this.Icon = Infrastructure.Utils.GetSpriteWithFallback("Sprites/Items", "item_" + baseKey, "item_missingimage", null, false);
				}
			}

			this.IsGlobal = this.configEntity.GetValueOrDefault<bool>("global", false);
			this.CanCart = this.configEntity.GetValueOrDefault<bool>("cancart", true);
			this.CanTrack = this.configEntity.GetValueOrDefault<bool>("can-track", false);
			this.CartPrefab = this.configEntity.GetValueOrDefault<string>("cartprefab", null);
			this.ExpeditionPrereq = Infrastructure.ConfigUtils.ParseSet(this.configEntity, "prereqs");
			this.DestroyedOnFlight = this.configEntity.GetValueOrDefault<bool>("cant-fly", false);
			this.IsSingle = this.configEntity.GetValueOrDefault<bool>("is-single", false);
			this.ShowInGamepedia = this.configEntity.GetValueOrDefault<bool>("show-gamepedia", false);
			this.ShowAsNewInGamepedia = this.configEntity.GetValueOrDefault<bool>("show-new", true);
			// The level sprite comes from the derived Level; only a passive-income icon with no
			// level sprite and the "cant-fly" flag gets the no-fly marker in its place.
			this.LevelIcon = GameUtils.GetLevelSprite(this.Level, 2);
			if (iconPassive && this.LevelIcon == null && this.DestroyedOnFlight)
				this.LevelIcon = Infrastructure.Utils.GetSprite("Sprites/Items", "icon-nofly", false);

			// The loaded description is rebuilt here with extra paragraphs for global and heavy
			// (cant-fly) items, so Description already includes these notes when it is read later.
			Infrastructure.MyStringBuilder description = new Infrastructure.MyStringBuilder();

			description.AddText(this.Description);
			if (this.IsGlobal)
			{
				description.AddTextNextParagraph(Infrastructure.TextUtils.GetText("items.global"));
			}
			if(this.DestroyedOnFlight)
			{
				description.AddTextNextParagraph(Infrastructure.TextUtils.GetText("items.heavy"));
			}

			this.Description = description.ToString();

			// A Name equal to the Key means no name text was found; the name of the consumable's
			// permanent modifier is then used if it has unlock icons, otherwise an error is logged
			// unless the key starts with "debug".
			if (this.Name == this.Key)
			{
				ItemComponentConsumable consumable = this.TypeComponents.GetComponentOfType<ItemComponentConsumable>();
				if (consumable == null || consumable.PermanentModifier == null || consumable.PermanentModifier.UnlockIcons.Count == 0)
				{
					if (!this.Key.StartsWith("debug"))
						Debug.LogError("Can't find name for item: " + this.Key);
				}
				else
				{
					this.Name = consumable.PermanentModifier.Name;
				}
			}

		}

		public bool IsEquipableInSlot(string slotType)
		{
			// Exact string comparison, so an item without a slot matches only a null slotType.
			return this.EquipSlot == slotType;
		}

		public void DoDisplay(DisplayBuilderScript displayBuilder)
		{
			displayBuilder.Initialize(GetComplexHover(true, false));
		}

		/// <summary>
		/// Wraps the base hover text as a paragraph through the string builder.
		/// </summary>
		public override string GenerateHoverText(string extras = null)
		{
			Infrastructure.MyStringBuilder stringBuilder = new Infrastructure.MyStringBuilder();
			stringBuilder.AddTextNextParagraph(base.GenerateHoverText(extras));
			return stringBuilder.ToString();

		}

		/// <summary>
		/// Crafting views show the description, the category list and all component widgets; other
		/// views show the icon with FullDescription at 80 by 80. Gamepedia views then append
		/// used-in, biome and obtained-through sections in that order, each only when it has
		/// entries.
		/// </summary>
		public List<Infrastructure.DisplayBuilderWidgetData> GetComplexHover(bool isGamepedia, bool isCrafting)
		{
			List<Infrastructure.DisplayBuilderWidgetData> hoverData = new List<Infrastructure.DisplayBuilderWidgetData>();
			hoverData.AddTitle(this.Name);
			if(isCrafting)
			{
				hoverData.AddText(this.Description);
				// Specifier texts that come back empty are dropped before the list is joined with
				// commas.
				if (this.ModifierSpecifiers != null && this.ModifierSpecifiers.Count > 0)
					hoverData.AddText(Infrastructure.TextUtils.GetText("general.categories") + " " + this.ModifierSpecifiers.Select(x => GameUtils.GetSpecifierText(x, true)).Where(x => !string.IsNullOrEmpty(x)).JoinString(", "));
				hoverData.AddRange(GetAllComponentsDisplayBuilderData());
			}
			else
			{
				hoverData.AddIconAndDesc(Icon, FullDescription, Vector2.one*80, true);
			}

			if(isGamepedia)
			{
				AddUsedIn(hoverData);
				AddRawResourceBiomes(hoverData);
				AddObtainedThrough(hoverData);
			}

			return hoverData;
		}

		/// <summary>
		/// Builds the description paragraph, the category line when specifiers exist, and the
		/// component descriptions; the non-crafting hover uses this through FullDescription.
		/// </summary>
		public override string GenerateFullDescription()
		{
			Infrastructure.MyStringBuilder stringBuilder = new Infrastructure.MyStringBuilder();

			stringBuilder.AddTextNextParagraph(Description);
			if (this.ModifierSpecifiers != null && this.ModifierSpecifiers.Count > 0)
				stringBuilder.AddTextNextParagraph(Infrastructure.TextUtils.GetText("general.categories") + " " + this.ModifierSpecifiers.Select(x => GameUtils.GetSpecifierText(x, true)).Where(x => !string.IsNullOrEmpty(x)).JoinString(", "));
			stringBuilder.AddTextNextParagraph(GetAllComponentsDescriptions());

			return stringBuilder.ToString();
		}

		/// <summary>
		/// Collects every unlocked production, construction and crafting type whose costs include
		/// this item. Production costs are checked by key presence and the other two by a count
		/// above zero.
		/// </summary>
		private void AddUsedIn(List<Infrastructure.DisplayBuilderWidgetData> hoverData)
		{
			MyContainer<IIconTextSlabData> usage = new MyContainer<IIconTextSlabData>();
			foreach (var item in Infrastructure.TypesManager.Instance.GetAllEntities<ProductionType>())
			{
				if (item.IsUnlocked && item.Costs.values.ContainsKey(this))
				{
					usage.Add(item);
				}
			}

			foreach (var item in Infrastructure.TypesManager.Instance.GetAllEntities<ConstructionType>())
			{
				if (item.IsUnlocked && item.Costs.GetItemCount(this) > 0)
				{
					usage.Add(item);
				}
			}

			foreach (var item in Infrastructure.TypesManager.Instance.GetAllEntities<CraftingType>())
			{
				if (item.IsUnlocked && item.Costs.GetItemCount(this) > 0)
				{
					usage.Add(item);
				}
			}


			// The section, with two separators and a subtitle, is added only when at least one
			// user was found.
			if (usage.Count > 0)
			{
				hoverData.AddSeparator();
				hoverData.AddSeparator();
				hoverData.AddSubtitle(Infrastructure.TextUtils.GetText("general.used-in"));
				hoverData.AddIconTextSlabList(usage);
			}
		}

		/// <summary>
		/// Sources are unlocked productions that list this item among their outputs and unlocked
		/// crafting types whose crafted item is this one.
		/// </summary>
		private void AddObtainedThrough(List<Infrastructure.DisplayBuilderWidgetData> hoverData)
		{
			MyContainer<IIconTextSlabData> obtain = new MyContainer<IIconTextSlabData>();
			foreach (var item in Infrastructure.TypesManager.Instance.GetAllEntities<ProductionType>())
			{
				if (item.IsUnlocked && item.ProducedItems.values.ContainsKey(this))
				{
					obtain.Add(item);
				}
			}

			foreach (var item in Infrastructure.TypesManager.Instance.GetAllEntities<CraftingType>())
			{
				if (item.IsUnlocked && item.CraftedItem == this)
				{
					obtain.Add(item);
				}
			}

			if (obtain.Count > 0)
			{
				hoverData.AddSeparator();
				hoverData.AddSeparator();
				hoverData.AddSubtitle(Infrastructure.TextUtils.GetText("general.obtained-through"));
				hoverData.AddIconTextSlabList(obtain);
			}
		}
		
		/// <summary>
		/// Biome data is filled on the first call; an item with no spawns leaves an empty
		/// dictionary, so no section is shown and the scan is not repeated.
		/// </summary>
		private void AddRawResourceBiomes(List<Infrastructure.DisplayBuilderWidgetData> hoverData)
		{
			if (biomeAppearances == null)
			{
				PopulateBiomeAppearances();
			}

			if (biomeAppearances.Count > 0)
			{
				hoverData.AddSeparator();
				hoverData.AddSeparator();
				hoverData.AddSubtitle(Infrastructure.TextUtils.GetText("general.appears-in-biome"));
				foreach (var x in biomeAppearances)
				{
					hoverData.AddText(x.Key.Name + " | " + Infrastructure.TextUtils.GetText("general.difficulty") + ": " + x.Value);
				}
			}
		}

		/// <summary>
		/// For each map spawn whose resource is this item, walks every valid destination biome's
		/// per-level spawn nodes and keeps, per biome, the smallest rounded node key that lists
		/// this spawn. Nodes at 2.4 and 5 give 2, and a key of 0 is raised to 1.
		/// </summary>
		private void PopulateBiomeAppearances()
		{
			biomeAppearances = new Dictionary<BiomeType, int>();

			foreach (MapSpawnType spawn in Infrastructure.TypesManager.Instance.GetAllEntities<MapSpawnType>())
			{
				if (spawn.ResourceItem == this)
				{
					foreach (BiomeType biome in Infrastructure.TypesManager.Instance.GetAllEntities<BiomeType>())
					{
						if (biome.IsValidDestination)
						{
							foreach (var spawnNode in biome.ResourceSpawnDefsPerLevel.GetAllNodes())
							{
								if (spawnNode.val.amountLevelPerResource.ContainsKey(spawn))
								{
									// A biome not yet stored counts as int.MaxValue, so the first
									// matching node sets its level.
									int biomeLv = Mathf.Min(biomeAppearances.GetOrDefault(biome, int.MaxValue), Mathf.RoundToInt(spawnNode.key));
									if (biomeLv < 1)
										biomeLv = 1;

									if (biomeLv < int.MaxValue)
										biomeAppearances[biome] = biomeLv;
								}
							}
						}
					}
				}
			}
		}

		/// <summary>
		/// Explicit interface members hand the gamepedia the type's own Name and Id.
		/// </summary>
		string IGamepediaEntry.Name
		{
			get
			{
				return this.Name;
			}
		}

		int IGamepediaEntry.Id
		{
			get
			{
				return this.Id;
			}
		}
	}
}

/*
 * Holds a placeable map object definition from the "mapobjects" section: grid size, placement,
 * movement, demolition, wall, raid pathing and achievement settings on top of the MapEntityType
 * data. The construction that builds it and the largest range shown by its components are looked
 * up once and cached. It also creates new object states for placement, builds description widgets
 * and counts placed copies on the current map for achievement checks.
 */
using UnityEngine;
using System.Collections.Generic;
using System.Linq;
using Infrastructure;
using RalsaNo.State;

namespace RalsaNo
{
	[System.Serializable]
	public class MapObjectType : MapEntityType
	{
		/// <summary>
		/// Cached result of GetConstruction; the flag below marks it as looked up so a null result
		/// is not searched again.
		/// </summary>
		protected ConstructionType _construction;
		protected bool constructionChecked;

		protected override string TypeConfigKey{ get { return "mapobjects"; } }

		public GridPosition Size {get; private set;}

		public bool PlaceSnap { get; private set; }

		public bool IsCity { get; private set; }

		public bool IgnoreInMapGenData { get; protected set; }

		public bool CanDemolish { get; protected set; }

		public bool HasDebris { get; protected set; }

		public bool CanMoveAnyTime { get; protected set; }

		public bool CanMoveWhenNoRaid { get; protected set; }

		public bool IsDisplayOnly { get; protected set; }

		public bool IgnoreCitizens { get; protected set; }

		public float Weight { get; protected set; }

		public bool AddCollider { get; protected set; }

		public bool IsInteractOnly { get; protected set; }
		
		public bool IsHoverInManagementMode { get; protected set; }
		public bool CanPlayerDeactivate { get; protected set; }

		public int FluxRepairCosts { get; protected set; }

		public bool IsWall { get; protected set; }

		public int RaidPathfindingCost { get; protected set; }

		public bool HideFromBuildingManagement { get; protected set; }

		public string TotalHaveAchievementId { get; protected set; }

		public MapObjTypeComponentUpgradable UpgradeComp { get; protected set; }

		/// <summary>
		/// -1 marks the range as not yet computed; once computed it is 0 or more, so the scan below
		/// runs once.
		/// </summary>
		private float _rangeDisplayRange = -1;
		public float RangeDisplayRange
		{
			get
			{
				// Takes the largest RangeDisplay of every component config that implements
				// IHasRangeDisplay; with none, the cached range is 0.
				if(this._rangeDisplayRange < 0)
				{
					this._rangeDisplayRange = 0;
					foreach(var componentData in this.componentsConfigs.Values)
					{
						foreach(var subComponentConfig in componentData.Values)
						{
							if (subComponentConfig is IHasRangeDisplay)
							{
								this._rangeDisplayRange = Mathf.Max(((IHasRangeDisplay)subComponentConfig).RangeDisplay, this._rangeDisplayRange);
							}
						}
					}
				}
				return this._rangeDisplayRange;
			}
		}

		public override void LoadFromConfig()
		{
			base.LoadFromConfig();
			this.Size = this.configEntity.ParseConfigValue<GridPosition>(ConfigConstants.PropertySize);
			this.PlaceSnap = this.configEntity.GetValueOrDefault<bool>(ConfigConstants.PropertySnapToGrid, true);
			this.IsCity = this.configEntity.GetValue<bool>(ConfigConstants.PropertyIsCity);
			this.IgnoreInMapGenData = this.configEntity.GetValueOrDefault<bool>("ignore-in-mapgen-data", false);
			this.CanDemolish = this.Config.GetValueOrDefault<bool>("demolish", false);
			this.HasDebris = this.Config.GetValueOrDefault<bool>("has-debris", false);
			this.CanMoveAnyTime = this.Config.GetValueOrDefault<bool>("canmove", false);
			this.CanMoveWhenNoRaid = this.Config.GetValueOrDefault<bool>("canmove-noraid", false);
			this.FluxRepairCosts = this.Config.GetValueOrDefault<int>("repair-costs", -1);
			// The minimap marker takes the object's grid footprint, so a 3 by 2 object gives a 3
			// by 2 marker.
			this.MinimapColorSize = new Vector2(Size.x, Size.y);
			this.IsDisplayOnly = this.Config.GetValueOrDefault<bool>("display-only", false);
			this.Weight = this.Config.GetValueOrDefault<float>("weight", 0);
			// Unless set in config, city objects do not ignore citizens and all other objects do.
			this.IgnoreCitizens = this.Config.GetValueOrDefault<bool>("ignore-citizens", !IsCity);
			this.AddCollider = this.Config.GetValueOrDefault<bool>("add-collider", false);
			this.IsInteractOnly = this.Config.GetValueOrDefault<bool>("interact-only", false);
			this.IsHoverInManagementMode = this.Config.GetValueOrDefault<bool>("hover-in-management", true);
			this.CanPlayerDeactivate = this.Config.GetValueOrDefault<bool>("can-deactivate", true);
			this.IsWall = this.Config.GetValueOrDefault<bool>("iswall", false);
			this.TotalHaveAchievementId = this.Config.GetValueOrDefault("total-have-achievement", (string)null);
			// Walls default to the global flow-field wall weight, other objects to 0; the value is
			// scaled by 100 and rounded, so 0.5 becomes a cost of 50.
			var defWeight = this.IsWall ? GameConfig.Config.GetValue<float>("config.ai.flow-field.wall-weight") : 0;
			this.RaidPathfindingCost = Mathf.RoundToInt(this.Config.GetValueOrDefault<float>("raid-pathfinding-cost", defWeight) * 100);
			this.HideFromBuildingManagement = this.Config.GetValueOrDefault<bool>("hide-in-building-management", false);
			// Resolved once at load, so the components must be loaded by base.LoadFromConfig
			// before this line.
			this.UpgradeComp = TypeComponents.GetComponentOfType<MapObjTypeComponentUpgradable>();
		}

		public virtual MapObjectState CreateObjectState(WorldPosition position, int rotation = 0, IEnumerable<GameComponentState> additionalComponents = null)
		{
			// Instance component states from the type, followed by any extra states, go into a new
			// object state with a fresh object id and this type's Id.
			List<GameComponentState> componentsStates = additionalComponents == null ? GetInstanceComponentStates() : GetInstanceComponentStates().Concat(additionalComponents).ToList();
			return new MapObjectState(GameUtils.GetNewObjectId(), Id, position, rotation, componentsStates);
		}

		public ConstructionType GetConstruction()
		{
			// The first construction type whose constructed object is this type is looked up once;
			// later calls return the cached value, null included.
			if (!constructionChecked)
			{
				_construction = Infrastructure.TypesManager.Instance.GetAllEntities<ConstructionType>().Where(x => x.ConstructedObject == this).FirstOrDefault();
				constructionChecked = true;
			}
			return _construction;
		}

		public Sprite GetSmallIcon()
		{
			var construction = GetConstruction();
			// Without a construction, a small icon is looked up by name "build_" + Key in the
			// construction sprites; otherwise the construction's icon is used.
			if (construction == null)
				return GameUtils.TryGetSmallIcon("build_" + Key, "Sprites/Construction");
			return GameUtils.TryGetSmallIcon(construction.Icon);
		}

		/// <summary>
		/// Builds, in order, the optional description, a separator, the component widgets, the
		/// construction's max amount, weight and max health; each of the last three appears only
		/// when it applies.
		/// </summary>
		public List<Infrastructure.DisplayBuilderWidgetData> GetDisplayBuilderDescriptionData(bool includeDescription = true)
		{
			List<Infrastructure.DisplayBuilderWidgetData> mapObjectDescriptionData = new List<Infrastructure.DisplayBuilderWidgetData>();

			if (includeDescription)
				mapObjectDescriptionData.AddText(this.Description);

			mapObjectDescriptionData.AddSeparator();
			mapObjectDescriptionData.AddRange(GetAllComponentsDisplayBuilderData());

			var constructionType = this.GetConstruction();
			// A negative MaxAmount is taken as no limit and is not shown.
			if(constructionType != null && constructionType.MaxAmount >= 0)
			{
				mapObjectDescriptionData.AddText(Infrastructure.TextUtils.GetText("hud.construction.max-amount", constructionType.MaxAmount));
			}

			if (this.Weight > 0)
			{
				mapObjectDescriptionData.AddTextWithIcon(this.Weight.ToString(), Utils.GetSprite("Sprites/Ui", "icon_weight"));
			}

			var healthComponet = this.GetComponentConfigOfType<MapEntityComponentHealth>() as MapEntityComponentHealth.ComponentConfigData;
			if(healthComponet != null)
			{
				mapObjectDescriptionData.AddTextWithIcon(Mathf.RoundToInt(healthComponet.maxHealth).ToString(), Utils.GetSprite("Sprites/Ui", "icon_health"));
			}

			return mapObjectDescriptionData;
		}

		public bool IsCityTileObj()
		{
			return Key == "citytile";
		}

		public int GetHaveAmount()
		{
			// Counts the placed objects of this type on the map that is current at call time.
			return MapInstance.CurrentMap.ObjectsManager.GetObjectsOfType(this).Count();
		}

		public void DoCheckAchievement()
		{
			// Objects with no achievement id configured skip the check.
			if (!string.IsNullOrEmpty(TotalHaveAchievementId))
			{
				SystemsManager.Instance.AchievementsManager.CheckObjHaveAchievement(TotalHaveAchievementId);
			}
		}
	}
}

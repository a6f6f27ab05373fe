/*
 * Shared base for map object and unit definitions: it loads display, minimap, prefab, vision,
 * experience, height and effect data from config. LoadFromConfig builds the display definition
 * first, since prefab name and position are taken from it. Subclasses extend LoadFromConfig and
 * may override how the display is created.
 */
using System.Collections.Generic;
using Infrastructure;
using UnityEngine;

namespace RalsaNo
{
	[System.Serializable]
	public abstract class MapEntityType : TypeBase
	{
		public string PrefabName { get; protected set; }

		public string MinimapColor {get; protected set;}

		public Vector2 MinimapColorSize {get; protected set;}

		public Sprite MinimapIcon {get; protected set;}

		public Vector3 PrefabPosition { get; protected set; }

		public float VisionRange { get; protected set; }

		public int ExpValue { get; protected set; }

		public HashSet<string> ModifierSpecifiers { get; protected set; }
		
		public string DeathPrefab { get; private set; }
		
		public string AppearPrefab { get; private set; }
		
		public string AppearSound { get; private set; }
		public float Height { get; protected set; }
		public bool IsRaidTarget { get; protected set; }

		public IEntityDisplayDefinition Display { get; protected set; }

		protected MapEntityType()
		{
		}

		public override void LoadFromConfig()
		{
			base.LoadFromConfig();

			// The display is built only when a "display" child exists; without one, Display stays
			// null and PrefabName and PrefabPosition are left unset.
			var displayConfig = configEntity.HasChild("display") ? configEntity.GetChild("display") : null;
			if (displayConfig != null)
				this.Display = GenerateDisplay(displayConfig);

			this.MinimapColor = configEntity.GetValueOrDefault<string>("minimap-color", null);
			// Default size of the minimap marker; MapObjectType replaces it with its grid size.
			this.MinimapColorSize = Vector2.one;

			string minimapIconName = configEntity.GetValueOrDefault<string>("minimap-icon", null);
			this.MinimapIcon = string.IsNullOrEmpty(minimapIconName) ? null : Utils.GetSprite("Sprites/Minimap", minimapIconName);

			if (this.Display != null)
			{
				// Values from the display definition win; config prefab and position are used only
				// where the display gives null.
				PrefabName = Display?.PlaceholderPrefabName ?? configEntity.GetValue<string>(ConfigConstants.PropertyPrefab);
				PrefabPosition = Display?.RelativePrefabPosition ?? configEntity.ParseConfigValue<Vector3>(ConfigConstants.PropertyPrefabPosition, Vector3.zero);
			}
			VisionRange = configEntity.GetValueOrDefault<float>(ConfigConstants.PropertyVisionRange, 0);
			Height = Config.GetValueOrDefault<float>("height", 3);
			ExpValue = configEntity.GetValueOrDefault<int>(ConfigConstants.PropertyExperienceValue, 0);
			ModifierSpecifiers = configEntity.ParseSet("modifier-specifiers");
			// Every entity also carries its own "objtype-" + Key specifier, which
			// ItemType.EquipSlotName understands when an item's slot names a map object.
			ModifierSpecifiers.Add("objtype-" + this.Key);
			this.DeathPrefab = configEntity.GetValueOrDefault<string>("deathprefab", null);
			this.AppearPrefab = configEntity.GetValueOrDefault<string>("appearprefab", null);
			this.AppearSound = configEntity.GetValueOrDefault<string>("appear-sound", null);
			this.IsRaidTarget = Config.GetValueOrDefault<bool>("is-raid-target", false);
		}

		public virtual IEntityDisplayDefinition GenerateDisplay(ConfigEntity displayConfig)
		{
			if (displayConfig == null)
				return null;

			// The class named in config is created with this type and the display config as
			// constructor arguments; GetDefaultDisplay is passed as the fallback.
			var className = displayConfig.GetValueOrDefault<string>(InfraConfigConstants.PropertyClass, "~~Default~~");
			object[] classParameters = new object[] { this, displayConfig };
			return Utils.InstantiateByClass<IEntityDisplayDefinition>(className, typeof(IEntityDisplayDefinition), classParameters, () => GetDefaultDisplay(displayConfig));
		}

		/// <summary>
		/// Map object types get a prefab display for map objects and unit types one for units; any
		/// other subclass throws.
		/// </summary>
		protected virtual IEntityDisplayDefinition GetDefaultDisplay(ConfigEntity displayConfig)
		{
			if (this is MapObjectType mapObjectType)
				return new MapObjectPrefabDisplay(mapObjectType, displayConfig);
			else if (this is UnitType unitType)
				return new UnitPrefabDisplay(unitType, displayConfig);
			throw new LoggedException("This is not mapobject or unit type so can't find default display");
		}
	}
}

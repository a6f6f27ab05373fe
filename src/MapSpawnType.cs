/*
 * Describes one kind of map spawn from the "map-spawns" section: the main object, optional
 * sub-spawns and their count, a resource item, enemy difficulty extras and an icon. ItemType scans
 * these by resource item to find biome appearances.
 */
using Infrastructure;
using UnityEngine;

namespace RalsaNo
{
	[System.Serializable]
	public class MapSpawnType : TypeBase
	{
		protected override string TypeConfigKey => "map-spawns";

		public MapObjectType MainSpawn { get; protected set; }
		public MapObjectType SubSpawnObj { get; protected set; }
		public RangeValue SubSpawnAmount { get; protected set; }
		public ItemType ResourceItem { get; protected set; }
		public Sprite Icon { get; protected set; }
		public float ExtraMapEnemyDifficulty { get; protected set; }
		public bool EnemyDifficultyIgnoreDisance { get; protected set; }
		public RangeValue ExtraSpawnLevelRange { get; protected set; }

		public override void LoadFromConfig()
		{
			base.LoadFromConfig();
			this.MainSpawn = this.configEntity.GetValueOrDefault<MapObjectType>("object", null);
			this.SubSpawnObj = this.configEntity.GetValueOrDefault<MapObjectType>("sub-spawn", null);
			this.SubSpawnAmount = this.configEntity.GetValueOrDefault<RangeValue>("sub-spawn-count", null);
			this.ExtraSpawnLevelRange = this.configEntity.GetValueOrDefault<RangeValue>("extra-level", null);
			this.ResourceItem = this.configEntity.GetValueOrDefault<ItemType>("resource-item", null);
			this.ExtraMapEnemyDifficulty = this.configEntity.GetValueOrDefault<float>("enemy-spawn-extra", 0f);
			this.EnemyDifficultyIgnoreDisance = this.configEntity.GetValueOrDefault<bool>("enemy-spawn-ignore-distance", false);
			// The icon defaults to "mapspawn_" + Key among item sprites, and falls back to the
			// resource item's icon, or null when neither exists.
			this.Icon = Utils.GetSprite("Sprites/Items", this.configEntity.GetValueOrDefault<string>(ConfigConstants.PropertySprite, "mapspawn_" + this.Key), true);
			if (this.Icon == null)
				this.Icon = this.ResourceItem?.Icon;
		}
	}
}

/*
 * Display definition for transport carts built from config. A prefab name and a position offset
 * are read once, then each entity query combines them with that entity's own centre, name and
 * rotation.
 */
using System.Collections.Generic;
using Infrastructure;
using UnityEngine;

namespace RalsaNo
{
	public class TransportCartPrefabDisplay : IEntityDisplayDefinition
	{
		protected ConfigEntity config;
		protected string prefabName;

		public string PlaceholderPrefabName => prefabName;

		public Vector3 RelativePrefabPosition { get; protected set; }
		public bool IsOnFloor => true;
		public virtual bool IsNeedsScript => true;

		public TransportCartPrefabDisplay(ConfigEntity config)
		{
			this.config = config;
			// The offset defaults to zero when the config has no prefab position.
			RelativePrefabPosition = ConfigUtils.ParseConfigValue(config, ConfigConstants.PropertyPrefabPosition, Vector3.zero);
			// The prefab entry is optional; without it, prefabName and PlaceholderPrefabName are
			// null.
			prefabName = config.GetValueOrDefault<string>(ConfigConstants.PropertyPrefab, null);
		}

		public virtual string GetPrefabName(IDisplayedEntity obj)
		{
			return prefabName;
		}

		public virtual Vector3 GetPrefabPosition(IDisplayedEntity obj)
		{
			// The offset is added to the entity centre on each call. An offset of (0, 0.5, 0) on a
			// centre that converts to (3, 0, 4) gives (3, 0.5, 4).
			return RelativePrefabPosition + obj.CenterPosition.ToVector3();
		}

		public virtual string GetObjectName(IDisplayedEntity obj)
		{
			return obj.GameObjectName;
		}

		public virtual Vector3 GetEulerAngles(IDisplayedEntity obj)
		{
			return obj.EulerAngles;
		}

		public virtual IEntityDisplayDefinition GetActiveDisplay(IDisplayedEntity obj)
		{
			// Returns itself for every entity, so there is no per-entity variant.
			return this;
		}
	}
}

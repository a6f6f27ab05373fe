/*
 * Reads a construction type's build-mode class name from its component config and keeps the whole
 * config alongside it, both exposed as properties set only by this class or subclasses.
 */
using System;
using UnityEngine;
using Infrastructure;

namespace RalsaNo
{
	public class ConstructionComponentBuildMode : TypeComponent
	{
		public string BuildModeClassName { get; protected set; }
		public ConfigEntity ComponentConfig { get; protected set; }

		protected ConstructionType ConstructionType => (ConstructionType)(this.TypeEntity.Type);

		public ConstructionComponentBuildMode(GameComponentState state, TypeEntity entity, ConfigEntity componentConfig) : base(state, entity, componentConfig)
		{
			// A non-construction type is only logged, so the component is still created.
			if (!(entity.Type is ConstructionType))
				Debug.LogException(new LoggedException("ConstructionComponentBlocked did not receive a construction type but " + entity.Type.GetType().Name));

			this.BuildModeClassName = componentConfig.GetValue<string>(ConfigConstants.PropertyBuildMode);
			this.ComponentConfig = componentConfig;
		}
	}
}

/*
 * Reads a construction type's 'destroy-tags' config entry into a set of tag strings, exposed
 * through DestroyTags.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using Infrastructure;

namespace RalsaNo
{
	public class ConstructionComponentDestroyOnBuild : TypeComponent
	{
		public HashSet<string> DestroyTags { get; private set; }

		protected ConstructionType ConstructionType => (ConstructionType)(this.TypeEntity.Type);

		public ConstructionComponentDestroyOnBuild(GameComponentState state, TypeEntity entity, ConfigEntity componentConfig) : base(state, entity, componentConfig)
		{
			// A mismatch is logged rather than thrown.
			if (!(entity.Type is ConstructionType))
				Debug.LogException(new LoggedException("ConstructionComponentBlocked did not receive a construction type but " + entity.Type.GetType().Name));

			this.DestroyTags = ConfigUtils.ParseSet(componentConfig, "destroy-tags");
		}
	}
}

/*
 * Unit display definition that places any configured prefab name under the Units/ folder, so
 * Worker becomes Units/Worker. A null name stays null.
 */
using Infrastructure;
using UnityEngine;

namespace RalsaNo
{
	public class UnitPrefabDisplay : MapEntityPrefabDisplay, IUnitDisplayDefinition
	{
		public UnitPrefabDisplay(UnitType type, ConfigEntity config) : base(type, config)
		{
			if(prefabName != null)
			{
				prefabName = "Units/" + prefabName;
			}
		}
	}
}

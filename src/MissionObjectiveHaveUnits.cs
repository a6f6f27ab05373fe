/*
 * Completes a mission step once the city map holds at least the configured number of units of one
 * type, recounted on every check; with no city map the step stays incomplete.
 */
using System.Collections.Generic;
using System.Linq;
using Infrastructure;

namespace RalsaNo
{
	public class MissionObjectiveHaveUnits : MissionObjectiveBase
	{
		public MissionObjectiveHaveUnits(ConfigEntity objectiveConfig) : base(objectiveConfig)
		{
			this.unitType = objectiveConfig.GetValue<UnitType>(ConfigConstants.PropertyUnit);
			// The required number defaults to 1.
			this.amount = objectiveConfig.GetValueOrDefault<int>(ConfigConstants.PropertyAmount, 1);
			base.SetTexts(new object[]
			{
				this.unitType.Name,
				this.amount
			});
		}

		public override bool IsObjectiveComplete(float deltaTime, float unscaledTime)
		{
			MapInstance cityMap = SystemsManager.Instance?.MapManager?.CityMap;
			IEnumerable<Unit> cityUnits = (cityMap != null) ? cityMap.UnitsManager.GetObjectsOfType(this.unitType) : null;
			return cityUnits != null && cityUnits.Count<Unit>() >= this.amount;
		}

		protected UnitType unitType;

		protected int amount;
	}
}

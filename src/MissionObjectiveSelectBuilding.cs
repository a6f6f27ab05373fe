/*
 * Completes a mission step while the selected-object panel is open and shows an object of the
 * configured building type; this is checked fresh on each tick.
 */
using System;
using Infrastructure;

namespace RalsaNo
{
	public class MissionObjectiveSelectBuilding : MissionObjectiveBase
	{
		public MissionObjectiveSelectBuilding(ConfigEntity objectiveConfig) : base(objectiveConfig)
		{
			this.buildingType = objectiveConfig.GetValue<MapObjectType>("object");
			base.SetTexts(new object[]
			{
				this.buildingType.Name
			});
		}

		public override bool IsObjectiveComplete(float deltaTime, float unscaledTime)
		{
			SelectedObjectPanelScript instance = SelectedObjectPanelScript.Instance;
			return !(instance == null) && instance.IsOpen && instance.SelectedObject?.Type == this.buildingType;
		}

		protected MapObjectType buildingType;
	}
}

/*
 * Completes a mission step while the construction menu is open or, when a construction type is
 * configured, while that construction is the build manager's active one.
 */
using Infrastructure;

namespace RalsaNo
{
	public class MissionObjectiveOpenBuildMenu : MissionObjectiveBase
	{
		public MissionObjectiveOpenBuildMenu(ConfigEntity objectiveConfig) : base(objectiveConfig)
		{
			// Without an "object" entry, any open menu satisfies the step.
			this.building = objectiveConfig.GetValueOrDefault<ConstructionType>("object", null);
			base.SetTexts(new object[]
			{
				this.building?.Name,
				this.building?.Category?.Name
			});
		}

		public override bool IsObjectiveComplete(float deltaTime, float unscaledTime)
		{
			if (this.building == null)
			{
				return HudConstructionMenusScript.Instance?.IsOpen == true;
			}
			return SystemsManager.Instance?.BuildManager?.CurrentActiveConstruction == this.building;
		}

		protected ConstructionType building;
	}
}

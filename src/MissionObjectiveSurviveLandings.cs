/*
 * Completes a mission step once the map number exceeds the configured amount: with amount 3, the
 * step completes on map 4.
 */
using Infrastructure;

namespace RalsaNo
{
	public class MissionObjectiveSurviveLandings : MissionObjectiveBase
	{
		public MissionObjectiveSurviveLandings(ConfigEntity objectiveConfig) : base(objectiveConfig)
		{
			this.amount = objectiveConfig.GetValue<int>(ConfigConstants.PropertyAmount);
			base.SetTexts(new object[]
			{
				this.amount
			});
		}

		public override bool IsObjectiveComplete(float deltaTime, float unscaledTime)
		{
			return SystemsManager.Instance.MapManager.MapNumber > this.amount;
		}

		protected int amount;
	}
}

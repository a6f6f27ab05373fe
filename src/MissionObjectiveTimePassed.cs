/*
 * Counts the configured time down by each check's deltaTime and completes once it drops below
 * zero: with time 5 and 1-second checks, the sixth check completes the step.
 */
using System;
using Infrastructure;

namespace RalsaNo
{
	public class MissionObjectiveTimePassed : MissionObjectiveBase
	{
		public MissionObjectiveTimePassed(ConfigEntity objectiveConfig) : base(objectiveConfig)
		{
			this.time = objectiveConfig.GetValue<float>(ConfigConstants.PropertyTime);
			base.SetTexts(Array.Empty<object>());
		}

		public override bool IsObjectiveComplete(float deltaTime, float unscaledTime)
		{
			this.time -= deltaTime;
			return this.time < 0f;
		}

		protected float time;
	}
}

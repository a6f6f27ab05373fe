/*
 * Completes a mission step once the city map's takeoff has made any progress; a missing systems
 * manager, map or takeoff manager counts as not started.
 */
using System;
using Infrastructure;

namespace RalsaNo
{
	public class MissionObjectiveStartLaunch : MissionObjectiveBase
	{
		public MissionObjectiveStartLaunch(ConfigEntity objectiveConfig) : base(objectiveConfig)
		{
			base.SetTexts(Array.Empty<object>());
		}

		public override bool IsObjectiveComplete(float deltaTime, float unscaledTime)
		{
			SystemsManager instance = SystemsManager.Instance;
			if (instance == null)
			{
				return false;
			}
			return instance.MapManager?.CityMap?.TakeoffManager?.TakeoffProgress > 0f;
		}
	}
}

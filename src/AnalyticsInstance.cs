/*
 * Abstract sink for game analytics events that each backend overrides. AnalyticsManager holds a
 * list of instances and forwards each logged event to all of them.
 */
namespace RalsaNo
{
	public abstract class AnalyticsInstance
	{
		public abstract void LogMissionStarted(MissionType mission);
		public abstract void LogMissionComplete(MissionType mission);
		public abstract void LogObjectiveStarted(MissionType mission, MissionObjectiveBase objective);
		public abstract void LogObjectiveComplete(MissionType mission, MissionObjectiveBase objective);
		public abstract void LogCraftingComplete(CraftingType recipe);
		/// <summary>
		/// amount is a count the caller has already summed for one construction type.
		/// </summary>
		public abstract void LogBuildingBuilt(ConstructionType construction, int amount);		
		public abstract void LogMapStarted(MapGenParams genParams);
		public abstract void LogMapEnded(MapGenParams genParams);	
		public abstract void LogNewGame(bool tutorialOn, bool relaxedOn);
		public abstract void LogGenericEvent(string ev);
		public abstract void LogGenericEvent(string ev, long val);

	}
}

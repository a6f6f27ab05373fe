/*
 * Sends each analytics event to the GameAnalytics SDK. Missions, objectives and maps become
 * progression events, while crafting, building, new games and generic events become
 * colon-separated design events.
 */
using GameAnalyticsSDK;
using UnityEngine;

namespace RalsaNo
{
	public class GameAnalyticsInstance : AnalyticsInstance
	{
		public override void LogMissionStarted(MissionType mission)
		{
			// A mission uses its key as the first progression level under a fixed second level.
			// Objectives instead nest the mission key and the objective key under a fixed
			// "Mission" level.
			GameAnalytics.NewProgressionEvent(GAProgressionStatus.Start, mission.Key, "Mission-Main");
		}

		public override void LogMissionComplete(MissionType mission)
		{
			GameAnalytics.NewProgressionEvent(GAProgressionStatus.Complete, mission.Key, "Mission-Main");
		}

		public override void LogObjectiveStarted(MissionType mission, MissionObjectiveBase objective)
		{
			GameAnalytics.NewProgressionEvent(GAProgressionStatus.Start, "Mission", mission.Key, objective.Key);
		}

		public override void LogObjectiveComplete(MissionType mission, MissionObjectiveBase objective)
		{
			GameAnalytics.NewProgressionEvent(GAProgressionStatus.Complete, "Mission", mission.Key, objective.Key);
		}

		public override void LogCraftingComplete(CraftingType recipe)
		{
			GameAnalytics.NewDesignEvent($"PlayerActions:Craft:{recipe.Key}");
		}

		public override void LogBuildingBuilt(ConstructionType construction, int amount)
		{
			GameAnalytics.NewDesignEvent($"PlayerActions:Build:{construction.Key}", amount);
		}

		public override void LogMapStarted(MapGenParams genParams)
		{
			// A map is reported as "Map", the biome key and a difficulty label; for example,
			// mapDifficulty 2 gives Difficulty-2.
			GameAnalytics.NewProgressionEvent(GAProgressionStatus.Start, "Map", genParams.biome.Key, $"Difficulty-{genParams.mapDifficulty}");
		}

		public override void LogMapEnded(MapGenParams genParams)
		{
			GameAnalytics.NewProgressionEvent(GAProgressionStatus.Complete, "Map", genParams.biome.Key, $"Difficulty-{genParams.mapDifficulty}");
		}

		public override void LogNewGame(bool tutorialOn, bool relaxedOn)
		{
			// Sends two separate design events, one per flag, each ending in On or Off.
			GameAnalytics.NewDesignEvent($"MileStone:NewGame:Tutorial:{(tutorialOn ? "On" : "Off")}");
			GameAnalytics.NewDesignEvent($"MileStone:NewGame:Relaxed:{(relaxedOn ? "On" : "Off")}");
		}
		
		public override void LogGenericEvent(string ev, long val)
		{
			GameAnalytics.NewDesignEvent($"{ev}", val);
		}
		
		public override void LogGenericEvent(string ev)
		{
			GameAnalytics.NewDesignEvent($"{ev}");
		}
	}
}

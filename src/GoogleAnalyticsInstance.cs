/*
 * Forwards game events to the GoogleAnalyticsV4 singleton as events made of a category, an action,
 * a label and a numeric value. Each method fetches the instance on every call and fills the four
 * slots from the mission, recipe, construction or map data it receives. Most events send a value
 * of 1. The generic overloads let callers pass a colon-separated "category:action:label" string
 * instead of dedicated parameters.
 */
using Infrastructure;
using UnityEngine;

namespace RalsaNo
{
	public class GoogleAnalyticsInstance : AnalyticsInstance
	{
		/// <summary>
		/// Split characters for LogGenericEvent. Only the colon separates parts.
		/// </summary>
		private char[] evSeparator = { ':' };
		public override void LogMissionStarted(MissionType mission)
		{
			GoogleAnalyticsV4.getInstance().LogEvent("Mission", "Started", mission.Key, 1L);
		}
		public override void LogMissionComplete(MissionType mission)
		{
			GoogleAnalyticsV4.getInstance().LogEvent("Mission", "Complete", mission.Key, 1L);
		}
		public override void LogObjectiveStarted(MissionType mission, MissionObjectiveBase objective)
		{
			// The label joins both keys with a hyphen, so mission "m1" with objective "o2" gives
			// "m1-o2".
			GoogleAnalyticsV4.getInstance().LogEvent("Objective", "Started", "" + mission.Key + "-" + objective.Key, 1L);
		}
		public override void LogObjectiveComplete(MissionType mission, MissionObjectiveBase objective)
		{
			GoogleAnalyticsV4.getInstance().LogEvent("Objective", "Complete", "" + mission.Key + "-" + objective.Key, 1L);
		}
		public override void LogCraftingComplete(CraftingType recipe)
		{
			GoogleAnalyticsV4.getInstance().LogEvent("Crafting", "Crafted", recipe.Key, 1L);
		}
		public override void LogBuildingBuilt(ConstructionType construction, int amount)
		{
			// The value slot carries the built amount instead of the usual 1.
			GoogleAnalyticsV4.getInstance().LogEvent("Construction", "Complete", construction.Key, amount);
		}
		public override void LogMapStarted(MapGenParams genParams)
		{
			// Here the biome key fills the action slot and the difficulty goes into the label,
			// e.g. difficulty 2 gives "Difficulty-2".
			GoogleAnalyticsV4.getInstance().LogEvent("Map-Started", genParams.biome.Key, "Difficulty-" + genParams.mapDifficulty, 1L);
		}
		public override void LogMapEnded(MapGenParams genParams)
		{
			GoogleAnalyticsV4.getInstance().LogEvent("Map-Finished", genParams.biome.Key, "Difficulty-" + genParams.mapDifficulty, 1L);
		}
		public override void LogNewGame(bool tutorialOn, bool relaxedOn)
		{
			// Sends two events per new game, one for each setting, with "On" or "Off" as the
			// label.
			GoogleAnalyticsV4.getInstance().LogEvent("MapNewGame", "Tutorial", tutorialOn ? "On" : "Off", 1L);
			GoogleAnalyticsV4.getInstance().LogEvent("MapNewGame", "Relaxed", relaxedOn ? "On" : "Off", 1L);
		}
		public override void LogGenericEvent(string ev, long val)
        {
			// A split count of 3 keeps any later colons inside the last part: "a:b:c:d" gives "a",
			// "b" and "c:d". "a" alone gives one part, and action and label are then passed as
			// null.
			string[] evParts = ev.Split(evSeparator, 3);
			GoogleAnalyticsV4.getInstance().LogEvent(evParts[0], evParts.Length > 1 ? evParts[1] : null, evParts.Length > 2 ? evParts[2] : null, val);
        }
		public override void LogGenericEvent(string ev)
		{
			// Defaults the event value to 1.
			LogGenericEvent(ev, 1);
		}
    }
}

/*
 * Static fan-out point for analytics. Initialize creates one GameAnalyticsInstance and one
 * GoogleAnalyticsInstance, and each Log method passes its event to the instances in that order.
 * Building counts are not sent at once: they are summed per construction type in buildAmounts and
 * flushed by OnGameUpdate. Initialize must therefore run before any logging or update, and calls
 * made earlier are dropped with a single error report. Exceptions thrown by a backend are caught
 * and logged through Debug.LogException.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using Infrastructure;

namespace RalsaNo
{
	public static class AnalyticsManager
	{
		private static List<AnalyticsInstance> analyticsInstances;

		private static bool initialized = false;

		/// <summary>
		/// Calling this again replaces both the instance list and buildAmounts, which discards
		/// counts that were not yet flushed.
		/// </summary>
		public static void Initialize()
		{
			analyticsInstances = new List<AnalyticsInstance>();
			analyticsInstances.Add(new GameAnalyticsInstance());
			analyticsInstances.Add(new GoogleAnalyticsInstance());
			buildAmounts = new Dictionary<ConstructionType, int>();
			initialized = true;
		}

		public static Dictionary<ConstructionType, int> buildAmounts;

		/// <summary>
		/// Sends one LogBuildingBuilt per construction type with its summed amount. For example,
		/// three walls built between updates give a single event with amount 3. The time parameters
		/// are not used.
		/// </summary>
		public static void OnGameUpdate(float deltaTime, float unscaledTime)
		{
			if (!initialized) return;
			try
			{
				foreach (var kv in buildAmounts)
				{
					foreach (var instance in analyticsInstances)
					{
						instance.LogBuildingBuilt(kv.Key, kv.Value);
					}
				}
			}
			catch (Exception e)
			{
				Debug.LogException(e);
			}
			// Clearing runs even after an exception, so counts that were already gathered are not
			// resent on later updates.
			buildAmounts.Clear();
		}

		public static void LogMissionStarted(MissionType mission)
		{
			if (!CheckInit()) return;
			// The loop is inside the try, so an exception from one instance skips the instances
			// after it for this event.
			try
			{
				foreach (var instance in analyticsInstances)
				{
					instance.LogMissionStarted(mission);
				}
			}
			catch (Exception e)
			{
				Debug.LogException(e);
			}
		}

		public static void LogMissionComplete(MissionType mission)
		{
			if (!CheckInit()) return;
			try
			{
				foreach (var instance in analyticsInstances)
				{
					instance.LogMissionComplete(mission);
				}
			}
			catch (Exception e)
			{
				Debug.LogException(e);
			}
		}

		public static void LogObjectiveStarted(MissionType mission, MissionObjectiveBase objective)
		{
			if (!CheckInit()) return;
			try
			{
				foreach (var instance in analyticsInstances)
				{
					instance.LogObjectiveStarted(mission, objective);
				}
			}
			catch (Exception e)
			{
				Debug.LogException(e);
			}
		}

		public static void LogObjectiveComplete(MissionType mission, MissionObjectiveBase objective)
		{
			if (!CheckInit()) return;
			try
			{
				foreach (var instance in analyticsInstances)
				{
					instance.LogObjectiveComplete(mission, objective);
				}
			}
			catch (Exception e)
			{
				Debug.LogException(e);
			}
		}

		public static void LogCraftingComplete(CraftingType recipe)
		{
			if (!CheckInit()) return;
			try
			{
				foreach (var instance in analyticsInstances)
				{
					instance.LogCraftingComplete(recipe);
				}
			}
			catch (Exception e)
			{
				Debug.LogException(e);
			}
		}

		public static void LogBuildingBuilt(ConstructionType construction, int amount = 1)
		{
			if (!CheckInit()) return;
			// This only accumulates counts; nothing reaches the backends until the next
			// OnGameUpdate.
			buildAmounts[construction] = buildAmounts.GetOrDefault(construction, 0) + amount;
		}
		
		public static void LogMapStarted(MapGenParams genParams)
		{
			if (!CheckInit()) return;
			try
			{
				foreach (var instance in analyticsInstances)
				{
					instance.LogMapStarted(genParams);
				}
			}
			catch (Exception e)
			{
				Debug.LogException(e);
			}
		}

		public static void LogMapEnded(MapGenParams genParams)
		{
			if (!CheckInit()) return;
			try
			{
				foreach (var instance in analyticsInstances)
				{
					instance.LogMapEnded(genParams);
				}
			}
			catch (Exception e)
			{
				Debug.LogException(e);
			}
		}
		
		public static void LogNewGame(bool tutorialOn, bool relaxedOn)
		{
			if (!CheckInit()) return;
			try
			{
				foreach (var instance in analyticsInstances)
				{
					instance.LogNewGame(tutorialOn, relaxedOn);
				}
			}
			catch (Exception e)
			{
				Debug.LogException(e);
			}
		}

		public static void LogGenericEvent(string ev, long val)
		{
			if (!CheckInit()) return;
			try
			{
				foreach (var instance in analyticsInstances)
				{
					instance.LogGenericEvent(ev, val);
				}
			}
			catch (Exception e)
			{
				Debug.LogException(e);
			}
		}

		public static void LogGenericEvent(string ev)
		{
			if (!CheckInit()) return;
			try
			{
				foreach (var instance in analyticsInstances)
				{
					instance.LogGenericEvent(ev);
				}
			}
			catch (Exception e)
			{
				Debug.LogException(e);
			}
		}

		/// <summary>
		/// Limits the not-initialized error to one report, however many calls arrive before
		/// Initialize.
		/// </summary>
		private static bool noInitReported = false;

		private static bool CheckInit()
		{
			if (!initialized)
			{
				if (!noInitReported)
				{
					Utils.LogException("Attempt at analytics but not initialized");
					noInitReported = true;
				}

				return false;
			}

			return true;
		}
	}
}

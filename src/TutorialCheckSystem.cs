/*
 * Activates missions once conditions checked in code are met. The checks dictionary maps a mission
 * id to a predicate. Each Simulate drops missions that are already complete, runs the remaining
 * predicates, and activates and drops any that return true, so this system activates each mission
 * at most once.
 */
using System;
using System.Collections.Generic;
using Infrastructure;

namespace RalsaNo
{
	/// <summary>
	/// This class checks if a mission should be
	/// presented to the player based on conditions defined in code, and then
	/// activates the mission if conditions are met.
	/// </summary>
	public class TutorialCheckSystem
	{
		private MissionSystem missionSystem;
		private GridPosition lastPlayerGrid;
		private Dictionary<string, Func<bool>> checks = new Dictionary<string, Func<bool>>();

		public TutorialCheckSystem(MissionSystem missionSystem)
		{
			this.missionSystem = missionSystem;
			checks["raid-spawners"] = CheckRaidSpawnerTutorial;
		}

		public void Simulate(float deltaTime, float unscaledTime)
		{
			// Ids are gathered here and removed after the loop, because the dictionary cannot
			// change while it is being enumerated.
			List<string> toRemove = new List<string>();
			foreach (var kv in checks)
			{
				string missionId = kv.Key;
				Func<bool> func = kv.Value;
				if (missionSystem.IsMissionComplete(missionId))
				{
					toRemove.Add(missionId);
				}
				else if (func())
				{
					toRemove.Add(missionId);
					missionSystem.ActivateMission(missionId);
				}
			}

			checks.RemoveAll(toRemove);
		}
		private bool CheckRaidSpawnerTutorial()
		{
			GridPosition playerGrid = PlayerCharacter.Instance?.PlayerUnit?.GridPosition;
			IEnumerable<GridPosition> spawnerPositions = MapInstance.CurrentMap?.EnemyRaidSystem?.SpawnerPositions;
			if (playerGrid == null || spawnerPositions == null)
			{
				return false;
			}
			// Only a move to a new tile reruns the distance test; since lastPlayerGrid is updated
			// first, standing still never triggers it.
			if (playerGrid != lastPlayerGrid)
			{
				lastPlayerGrid = playerGrid;
				// A squared distance of 121 or less to any spawner, that is within 11 tiles,
				// activates the mission.
				float squaredRadius = 11 * 11;
				foreach (var spawner in spawnerPositions)
				{
					if (MapUtils.GetDistanceSquared(spawner, playerGrid) <= squaredRadius)
					{
						return true;
					}
				}
			}
			return false;
		}
	}
}

/*
 * Tracks the win-shield components that the map's objects manager registers and removes. Each step
 * it advances every enabled shield and declares the game won once any shield reaches full
 * progress. While at least one shield is active, it counts down a raid timer kept in the
 * serializable State and starts an incoming enemy raid when the timer runs out.
 */
using System.Collections.Generic;
using Infrastructure;
using System.Linq;
using UnityEngine;

namespace RalsaNo
{
	public class ShieldWinSystem
	{
		[System.Serializable]
		public class State
		{
			public bool initialized = false;
			public float nextRaid = -1f;
		}

		protected HashSet<MapObjectComponentWinShield> shields;

		private State state;

		public float MaxProgress { get; private set; }

		public ShieldWinSystem(State state,  MapInstance map)
		{
			this.state = state;

			this.MaxProgress = -1f;
			this.shields = new HashSet<MapObjectComponentWinShield>();

			map.ObjectsManager.RegisterComponentHandler<MapObjectComponentWinShield>(AddShield, RemoveShield);
		}


		public void Simulate(float deltaTime, float unscaledTime)
		{
			if (TakeoffManager.IsCityInAir)
				return;
			if (deltaTime == 0)
				return;
			if (SystemsManager.Instance.GameState.gameWon)
				return;

			int activeCount = 0;

			foreach(var shield in shields)
			{
				// Records the highest progress seen on any shield, enabled or not, before this
				// step's advance.
				MaxProgress = Mathf.Max(MaxProgress, shield.Progress);

				if (shield.IsEnabled())
				{
					++activeCount;
					shield.AdvanceProgress(deltaTime);

					if (shield.Progress >= 1f)
					{
						// Game won
						SystemsManager.Instance.SetGameWon();
					}
				}
			}

			if (activeCount > 0)
				SimulateRaid(deltaTime, unscaledTime);

			// The achievement is granted only when two or more shields are active in the same
			// step.
			if(activeCount > 1)
			{
				SystemsManager.Instance.AchievementsManager.SetAchievement("overachiever");
			}
		}


		private void SimulateRaid(float deltaTime, float unscaledTime)
		{
			// The first interval comes from whichever shield the set enumerates first. If that
			// interval is null, initialized still becomes true and nextRaid stays -1, so the next
			// call falls through to RaidInterval.
			if (!state.initialized)
			{
				state.initialized = true;
				var range = shields.First().FirstRaidInterval;
				if (range == null)
					return;

				state.nextRaid = range.GetRandomFloat();
			}

			if (state.nextRaid <= 0)
			{
				var range = shields.First().RaidInterval;
				if (range == null)
					return;

				state.nextRaid = range.GetRandomFloat();
			}

			// Example: nextRaid 1.5 with deltaTime 2 gives -0.5, which starts a raid now and makes
			// the next call draw a fresh interval.
			state.nextRaid -= deltaTime;

			if (state.nextRaid <= 0)
			{
				MapInstance.CurrentMap.EnemyRaidSystem.CreateIncomingRaidNow();
			}
		}

		protected void AddShield(MapObjectComponentWinShield component)
		{
			shields.Add(component);
		}

		protected void RemoveShield(MapObjectComponentWinShield component)
		{
			shields.Remove(component);
		}
	}
}

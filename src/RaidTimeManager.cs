/*
 * Counts down to the next event of one kind, with the countdown held in a serializable State. NaN
 * in timeRemaining means nothing is scheduled, and AdvanceTime then schedules an event by rolling
 * a random number of cycles and converting them to seconds. The first event after a new map gets
 * extra cycles. Callers poll IsTimerComplete and call ResetTimer to trigger the next roll.
 */
namespace RalsaNo
{
	using System;
	using Infrastructure;
	using UnityEngine;

	public class RaidTimeManager
	{
		private State state;
		private string name;
		private RangeValue _cyclesBetweenEvents;
		/// <summary>
		/// A supplied delegate wins; if there is none or it returns null, the fixed range is used.
		/// </summary>
		private RangeValue CyclesBetweenEvents => _getCyclesBetweenEvents?.Invoke() ?? _cyclesBetweenEvents;
		private Func<RangeValue> _getCyclesBetweenEvents;
		private float extraCyclesBeforeFirst;

		// debug/display only
		public float TimeRemaining => state.timeRemaining;
		
		public RaidTimeManager(State state, RangeValue cyclesBetweenEvents, float extraCyclesBeforeFirst, string name)
		{
			this.state = state;
			this.name = name;

			_cyclesBetweenEvents = cyclesBetweenEvents;
			this.extraCyclesBeforeFirst = extraCyclesBeforeFirst;
		}

		public RaidTimeManager(State state, Func<RangeValue> getCyclesBetweenEvents, float extraCyclesBeforeFirst, string name)
		{
			this.state = state;
			this.name = name;

			_getCyclesBetweenEvents = getCyclesBetweenEvents;
			this.extraCyclesBeforeFirst = extraCyclesBeforeFirst;
		}

		public void SetNextTimeIfNeeded()
		{
			if (float.IsNaN(state.timeRemaining))
			{
				SetNextTime(CalculateTimeUntilNext(state.isFirst));
			}
		}

		public void SetNextTime(float timeFromNow)
		{
			state.timeRemaining = timeFromNow;
			Debug.LogFormat("Set next {0} time to {1}: ", name, state.timeRemaining);
		}

		public void AdvanceTime(float deltaTime)
		{
			SetNextTimeIfNeeded();

			// Cleared after the roll above, so only the first event scheduled since the last
			// ResetNewMap includes the extra cycles.
			state.isFirst = false;

			if (!float.IsNaN(state.timeRemaining))
			{
				state.timeRemaining -= deltaTime;
			}
		}

		public bool IsTimerComplete()
		{
			// Comparisons with NaN are false, so an unscheduled timer never reports complete.
			return state.timeRemaining <= 0;
		}

		public void ResetTimer()
		{
			state.timeRemaining = float.NaN;
		}

		public void ResetNewMap(float extraCyclesBeforeFirst)
		{
			this.extraCyclesBeforeFirst = extraCyclesBeforeFirst;

			ResetTimer();
			state.isFirst = true;
		}

		private float CalculateTimeUntilNext(bool isFirstEvent)
		{
			// For example, a roll of 2 with extraCyclesBeforeFirst of 1 gives a first event 3
			// cycles away, and later events 2 cycles away.
			float time = CyclesBetweenEvents.GetRandomFloat(null) * GameConfig.CycleTimeInSeconds;
			if (isFirstEvent)
			{
				time += extraCyclesBeforeFirst * GameConfig.CycleTimeInSeconds;
			}

			return time;
		}

		[Serializable]
		public class State
		{
			public float timeRemaining = float.NaN;
			public bool isFirst = true;
		}
	}
}

/*
 * Holds one timed status effect on a map entity, wrapping serializable State that keeps the effect
 * id, end time and entity reference. The constructor resolves the effect type and the entity from
 * that state. Both end-time setters fire onUpdated so listeners can refresh, and the effect's
 * icon, hover and key plus a countdown text serve as slab display data.
 */
using System;
using Infrastructure;
using UnityEngine;

namespace RalsaNo
{
	public class TemporaryModifierEntry : IIconTextSlabData
	{
		public event Action onUpdated;
		
		[Serializable]
		public class State
		{
			public int statusEffectId;
			public float endTime;
			public RalsaNo.State.MapEntityComponentRefState entityRef;
		}

		protected State state;
		
		public StatusEffectType StatusEffect { get; protected set; }
		public float EndTime
		{
			get { return state.endTime; }
			set
			{
				state.endTime = value;
				Refresh();
			}
		}
		public MapEntity Entity { get; protected set; }
		
		public Sprite Icon => StatusEffect.Icon;
		public string Hover => StatusEffect.Hover;
		public string Key => StatusEffect.Key;
		
		public TemporaryModifierEntry(State state, MapInstance map)
		{
			this.state = state;
			StatusEffect = TypesManager.GetByIdWithNull<StatusEffectType>(state.statusEffectId);
			Entity = map.GetObjectFromRef<MapEntity>(state.entityRef);
		}

		public State GetState()
		{
			return state;
		}

		public void ExtendEndTime(float newEndTime)
		{
			// Only raises the end time; a smaller value changes nothing and fires no update.
			if (state.endTime < newEndTime)
			{
				state.endTime = newEndTime;
				Refresh();
			}
		}

		public string GetDisplayText()
		{
			if (float.IsInfinity(EndTime))
			{
				return "";
			}
			// Rounds up, so an end time of 12.3 at game time 10 shows "3"; an infinite end time
			// shows no number.
			return Mathf.CeilToInt(EndTime - SystemsManager.Instance.TimeManager.GameTime).ToString();
		}

		public void Refresh()
		{
			onUpdated?.Invoke();
		}
	}
}

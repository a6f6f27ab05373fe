/*
 * Pairs a serializable raid record (spawn position, unit references and summed unit value) with
 * the live Unit objects it refers to. CreateState builds that record from units. The constructor
 * resolves each stored reference back to a Unit through the map. RemoveUnit keeps the live set and
 * the reference set in step.
 */
using System.Collections.Generic;
using System.Linq;
using Infrastructure;
using RalsaNo.State;
using UnityEngine;

namespace RalsaNo
{
	public class ActiveRaid
	{
		protected State state;
		/// <summary>
		/// Value is the sum of each unit's type value, taken once here; RemoveUnit later leaves it
		/// unchanged.
		/// </summary>
		public static State CreateState(GridPosition spawnPos, HashSet<Unit> Units)
		{
			return new State
			{
				spawnPos = spawnPos,
				units = new HashSet<MapEntityComponentRefState>(Units.Select(x => x.GetObjectRef())),
				value = Units.Sum(x => x.Type.Value)
			};
		}
		
		public GridPosition SpawnPos { get { return state.spawnPos; } }
		public HashSet<Unit> Units { get; protected set; } 
		public float Value { get { return state.value; }}

		public ActiveRaid(State state, MapInstance map)
		{
			this.state = state;

			Units = new HashSet<Unit>();
			foreach (var unitRef in state.units)
			{
				Units.Add(map.GetObjectFromRef<Unit>(unitRef));
			}
		}

		public void RemoveUnit(Unit unit)
		{
			if (Units.Remove(unit))
			{
				// The reference set is pruned only when the unit was in the live set, and entries
				// are matched by entity id.
				state.units.RemoveWhere(x => x.objectId == unit.EntityId);
			}
		}

		public void RemoveStateFromSet(HashSet<State> statesSet)
		{
			statesSet.Remove(state);
		}

		#region Classes

		[System.Serializable]
		public class State
		{
			public GridPosition spawnPos;
			public HashSet<MapEntityComponentRefState> units;
			public float value;
		}

		#endregion Classes
	}
}

/*
 * Keeps a per-tile index of trap components and springs a trap when an enemy unit moves onto its
 * tile. Traps register through the component handler for every tile they cover, and the unit grid
 * event reads the index.
 */
using Infrastructure;
using UnityEngine;

namespace RalsaNo
{
	public class TrapSystem
	{
		protected MapInstance map;
		/// <summary>
		/// Sized to the map at construction and indexed as [x, y].
		/// </summary>
		protected MapObjectComponentTrap[,] traps;
		
		public TrapSystem(MapInstance map)
		{
			this.map = map;
			traps = new MapObjectComponentTrap[map.Size.x, map.Size.y];
			map.ObjectsManager.RegisterComponentHandler<MapObjectComponentTrap>(AddTrap, RemoveTrap);
			PubsubManager.Instance.onUnitGridChanged += UnitGridChanged;
		}

		private void AddTrap(MapObjectComponentTrap trap)
		{
			foreach (GridPosition position in trap.MapObject.Positions)
			{
				if (traps[position.x, position.y] != null)
				{
					// A tile holds one trap: the older trap's object is removed after logging, and
					// the new trap takes the cell.
					Utils.LogException("Added trap to a grid that already has one. Destroying old object. {0} / {1}", position, traps[position.x, position.y].MapObject.DebugName);
					map.ObjectsManager.RemoveObject(traps[position.x, position.y].MapObject);
				}
				traps[position.x, position.y] = trap;
			}
		}

		private void RemoveTrap(MapObjectComponentTrap trap)
		{
			foreach (GridPosition position in trap.MapObject.Positions)
			{
				// Only cells that still point at this trap are cleared, so removing a replaced
				// trap leaves the newer one in place.
				if (traps[position.x, position.y] == trap)
				{
					traps[position.x, position.y] = null;
				}
			}
		}
		
		private void UnitGridChanged(Unit unit, GridPosition oldPos, GridPosition newPos)
		{
			if (unit.Type.IsEnemy)
			{
				MapObjectComponentTrap trap = traps[newPos.x, newPos.y];
				if (trap != null)
				{
					map.ObjectsManager.RemoveObject(traps[newPos.x, newPos.y].MapObject);
					// The trap is held in a local before its object is removed, and its action
					// runs against the unit on the next frame.
					Utils.RunNextFrame(() => trap.Ability.Action.PerformActionTrap(trap, unit));
				}
			}
		}
	}
}

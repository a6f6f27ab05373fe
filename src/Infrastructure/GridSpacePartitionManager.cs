using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

namespace Infrastructure
{
	/// <summary>
	/// Buckets objects into square cells of quadSize tiles by world position, to answer what stands
	/// near a point without looking at every object. Positions outside the map go to the nearest
	/// edge cell. A moved object must be reported through ObjectMoved.
	/// </summary>
	public class GridSpacePartitionManager<T> where T : IHasGridPosition, IHasWorldPosition
	{
		protected int quadSize;
		protected int countX;
		protected int countY;
		protected HashSet<T>[,] cells;
		protected Dictionary<T, int> objectCells = new Dictionary<T, int>();

		public GridSpacePartitionManager(GridPosition size, int quadSize, IEnumerable<T> objects = null)
		{
			this.quadSize = Math.Max(1, quadSize);
			countX = Math.Max(1, (size.x + this.quadSize - 1) / this.quadSize);
			countY = Math.Max(1, (size.y + this.quadSize - 1) / this.quadSize);
			cells = new HashSet<T>[countX, countY];
			for (int x = 0; x < countX; x++)
			{
				for (int y = 0; y < countY; y++)
				{
					cells[x, y] = new HashSet<T>();
				}
			}
			if (objects != null)
			{
				foreach (var obj in objects)
				{
					AddObject(obj);
				}
			}
		}

		public int Count => objectCells.Count;

		public void AddObject(T obj)
		{
			RemoveObject(obj);
			int cell = GetCell(obj.WorldPosition);
			cells[cell % countX, cell / countX].Add(obj);
			objectCells[obj] = cell;
		}

		public void RemoveObject(T obj)
		{
			if (objectCells.TryGetValue(obj, out int cell))
			{
				cells[cell % countX, cell / countX].Remove(obj);
				objectCells.Remove(obj);
			}
		}

		/// <summary>Moves the object to the cell of its current position; unknown objects are added.</summary>
		public void ObjectMoved(T obj)
		{
			if (!objectCells.TryGetValue(obj, out int cell) || cell != GetCell(obj.WorldPosition))
			{
				AddObject(obj);
			}
		}

		public IEnumerable<T> GetAllObjects()
		{
			return objectCells.Keys;
		}

		/// <summary>Objects within range of source (inclusive) that pass filter.</summary>
		public IEnumerable<T> GetObjectsInRange(WorldPosition source, float range, Func<T, bool> filter = null)
		{
			float rangeSqr = range * range;
			int minX = CellIndex(source.x - range, countX), maxX = CellIndex(source.x + range, countX);
			int minY = CellIndex(source.y - range, countY), maxY = CellIndex(source.y + range, countY);
			for (int x = minX; x <= maxX; x++)
			{
				for (int y = minY; y <= maxY; y++)
				{
					foreach (var obj in cells[x, y])
					{
						if (source.GetDistanceSquared(obj.WorldPosition) <= rangeSqr && (filter == null || filter(obj)))
						{
							yield return obj;
						}
					}
				}
			}
		}

		/// <summary>Objects whose grid position is pos.</summary>
		public IEnumerable<T> GetObjectsInPos(GridPosStruct pos)
		{
			var cell = cells[CellIndex(pos.x + 0.5f, countX), CellIndex(pos.y + 0.5f, countY)];
			return cell.Where(o => o.GridPosition != null && o.GridPosition.x == pos.x && o.GridPosition.y == pos.y);
		}

		public IEnumerable<T> GetObjectsInPositions(HashSet<GridPosition> positions)
		{
			return positions.SelectMany(p => GetObjectsInPos(p.ToStruct()));
		}

		public void DebugPrint()
		{
			var sb = new System.Text.StringBuilder("Partition " + countX + "x" + countY + ", objects: " + Count);
			for (int y = countY - 1; y >= 0; y--)
			{
				sb.Append('\n');
				for (int x = 0; x < countX; x++)
				{
					sb.Append(cells[x, y].Count).Append(' ');
				}
			}
			Debug.Log(sb.ToString());
		}

		protected int GetCell(WorldPosition pos)
		{
			return CellIndex(pos.x, countX) + CellIndex(pos.y, countY) * countX;
		}

		protected int CellIndex(float coord, int count)
		{
			return Math.Clamp(Mathf.FloorToInt(coord / quadSize), 0, count - 1);
		}
	}
}

/*
 * Splits the map into square cells of quadSize tiles. Each object is listed in every cell its tile
 * rectangle touches, and objectRects remembers those cells for later removal. A range query visits
 * only the cells under the square around the source. It then tests each object's real distance,
 * and collects the matches in a set so objects spanning several cells count once.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

namespace Infrastructure
{
	/// <summary>
	/// Buckets objects that cover a rectangle of tiles into every square cell of quadSize tiles
	/// they touch; range queries measure to the nearest point of each rectangle.
	/// </summary>
	public class RectGridSpacePartitionManager<T> where T : IHasRect
	{
		protected int quadSize;
		protected int countX;
		protected int countY;
		protected HashSet<T>[,] cells;
		protected Dictionary<T, CellRect> objectRects = new Dictionary<T, CellRect>();

		public RectGridSpacePartitionManager(GridPosition size, int quadSize)
		{
			this.quadSize = Math.Max(1, quadSize);
			// This is a rounded-up division: a size of 10 with quadSize 4 gives 3 cells.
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
		}

		public void AddObject(T obj)
		{
			// Clearing any earlier entry first means re-adding a moved object drops it from its
			// old cells.
			RemoveObject(obj);
			var rect = new CellRect(CellIndex(obj.BotLeft.x, countX), CellIndex(obj.BotLeft.y, countY), CellIndex(obj.TopRight.x, countX), CellIndex(obj.TopRight.y, countY));
			objectRects[obj] = rect;
			ForCells(rect, c => c.Add(obj));
		}

		public void RemoveObject(T obj)
		{
			if (objectRects.TryGetValue(obj, out var rect))
			{
				ForCells(rect, c => c.Remove(obj));
				objectRects.Remove(obj);
			}
		}

		/// <summary>Objects whose rectangle comes within range of source, each once.</summary>
		public IEnumerable<T> GetObjectsInRange(WorldPosition source, float range)
		{
			float rangeSqr = range * range;
			var found = new HashSet<T>();
			// Corners outside the map are clamped by CellIndex onto edge cells, so the loop never
			// leaves the array.
			var rect = new CellRect(CellIndex(Mathf.FloorToInt(source.x - range), countX), CellIndex(Mathf.FloorToInt(source.y - range), countY),
				CellIndex(Mathf.FloorToInt(source.x + range), countX), CellIndex(Mathf.FloorToInt(source.y + range), countY));
			ForCells(rect, c =>
			{
				foreach (var obj in c)
				{
					// A tile rectangle spans from BotLeft to TopRight + 1 in world units. The
					// clamp finds its nearest point to source, giving a distance of 0 when source
					// is inside.
					float dx = source.x - Mathf.Clamp(source.x, obj.BotLeft.x, obj.TopRight.x + 1);
					float dy = source.y - Mathf.Clamp(source.y, obj.BotLeft.y, obj.TopRight.y + 1);
					if (dx * dx + dy * dy <= rangeSqr)
					{
						found.Add(obj);
					}
				}
			});
			return found;
		}

		protected void ForCells(CellRect rect, Action<HashSet<T>> action)
		{
			for (int x = rect.minX; x <= rect.maxX; x++)
			{
				for (int y = rect.minY; y <= rect.maxY; y++)
				{
					action(cells[x, y]);
				}
			}
		}

		protected int CellIndex(int coord, int count)
		{
			// Coordinate 9 with quadSize 4 falls in cell 2. Coordinates past either edge clamp to
			// the first or last cell.
			return Math.Clamp(coord / quadSize, 0, count - 1);
		}

		protected struct CellRect
		{
			public int minX, minY, maxX, maxY;

			public CellRect(int minX, int minY, int maxX, int maxY)
			{
				this.minX = minX;
				this.minY = minY;
				this.maxX = maxX;
				this.maxY = maxY;
			}
		}
	}
}

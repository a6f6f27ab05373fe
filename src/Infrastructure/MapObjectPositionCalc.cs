using System;
using System.Collections.Generic;
using UnityEngine;

namespace Infrastructure
{
	/// <summary>
	/// Footprint of an object of a size in tiles placed at a world centre with a rotation in quarter
	/// turns; odd rotations swap width and height. With snap the centre moves so the footprint
	/// lines up with whole tiles.
	/// </summary>
	public class MapObjectPositionCalc
	{
		public WorldPosition center;
		/// <summary>Size after rotation.</summary>
		public GridPosition size;
		public GridPosition botLeft;
		public GridPosition topRight;
		public List<GridPosition> gridPositions;

		public MapObjectPositionCalc(WorldPosition center, GridPosition size, int rotation = 0, bool snap = true)
		{
			this.size = rotation % 2 != 0 ? new GridPosition(size.y, size.x) : size;
			botLeft = new GridPosition(Mathf.FloorToInt(center.x - this.size.x / 2f + 0.5f), Mathf.FloorToInt(center.y - this.size.y / 2f + 0.5f));
			topRight = new GridPosition(botLeft.x + this.size.x - 1, botLeft.y + this.size.y - 1);
			this.center = snap ? new WorldPosition(botLeft.x + this.size.x / 2f, botLeft.y + this.size.y / 2f) : center;
			gridPositions = new List<GridPosition>(this.size.x * this.size.y);
			for (int x = botLeft.x; x <= topRight.x; x++)
			{
				for (int y = botLeft.y; y <= topRight.y; y++)
				{
					gridPositions.Add(new GridPosition(x, y));
				}
			}
		}

		/// <summary>The footprint tile closest to other.</summary>
		public GridPosition GetClosestPosition(GridPosition other)
		{
			return new GridPosition(Math.Clamp(other.x, botLeft.x, topRight.x), Math.Clamp(other.y, botLeft.y, topRight.y));
		}

		public GridPosition GetClosestPosition(int x, int y)
		{
			return GetClosestPosition(new GridPosition(x, y));
		}

		/// <summary>The point of the footprint's area closest to pos; pos itself when inside.</summary>
		public WorldPosition GetClosestWorldPosition(WorldPosition pos)
		{
			return new WorldPosition(Mathf.Clamp(pos.x, botLeft.x, topRight.x + 1), Mathf.Clamp(pos.y, botLeft.y, topRight.y + 1));
		}
	}
}

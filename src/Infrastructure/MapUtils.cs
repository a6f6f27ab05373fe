using System;
using System.Collections.Generic;
using UnityEngine;

namespace Infrastructure
{
	/// <summary>
	/// Grid helpers. Rotations 0-3 turn clockwise from up (grid +y, the engine's +z) in 90 degree
	/// steps, like direction indexes. "Multiplied" distances count a straight step as 100 and a
	/// diagonal one as the given cost (141 for about 100 times the square root of 2).
	/// </summary>
	public static class MapUtils
	{
		public static bool IsInBounds(int x, int y, int sizeX, int sizeY) => x >= 0 && y >= 0 && x < sizeX && y < sizeY;

		public static bool IsInBounds(GridPosition pos, GridPosition size) => IsInBounds(pos.x, pos.y, size.x, size.y);

		public static bool IsInBounds<T>(int x, int y, T[,] grid) => IsInBounds(x, y, grid.GetLength(0), grid.GetLength(1));

		/// <summary>Whether pos lies in the rectangle with corners a and b, given in any order.</summary>
		public static bool IsInBoundsSorted(GridPosition a, GridPosition b, GridPosition pos)
		{
			return pos.x >= Math.Min(a.x, b.x) && pos.x <= Math.Max(a.x, b.x) && pos.y >= Math.Min(a.y, b.y) && pos.y <= Math.Max(a.y, b.y);
		}

		/// <summary>Calls action for each tile of the rectangle with corners a and b (any order) that lies on the map.</summary>
		public static void IterateSquareGrid(IMapInstance map, GridPosition a, GridPosition b, Action<int, int> action)
		{
			for (int x = Math.Max(0, Math.Min(a.x, b.x)); x <= Math.Min(map.Size.x - 1, Math.Max(a.x, b.x)); x++)
			{
				for (int y = Math.Max(0, Math.Min(a.y, b.y)); y <= Math.Min(map.Size.y - 1, Math.Max(a.y, b.y)); y++)
				{
					action(x, y);
				}
			}
		}

		public static float GetDistanceSquared(float x1, float y1, float x2, float y2)
		{
			float dx = x2 - x1, dy = y2 - y1;
			return dx * dx + dy * dy;
		}

		public static float GetDistanceSquared(WorldPosition a, WorldPosition b) => GetDistanceSquared(a.x, a.y, b.x, b.y);

		public static int GetDistanceSquared(GridPosition a, GridPosition b) => a.GetDistanceSquared(b);

		/// <summary>Steps from a to (x, y): king moves with diagonals, else orthogonal moves only.</summary>
		public static int GetDistanceInSteps(GridPosition a, int x, int y, bool allowDiagonal)
		{
			int dx = Math.Abs(x - a.x), dy = Math.Abs(y - a.y);
			return allowDiagonal ? Math.Max(dx, dy) : dx + dy;
		}

		public static int GetDistanceMultiplied(int dx, int dy, int diagonalCost)
		{
			dx = Math.Abs(dx);
			dy = Math.Abs(dy);
			return Math.Min(dx, dy) * diagonalCost + Math.Abs(dx - dy) * DijkstraPathCalculator.StraightCost;
		}

		public static int GetDistanceMultiplied(GridPosition a, GridPosition b, int diagonalCost) => GetDistanceMultiplied(b.x - a.x, b.y - a.y, diagonalCost);

		public static int GetDistanceMultiplied(GridPosStruct a, GridPosStruct b, int diagonalCost) => GetDistanceMultiplied(b.x - a.x, b.y - a.y, diagonalCost);

		/// <summary>The tiles within the multiplied distance of center, center itself only with includeSelf.</summary>
		public static List<GridPosStruct> GetNeighbors(GridPosStruct center, float distance, bool includeSelf = false)
		{
			var result = new List<GridPosStruct>();
			int reach = Mathf.FloorToInt(distance / 100f);
			for (int dx = -reach; dx <= reach; dx++)
			{
				for (int dy = -reach; dy <= reach; dy++)
				{
					if ((dx != 0 || dy != 0 || includeSelf) && GetDistanceMultiplied(dx, dy, DijkstraPathCalculator.DiagonalCost) <= distance)
					{
						result.Add(new GridPosStruct(center.x + dx, center.y + dy));
					}
				}
			}
			return result;
		}

		/// <summary>The tiles around an object's footprint within the multiplied distance of it (100: the four sides).</summary>
		public static List<GridPosition> GetNeighbors(MapObjectPositionCalc calc, int distance)
		{
			var result = new List<GridPosition>();
			int reach = distance / 100;
			for (int x = calc.botLeft.x - reach; x <= calc.topRight.x + reach; x++)
			{
				for (int y = calc.botLeft.y - reach; y <= calc.topRight.y + reach; y++)
				{
					var pos = new GridPosition(x, y);
					int d = GetDistanceMultiplied(calc.GetClosestPosition(pos), pos, DijkstraPathCalculator.DiagonalCost);
					if (d > 0 && d <= distance)
					{
						result.Add(pos);
					}
				}
			}
			return result;
		}

		/// <summary>A random tile on the border of a map of the given size.</summary>
		public static GridPosition GetRandomEdgeTile(GridPosition size)
		{
			int along = RandomGenerator.StaticInt(0, 2 * (size.x + size.y) - 4);
			if (along < size.x)
			{
				return new GridPosition(along, 0);
			}
			along -= size.x;
			if (along < size.x)
			{
				return new GridPosition(along, size.y - 1);
			}
			along -= size.x;
			return new GridPosition(along < size.y - 2 ? 0 : size.x - 1, 1 + along % (size.y - 2));
		}

		public static WorldPosition GetClosestWorldPosition(GridPosition tile, WorldPosition pos) => tile.GetClosestWorldPosition(pos);

		public static bool ExactPositionsEqual(WorldPosition a, WorldPosition b) => a.x == b.x && a.y == b.y;

		/// <summary>The engine rotation that faces from from to to.</summary>
		public static Vector3 GetEulerBetweenPositions(WorldPosition from, WorldPosition to)
		{
			return new Vector3(0f, Utils.AngleFromVector((to - from).ToVector3()), 0f);
		}

		public static Vector3 RotationToEuler(int rotation) => new Vector3(0f, rotation * 90f, 0f);

		/// <summary>The grid step that rotation faces: 0 up, 1 right, 2 down, 3 left.</summary>
		public static GridPosition RotationToDirection(this int rotation) => MapSearcher.directNeighbors[(rotation % 4 + 4) % 4];
	}
}

using System;
using UnityEngine;

namespace Infrastructure
{
	/// <summary>
	/// Voronoi regions over a grid of anchors: anchor (qx, qy) sits in the middle of its cell of the
	/// grid, moved at random by up to variation/2 of a cell along each axis. Each region's biome is
	/// its linear index (qx + qy * count.x) unless set otherwise.
	/// </summary>
	public class VoronoiMap : IVoronoiMap
	{
		protected GridPosition count;
		protected Vector2[,] anchors;
		protected int[,] tileQuadrants;
		protected int[,] biomes;

		public int SizeX { get; protected set; }
		public int SizeY { get; protected set; }
		public GridPosition QuadrantCount => count;

		public VoronoiMap(int sizeX, int sizeY, GridPosition quadrantCount, float variation, RandomGenerator random)
		{
			SizeX = sizeX;
			SizeY = sizeY;
			count = new GridPosition(Math.Clamp(quadrantCount.x, 1, sizeX), Math.Clamp(quadrantCount.y, 1, sizeY));
			float cellX = (float)sizeX / count.x, cellY = (float)sizeY / count.y;
			anchors = new Vector2[count.x, count.y];
			biomes = new int[count.x, count.y];
			for (int qx = 0; qx < count.x; qx++)
			{
				for (int qy = 0; qy < count.y; qy++)
				{
					anchors[qx, qy] = new Vector2((qx + 0.5f + (random.GetRandomValue() - 0.5f) * variation) * cellX,
						(qy + 0.5f + (random.GetRandomValue() - 0.5f) * variation) * cellY);
					biomes[qx, qy] = qx + qy * count.x;
				}
			}
			tileQuadrants = new int[sizeX, sizeY];
			for (int x = 0; x < sizeX; x++)
			{
				for (int y = 0; y < sizeY; y++)
				{
					int cx = Math.Min((int)(x / cellX), count.x - 1), cy = Math.Min((int)(y / cellY), count.y - 1);
					float best = float.MaxValue;
					for (int qx = Math.Max(0, cx - 2); qx <= Math.Min(count.x - 1, cx + 2); qx++)
					{
						for (int qy = Math.Max(0, cy - 2); qy <= Math.Min(count.y - 1, cy + 2); qy++)
						{
							float dx = anchors[qx, qy].x - x - 0.5f, dy = anchors[qx, qy].y - y - 0.5f;
							if (dx * dx + dy * dy < best)
							{
								best = dx * dx + dy * dy;
								tileQuadrants[x, y] = qx + qy * count.x;
							}
						}
					}
				}
			}
		}

		public GridPosition GetTileAnchorQuadrant(int x, int y)
		{
			int q = tileQuadrants[x, y];
			return new GridPosition(q % count.x, q / count.x);
		}

		/// <summary>Linear region index of the tile, qx + qy * QuadrantCount.x.</summary>
		public int GetTileQuadrantIndex(int x, int y)
		{
			return tileQuadrants[x, y];
		}

		/// <summary>The anchor tile of a region.</summary>
		public GridPosition GetAnchor(GridPosition quadrant)
		{
			var a = anchors[quadrant.x, quadrant.y];
			return new GridPosition(Math.Clamp((int)a.x, 0, SizeX - 1), Math.Clamp((int)a.y, 0, SizeY - 1));
		}

		public int GetTileBiome(GridPosition pos)
		{
			var q = GetTileAnchorQuadrant(pos.x, pos.y);
			return biomes[q.x, q.y];
		}

		public void SetBiome(GridPosition quadrant, int biome)
		{
			biomes[quadrant.x, quadrant.y] = biome;
		}
	}
}

using System.Collections.Generic;
using UnityEngine;

namespace Infrastructure
{
	/// <summary>
	/// Flow field toward the nearest target over weighted tiles, with a crowd cost added where
	/// units stand still or move slowly, so that crowds spread over other routes. Each tile's cost
	/// is its weight (100 for a plain tile) plus the crowd cost; a step costs the mean of its two
	/// tiles, times 1.41 for a diagonal. Blocked tiles are never entered; targets are reached even
	/// when blocked. One calculation may run on a worker thread while another thread fetches the
	/// last finished result.
	/// </summary>
	public class ContinuumFlowFieldGenerator
	{
		public class Settings
		{
			public bool[,] blocked;
			/// <summary>Crowd cost of one unit standing fully in a tile, before the weight multiplier.</summary>
			public float crowdednessMultiplier;
			public float crowdCostToWeightMultiplier;
			/// <summary>Reference speed: a unit moving this fast adds half the crowd cost of a standing one.</summary>
			public float unitSpeed;
			/// <summary>Upper limit of the crowd cost of a tile, in weight units (100 = one plain tile).</summary>
			public int maxCrowdPrice;
			/// <summary>Tiles settled before the search stops; 0 for no limit.</summary>
			public int maxSteps;
		}

		protected GridPosition size;
		protected Settings settings;
		protected readonly object resultLock = new object();
		protected WorldPosition[,] lastFlowField;
		protected GridPosStruct[,] lastParents;

		public bool LastCalcChanged { get; protected set; }

		public ContinuumFlowFieldGenerator(GridPosition size, Settings settings)
		{
			this.size = size;
			this.settings = settings;
		}

		/// <summary>Hands out the last finished field and parents, and clears LastCalcChanged.</summary>
		public void FetchLastCalc(out WorldPosition[,] flowField, out GridPosStruct[,] parents)
		{
			lock (resultLock)
			{
				flowField = lastFlowField;
				parents = lastParents;
				LastCalcChanged = false;
			}
		}

		/// <summary>
		/// Each tile's flow is the offset to its parent, the next tile toward the nearest target
		/// (e.g. (1, 0) for the tile to the right); targets and unreachable tiles get null and
		/// GridPosStruct.Null.
		/// </summary>
		public void CalculateFlowField(int[,] weights, IEnumerable<GridPosStruct> targets, ContinuumEntity[] units)
		{
			var costs = GetTileCosts(weights, units);
			var blocked = settings.blocked;
			var distances = new float[size.x, size.y];
			var parents = new GridPosStruct[size.x, size.y];
			for (int x = 0; x < size.x; x++)
			{
				for (int y = 0; y < size.y; y++)
				{
					distances[x, y] = float.MaxValue;
					parents[x, y] = GridPosStruct.Null;
				}
			}
			var open = new PriorityQueue<GridPosStruct, float>();
			foreach (var t in targets)
			{
				if (t.IsInBounds(size))
				{
					distances[t.x, t.y] = 0f;
					open.Enqueue(t, 0f);
				}
			}
			int settled = 0;
			while (open.TryDequeue(out var node, out float dist))
			{
				if (dist > distances[node.x, node.y])
				{
					continue;
				}
				if (settings.maxSteps > 0 && ++settled > settings.maxSteps)
				{
					break;
				}
				for (int dx = -1; dx <= 1; dx++)
				{
					for (int dy = -1; dy <= 1; dy++)
					{
						int nx = node.x + dx, ny = node.y + dy;
						if ((dx == 0 && dy == 0) || IsBlocked(blocked, nx, ny))
						{
							continue;
						}
						bool diagonal = dx != 0 && dy != 0;
						if (diagonal && (IsBlocked(blocked, nx, node.y) || IsBlocked(blocked, node.x, ny)))
						{
							continue;
						}
						float nd = dist + (costs[node.x, node.y] + costs[nx, ny]) * (diagonal ? 0.705f : 0.5f);
						if (nd < distances[nx, ny])
						{
							distances[nx, ny] = nd;
							parents[nx, ny] = node;
							open.Enqueue(new GridPosStruct(nx, ny), nd);
						}
					}
				}
			}
			var flow = new WorldPosition[size.x, size.y];
			for (int x = 0; x < size.x; x++)
			{
				for (int y = 0; y < size.y; y++)
				{
					var p = parents[x, y];
					flow[x, y] = p == GridPosStruct.Null ? null : new WorldPosition(p.x - x, p.y - y);
				}
			}
			lock (resultLock)
			{
				lastFlowField = flow;
				lastParents = parents;
				LastCalcChanged = true;
			}
		}

		/// <summary>
		/// Weight plus crowd cost per tile. Each unit is spread over the four tiles nearest to it by
		/// bilinear shares, counting 1 when standing and less the faster it moves.
		/// </summary>
		protected float[,] GetTileCosts(int[,] weights, ContinuumEntity[] units)
		{
			var crowd = new float[size.x, size.y];
			foreach (var unit in units ?? new ContinuumEntity[0])
			{
				float speedShare = settings.unitSpeed > 0f ? Mathf.Clamp01(unit.velocity.magnitude / settings.unitSpeed) : 0f;
				float amount = 1f - 0.5f * speedShare;
				float fx = unit.position.x - 0.5f, fy = unit.position.y - 0.5f;
				int x0 = Mathf.FloorToInt(fx), y0 = Mathf.FloorToInt(fy);
				float tx = fx - x0, ty = fy - y0;
				AddCrowd(crowd, x0, y0, amount * (1 - tx) * (1 - ty));
				AddCrowd(crowd, x0 + 1, y0, amount * tx * (1 - ty));
				AddCrowd(crowd, x0, y0 + 1, amount * (1 - tx) * ty);
				AddCrowd(crowd, x0 + 1, y0 + 1, amount * tx * ty);
			}
			var costs = new float[size.x, size.y];
			float mul = settings.crowdednessMultiplier * settings.crowdCostToWeightMultiplier;
			for (int x = 0; x < size.x; x++)
			{
				for (int y = 0; y < size.y; y++)
				{
					costs[x, y] = (weights == null ? 100 : weights[x, y]) + Mathf.Min(settings.maxCrowdPrice, crowd[x, y] * mul);
				}
			}
			return costs;
		}

		protected void AddCrowd(float[,] crowd, int x, int y, float amount)
		{
			if (x >= 0 && y >= 0 && x < size.x && y < size.y)
			{
				crowd[x, y] += amount;
			}
		}

		protected bool IsBlocked(bool[,] blocked, int x, int y)
		{
			return x < 0 || y < 0 || x >= size.x || y >= size.y || (blocked != null && blocked[x, y]);
		}
	}
}

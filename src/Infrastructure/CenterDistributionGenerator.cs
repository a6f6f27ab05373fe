using System;
using System.Collections.Generic;

namespace Infrastructure
{
	/// <summary>
	/// Spreads centres over a region: candidates are free tiles at a set distance inside the
	/// region's border; centres are picked from them at random, each dropping the candidates closer
	/// than the separation, until none are left.
	/// </summary>
	public class CenterDistributionGenerator
	{
		public class CenterDistributionData
		{
			public int minDistanceFromBorders;
			public int maxDistanceFromBorders;
			public float separationBetweenCenters;

			public CenterDistributionData()
			{
			}

			/// <summary>Reads "min-distance-from-border", "max-distance-from-border" and "separation".</summary>
			public CenterDistributionData(ConfigEntity config)
			{
				minDistanceFromBorders = config.GetValue<int>("min-distance-from-border");
				maxDistanceFromBorders = config.GetValue<int>("max-distance-from-border");
				separationBetweenCenters = config.GetValue<float>("separation");
			}
		}

		protected GridPosition size;
		protected CenterDistributionData data;

		public CenterDistributionGenerator(GridPosition size, CenterDistributionData data)
		{
			this.size = size;
			this.data = data;
		}

		/// <summary>
		/// Picks centres among freeTiles by their distance from the border of allTiles. Each centre
		/// is taken out of freeTiles and handed to onCenter, which may claim more free tiles, before
		/// the next pick.
		/// </summary>
		public HashSet<GridPosition> Generate(HashSet<GridPosition> allTiles, HashSet<GridPosition> freeTiles, Action<GridPosition> onCenter)
		{
			var result = new HashSet<GridPosition>();
			var candidates = new DistanceFromBorderSearcher(allTiles, data.minDistanceFromBorders, data.maxDistanceFromBorders, size).GetTiles();
			float separationSqr = data.separationBetweenCenters * data.separationBetweenCenters;
			while (true)
			{
				candidates.RemoveAll(x => !freeTiles.Contains(x));
				if (candidates.Count == 0)
				{
					return result;
				}
				var center = candidates[RandomGenerator.StaticInt(0, candidates.Count)];
				result.Add(center);
				freeTiles.Remove(center);
				onCenter(center);
				candidates.RemoveAll(x => x.GetDistanceSquared(center) < separationSqr);
			}
		}
	}
}

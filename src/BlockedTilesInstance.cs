/*
 * Bundles an id, an entity filter and a two-dimensional grid of flags marking which tiles that
 * filter blocks.
 */
using Infrastructure;

using GridPosition = Infrastructure.GridPosition;

namespace RalsaNo
{
	public class BlockedTilesInstance
	{
		public int id;
		public EntityFilterType filter;
		public bool[,] blockedTiles;

		public BlockedTilesInstance(int id, EntityFilterType filter, bool[,] blockedTiles)
		{
			this.id = id;
			this.filter = filter;
			this.blockedTiles = blockedTiles;
		}
	}
}

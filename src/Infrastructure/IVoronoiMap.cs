namespace Infrastructure
{
	/// <summary>
	/// A map of SizeX by SizeY tiles split into Voronoi regions ("quadrants"), one per anchor point
	/// of a QuadrantCount grid; every tile belongs to the region of its nearest anchor.
	/// </summary>
	public interface IVoronoiMap
	{
		int SizeX { get; }
		int SizeY { get; }
		GridPosition QuadrantCount { get; }

		/// <summary>Grid index of the region the tile belongs to.</summary>
		GridPosition GetTileAnchorQuadrant(int x, int y);

		/// <summary>Biome id of the tile's region.</summary>
		int GetTileBiome(GridPosition pos);
	}
}

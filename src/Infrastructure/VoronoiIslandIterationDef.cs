namespace Infrastructure
{
	/// <summary>
	/// One growth round of ConnectedIslandsMapGenerator: islands are cut from a Voronoi map whose
	/// cells take one of the guide sizes (in tiles), and between maxIslandsMin and maxIslandsMax
	/// of them (both included) are added.
	/// </summary>
	public class VoronoiIslandIterationDef
	{
		public GridPosition[] guideSizes;
		public int maxIslandsMin;
		public int maxIslandsMax;
	}
}

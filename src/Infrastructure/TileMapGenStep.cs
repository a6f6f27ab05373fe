namespace Infrastructure
{
	/// <summary>
	/// One step of a TileBasedMapGenerator, made from its entry in the generator's config; steps
	/// hand results to later steps through the generator's named data.
	/// </summary>
	public abstract class TileMapGenStep
	{
		protected TileBasedMapGenerator gen;
		protected ConfigEntity config;

		protected TypesManager TypesManager => gen.TypesManager;

		public TileMapGenStep(TileBasedMapGenerator gen, ConfigEntity config)
		{
			this.gen = gen;
			this.config = config;
		}

		public abstract void PerformStep();

		/// <summary>Maps terrain keys to the ids that generated terrain grids hold.</summary>
		protected IdMapper<string> GetTerrainMapper()
		{
			return gen.GetData<IdMapper<string>>(TileBasedMapGenerator.TerrainIdsName);
		}
	}
}

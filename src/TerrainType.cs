/*
 * Holds a terrain's rendering settings from the "terrains" config: texture and minimap texture
 * names, an optional normal map and its strength, the texture variation grid, tiling and priority.
 */
using Infrastructure;

namespace RalsaNo
{
    public class TerrainType : TypeBase
    {
        public string TextureName { get; private set; }
        public string MinimapTextureName { get; private set; }
        public string NormalName { get; private set; }
        public float NormalStrength { get; private set; }
        public GridPosition TextureVariations { get; private set; }
        public int TilesPerTexture { get; private set; }
        public int TerrainPriority { get; private set; }

        protected override string TypeConfigKey => "terrains";

        public override void LoadFromConfig()
        {
            base.LoadFromConfig();

            // Texture and minimap texture are read without a default, unlike the other fields,
            // which all fall back.
            TextureName = configEntity.GetValue<string>(ConfigConstants.PropertyTexture);
            MinimapTextureName = configEntity.GetValue<string>("minimap-texture");
            NormalName = configEntity.GetValueOrDefault<string>(ConfigConstants.PropertyNormal);
            NormalStrength = configEntity.GetValueOrDefault("normalstrength", 1f);
            // Defaults are one variation (GridPosition.One), 24 tiles per texture, normal strength
            // 1 and priority 0.
            TextureVariations = configEntity.GetValueOrDefault("variations", GridPosition.One);
            TilesPerTexture = configEntity.GetValueOrDefault("tilespertexture", 24);
            TerrainPriority = configEntity.GetValueOrDefault(ConfigConstants.PropertyPriority, 0);
        }
    }
}

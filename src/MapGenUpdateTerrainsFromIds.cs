/*
 * Rewrites the terrains of a MapInstance already stored under the "result" key rather than
 * creating a new map. Config terrain ids are translated to TerrainType ids as in
 * MapGenTerrainsFromIds. The islands map (if named), the terrain grid and the raid plan are then
 * applied to the instance in that order.
 */
using System.Collections.Generic;
using Infrastructure;
using SystemsManager = RalsaNo.SystemsManager;

namespace RalsaNo {
  public class MapGenUpdateTerrainsFromIds : TileMapGenStep {
    protected RandomGenerator random;
    protected string terrainIdsName;
    protected string mapName;
    protected string islandsMapName;
    protected string paramsName;

    public MapGenUpdateTerrainsFromIds(TileBasedMapGenerator gen, ConfigEntity config) : base(gen, config) {
      terrainIdsName = config.GetValue<string>("terrain-ids");
      // Names an existing map that is read and changed in place; nothing new is stored under this
      // key.
      mapName = config.GetValue<string>("result");
      islandsMapName = config.GetValueOrDefault<string>("islandsmap", null);
      paramsName = config.GetValue<string>("paramsname");
    }

    public override void PerformStep() {
      var map = new int[gen.size.x, gen.size.y];

      var terrainIds = gen.GetData<int[,]>(terrainIdsName);
      var configIdMapper = new Dictionary<int, int>();
      foreach (var terrainMappings in GetTerrainMapper().GetAllMappings()) {
        configIdMapper[terrainMappings.Value] = gen.TypesManager.GetByKey<TerrainType>(terrainMappings.Key).Id;
      }
      for (var x = 0; x < gen.size.x; ++x) {
        for (var y = 0; y < gen.size.y; ++y) {
          // An unmapped config id throws KeyNotFoundException before the instance is touched.
          map[x, y] = configIdMapper[terrainIds[x, y]];
        }
      }
      var instance = gen.GetData<MapInstance>(mapName);
      if (islandsMapName != null) {
        instance.SetIslandsMap(gen.GetData<IslandsMap.State>(islandsMapName));
      }
      instance.SetTerrains(map);
      var paramsData = gen.GetData<MapGenParams>(paramsName);
      instance.SetRaidPlan(paramsData);
    }
  }
}

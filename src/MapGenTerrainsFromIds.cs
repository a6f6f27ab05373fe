/*
 * Turns the generator's int[,] of config terrain ids into a new city map. The terrain mapper's
 * pairs are inverted into config id to TerrainType.Id, and every cell is translated. The map is
 * then created with the params data, given the islands map when one is named and a raid plan, and
 * stored under the result name.
 */
using System.Collections.Generic;
using Infrastructure;
using SystemsManager = RalsaNo.SystemsManager;

namespace RalsaNo {
  public class MapGenTerrainsFromIds : TileMapGenStep {
    protected RandomGenerator random;
    protected string terrainIdsName;
    protected string resultName;
    protected string islandsMapName;
    protected string paramsName;

    public MapGenTerrainsFromIds(TileBasedMapGenerator gen, ConfigEntity config) : base(gen, config) {
      terrainIdsName = config.GetValue<string>("terrain-ids");
      resultName = config.GetValue<string>("result");
      islandsMapName = config.GetValueOrDefault<string>("islandsmap", null);
      paramsName = config.GetValue<string>("paramsname");
    }

    public override void PerformStep() {
      var map = new int[gen.size.x, gen.size.y];

      var terrainIds = gen.GetData<int[,]>(terrainIdsName);
      var configIdMapper = new Dictionary<int, int>();
      // Each mapping's value is the config id and its key the terrain type key; a later duplicate
      // value overwrites an earlier one.
      foreach (var terrainMappings in GetTerrainMapper().GetAllMappings()) {
        configIdMapper[terrainMappings.Value] = gen.TypesManager.GetByKey<TerrainType>(terrainMappings.Key).Id;
      }
      for (var x = 0; x < gen.size.x; ++x) {
        for (var y = 0; y < gen.size.y; ++y) {
          // A config id with no mapping makes the dictionary indexer throw KeyNotFoundException,
          // which stops the step.
          map[x, y] = configIdMapper[terrainIds[x, y]];
        }
      }
      var paramsData = gen.GetData<MapGenParams>(paramsName);
      var cityMap = SystemsManager.Instance.MapManager.CreateCityMap(gen.size, map, paramsData);
      if (islandsMapName != null) {
        cityMap.SetIslandsMap(gen.GetData<IslandsMap.State>(islandsMapName));
      }
      cityMap.SetRaidPlan(paramsData);
      gen.SetData(resultName, cityMap);
    }
  }
}

/*
 * Scatters blocker objects over a map as a map-generation step. It copies the map into a grid of
 * terrain ids and marks tiles that already hold objects as -1. This grid, the blocker terrain id
 * and the distribution settings go to BlockerGenerator. Each blocker it returns becomes a map
 * object chosen at random from the configured list for its size.
 */
using System.Linq;
using System;
using Infrastructure;

namespace RalsaNo
{
    public class MapGenBlockerObjects : TileMapGenStep
    {
        /// <summary>
        /// When set, PerformStep returns at once and the map is left untouched.
        /// </summary>
        public static bool skip;
        protected string blockerTerrain;
        protected string mapName;

        /// <summary>
        /// Candidate object types indexed by size 0 to 3, read from the sets "objects.s0" to
        /// "objects.s3".
        /// </summary>
        protected MapObjectType[][] objectsPerSize;

        public MapGenBlockerObjects(TileBasedMapGenerator gen, ConfigEntity config) : base(gen, config)
        {
            blockerTerrain = config.GetValue<string>("blocker-terrain");
            mapName = config.GetValue<string>("mapname");

            objectsPerSize = new MapObjectType[4][];
            for (int i = 0; i < 4; i++)
            {
                var data = ConfigUtils.ParseSet(config, "objects.s" + i);
                objectsPerSize[i] = data.Select(x => TypesManager.GetByKey<MapObjectType>(x)).ToArray();
            }
        }

        public override void PerformStep()
        {
            if (skip)
                return;
            var map = gen.GetData<MapInstance>(mapName);
            var mapSize = map.Size;
            var terrainData = new int[mapSize.x, mapSize.y];
            // The grid is indexed [x, y] to match the map's size and tile coordinates.
            for (int i = 0; i < mapSize.x; i++)
            {
                for (int j = 0; j < mapSize.y; j++)
                {
                    terrainData[i, j] = map.GetTerrainIntile(i, j).Id;
                    // An occupied tile is stored as -1 instead of its terrain id, so the generator
                    // can tell it apart from every real terrain.
                    if (!map.ObjectsManager.GetObjectsInTile(new GridPosition(i, j)).IsEmpty())
                        terrainData[i, j] = -1;
                }
            }

            // Large and medium blockers are spread around centres, smaller ones are placed around
            // larger ones or in clusters, and the border limits bound small blockers per border
            // tile.
            var distributionData = new BlockerGenerator.BlockerDistributionData()
            {
                largeDistributionData = new CenterDistributionGenerator.CenterDistributionData(config.GetChild("large-dist", false)),
                mediumDistributionAroundLarge = new BlockerGenerator.SurroundingDistributionData(config.GetChild("med-around-large", false)),
                smallDistributionAroundLarge = new BlockerGenerator.SurroundingDistributionData(config.GetChild("small-around-large", false)),
                mediumDistributionData = new CenterDistributionGenerator.CenterDistributionData(config.GetChild("med-dist", false)),
                smallDistributionAroundMedium = new BlockerGenerator.SurroundingDistributionData(config.GetChild("small-around-med", false)),
                mediumClusterData = new BlockerGenerator.ClusterDistributionData(config.GetChild("med-cluster", false)),
                smallClusterData = new BlockerGenerator.ClusterDistributionData(config.GetChild("small-cluster", false)),
                minSmallPerTileOnBorder = config.GetValue<int>("min-small-in-borders"),
                maxSmallPertileAroundBorder = config.GetValue<int>("max-small-in-borders"),
            };
            var generator = new BlockerGenerator(terrainData, Infrastructure.TypesManager.GetByKeyWithNull<TerrainType>(blockerTerrain).Id, distributionData);
            // Each result pairs a position with a size index and a rotation, and both feed
            // straight into the new object's state.
            foreach (var pair in generator.GetBlockers())
            {
                var type = GetObjectOfSize(pair.Value.obj);
                map.AddMapObject(type.CreateObjectState(pair.Key, pair.Value.rotation));
            }
        }

        private MapObjectType GetObjectOfSize(int size)
        {
            // UnityEngine.Random.Range with integers excludes its upper bound, so any entry of the
            // size's list can be chosen with equal chance, and the size must be 0 to 3.
            return this.objectsPerSize[size][UnityEngine.Random.Range(0, this.objectsPerSize[size].Length)];
        }
    }
}

/*
 * Base for terrain generators that fill a grid of coarse terrain cells, each covering
 * tilesPerTerrain map tiles on a side. CreateGenerator picks the concrete class by name from
 * config through reflection. The map is generated lazily and once: GetTileBiomes and
 * GetTilesPerTerrain both trigger GenerateMap, which allocates the grid and hands it to the
 * subclass's GenerateMapInternal.
 */
using Infrastructure;
using System;
using System.Linq;
using UnityEngine;

namespace RalsaNo
{
    public abstract class TerrainGeneratorBase
    {
        protected GridPosition mapSize;
        protected GridPosition terrainTileCount;

        protected ConfigEntity genConfig;
        protected TypesManager typesManager;

        protected int tilesPerTerrain;

        protected int[,] map;

        public GridPosition Size => this.mapSize;
        public GridPosition TerrainCount => this.terrainTileCount;

        /// <summary>
        /// The class name from config is prefixed with this class's namespace and built through its
        /// (size, config, typesManager) constructor; any failure is logged and null is returned.
        /// </summary>
        public static TerrainGeneratorBase CreateGenerator(GridPosition size, ConfigEntity genConfig, TypesManager typesManager)
        {
            string generatorName = genConfig.GetValue<string>(InfraConfigConstants.PropertyClass);

            try
            {
                string nameSpaceString = typeof(TerrainGeneratorBase).Namespace;
                if(!string.IsNullOrEmpty(nameSpaceString))
                {
                    nameSpaceString += ".";
                }

                object[] args = new object[] { size, genConfig, typesManager };
                TerrainGeneratorBase genObj = Activator.CreateInstance(Type.GetType(nameSpaceString + generatorName), args) as TerrainGeneratorBase;
                
                if(genObj is null)
                {
                    Debug.LogException(new LoggedException(string.Format("Can't instantiate object of type: {0} from base type {1}", generatorName, nameof(TerrainGeneratorBase))));
                    return null;
                }

                return genObj;
            }
            catch(Exception e)
            {
                Debug.LogException(e);
                Debug.LogErrorFormat("Error instantiating object of type: {0} from base type {1}", generatorName, nameof(TerrainGeneratorBase));
                return null;
            }
        }

        public TerrainGeneratorBase(GridPosition size, ConfigEntity genConfig, TypesManager typesManager)
        {
            this.tilesPerTerrain = genConfig.GetValue<int>("tilesperterrain");
            // The count is rounded up so partly covered edges still get a cell; a size of 100 with
            // 16 tiles per terrain gives ceil(6.25) = 7.
            int terrainCountX = Mathf.CeilToInt((float)size.x / this.tilesPerTerrain);
            int terrainCountY = Mathf.CeilToInt((float)size.y / this.tilesPerTerrain);
            this.mapSize = size;
            this.terrainTileCount = new GridPosition(terrainCountX, terrainCountY);

            this.genConfig = genConfig;
            this.typesManager = typesManager;
        }

        /// <summary>
        /// The existing map is kept, so GenerateMapInternal runs at most once per generator.
        /// </summary>
        public virtual void GenerateMap()
        {
            if(this.map is object)
                return;

            this.map = new int[this.terrainTileCount.x, this.terrainTileCount.y];
            this.GenerateMapInternal(this.map);
        }

        public abstract void GenerateMapInternal(int[,] result);

        public virtual int[,] GetTileBiomes()
        {
            this.GenerateMap();
            return this.map;
        }

        /// <summary>
        /// Generation is triggered here as well, so reading this value also builds the map.
        /// </summary>
        public int GetTilesPerTerrain()
        {
            this.GenerateMap();
            return this.tilesPerTerrain;
        }
    }
}

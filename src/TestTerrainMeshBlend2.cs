/*
 * Scene behaviour that builds a multi-terrain grid from Perlin noise and hands it to
 * TerrainCreatorTransparentBlend for rendering. Start fills grid, optionally sets up input and a
 * camera centred on it, builds one TerrainData per terrain from the texture arrays, then
 * configures and runs the creator; Update then drives input and camera each frame. Both
 * GenerateGrid overloads threshold noise against blockerMinVal: one yields a 0/1 mask, the other a
 * terrain index per cell.
 */
using Infrastructure;
using UnityEngine;

namespace RalsaNo
{
    public class TestTerrainMeshBlend2 : MonoBehaviour
    {
        public CameraScript cameraScript;
        private InputManager inputManager;

        // Terrain stuff
        public Texture[] terrainTextures;
        public Texture[] normalTextures;
        public Material terrainMat;
        public Material blendMat;
        public float blockerMinVal = 0.7f;
        public float mapFrequency = 5;
        public int terrainCount = 2;
        public int sizeX;
        public int sizeY;
        public int tilesPerTexture = 8; 
        private static GridPosition[] allTextureVariations = new GridPosition[]{
            new GridPosition(1, 1),
            new GridPosition(1, 1),
            new GridPosition(1, 1),
            new GridPosition(1, 1),
        };
        private GridPosition[][,] selectedTextureVariations;

        private Vector2[] uvSteps;

        private int[,] grid =
        {
                { 0,0,0,0,0,0 },
                { 0,0,1,0,1,0 },
                { 0,0,2,0,1,1 },
                { 0,1,2,1,1,1 },
                { 0,1,1,0,1,0 },
                { 1,1,0,0,0,0 }
        };

        private void Start()
        {
            // Turns the row-per-line literal into [x, y] with y flipped, so the last written row
            // becomes y = 0; for example text row 5, column 0 lands at temp[0, 0].
            int[,] temp = new int[grid.GetLength(1), grid.GetLength(0)];
            for (int y = 0; y < grid.GetLength(0); y++)
                for (int x = 0; x < grid.GetLength(1); x++)
                    temp[x, (grid.GetLength(0) - 1 - y)] = grid[y, x];

            grid = temp;

            grid = GenerateGrid(terrainCount, sizeX, sizeY);
            if (cameraScript != null)
            {
                inputManager = InputManager.CreateInstance();
                cameraScript.Initialize(inputManager, null);
                // Grid x maps to world x and grid y to world z, so a 6 by 6 grid centres the
                // camera at (3, 0, 3).
                var camPoint = new Vector3(grid.GetLength(0) / 2f, 0, grid.GetLength(1) / 2f);
                cameraScript.PositionCamera(camPoint);
            }

            var datas = new TerrainCreatorTransparentBlend.TerrainData[terrainCount];
            for (int i = 0; i < datas.Length; i++)
            {
                // terrainTextures and normalTextures each need at least terrainCount entries, or
                // this indexing throws.
                datas[i] = new TerrainCreatorTransparentBlend.TerrainData(terrainTextures[i], normalTextures[i], new GridPosition(1, 1), 8);
            }
            
            new TerrainCreatorTransparentBlend(grid, -1)
                .SetTerrainDatas(datas)
                .SetMaterials(terrainMat, blendMat)
                .CreateTerrains();
        }

        private void Update()
        {
            // Start creates inputManager only when cameraScript is set; without it there is no
            // camera to drive.
            if (inputManager == null)
                return;
            inputManager.Simulate();
            cameraScript.Simulate(Time.deltaTime, TimeManager.UnscaledDeltaTime);
        }

        private int[,] GenerateGrid(int sizeX, int sizeY)
        {
            // Single-layer variant: a cell becomes 1 only when its noise is strictly above
            // blockerMinVal, so with 0.7 a value of exactly 0.7 gives 0.
            var map = PerlinGenerator.GeneratePerlinMap(sizeX, sizeY, mapFrequency);
            var normalized = PerlinGenerator.NormalizeMap(sizeX, sizeY, map);

            var resultingGrid = new int[sizeX, sizeY];

            for (int x = 0; x < sizeX; x++)
            {
                for (int y = 0; y < sizeY; y++)
                {
                    resultingGrid[x, y] = normalized[x, y] > blockerMinVal ? 1 : 0;
                }
            }
            return resultingGrid;
        }

        /// <summary>
        /// Builds one noise map per terrain and gives each cell the lowest terrain index whose map
        /// is at least blockerMinVal; with maps 0.5 and 0.8 at blockerMinVal 0.7 the cell becomes
        /// 1, with 0.9 and 0.8 it becomes 0.
        /// </summary>
        private int[,] GenerateGrid(int terrainCount, int sizeX, int sizeY)
        {
            var maps = new float[terrainCount][,];
            for (int terrainNum = 0; terrainNum < terrainCount; terrainNum++)
            {
                var map = PerlinGenerator.GeneratePerlinMap(sizeX, sizeY, mapFrequency);
                maps[terrainNum] = PerlinGenerator.NormalizeMap(sizeX, sizeY, map);
            }
            
            var resultingGrid = new int[sizeX, sizeY];

            for (int x = 0; x < sizeX; x++)
            {
                for (int y = 0; y < sizeY; y++)
                {
                    for (int terrainNum = 0; terrainNum < terrainCount; terrainNum++)
                    {
                        if (maps[terrainNum][x, y] >= blockerMinVal)
                        {
                            // break keeps the first match, so lower terrain numbers win overlaps;
                            // a cell no map reaches stays at the array default 0,
                            // indistinguishable from terrain 0.
                            resultingGrid[x, y] = terrainNum;
                            break;
                        }
                    }
                }
            }
            return resultingGrid;
        }
    }
}

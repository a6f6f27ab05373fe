/*
 * Generates a map with the tile-based generator, configured from the mapgen.purple config section
 * at size 220 and given only the MapGenTerrainsFromIds step. It then paints the grid named by
 * mapName into a RawImage, one pixel per tile. Pressing R builds a new generator and draws again.
 * When a camera script is assigned, Update also advances input and the camera each frame.
 */
using Infrastructure;
using UnityEngine;
using UnityEngine.UI;
using RalsaNo;
using System.Collections.Generic;

namespace Testing {
    public class TestMapGen : MonoBehaviour {
        public RawImage drawImage;
        public CameraScript cameraScript;
        public string mapName;
        InputManager inputManager;

        /// <summary>
        /// Output of the last generation, keyed by name; DrawTerrains reads the grid named mapName
        /// and the id mapper stored under "~terrain-ids".
        /// </summary>
        Dictionary<string, object> genResult;
        TileBasedMapGenerator mapGen;

        private void Start() {
            GenerateMap();
            // Input and camera are set up only when a camera script is assigned, and Update uses
            // them only then.
            if (cameraScript != null) {

                inputManager = InputManager.CreateInstance();
                cameraScript.Initialize(inputManager, null);
            }
        }

        private void Update() {
            if (inputManager != null) {
                inputManager.Simulate();
                cameraScript.Simulate(Time.deltaTime, TimeManager.UnscaledDeltaTime);
            }
            if (Input.GetKeyDown(KeyCode.R)) {
                GenerateMap();
            }
        }

        private void GenerateMap() {
            var generators = new List<System.Type>();
            generators.Add(typeof(MapGenTerrainsFromIds));
            // Each call builds new type managers and a new generator, so nothing from a previous
            // map carries over.
            var tim = new TypeIdsManager(new TypeIdsManagerState());
            var tm = new TypesManager(tim);
            mapGen = new TileBasedMapGenerator(RalsaNo.GameConfig.Config.GetChild("mapgen.purple", false), 220, generators, tm);
            genResult = mapGen.GenerateMap(0).mapData;
            DrawTerrains();
        }

        /// <summary>
        /// Maps terrain names to pixel colors. DrawTerrains looks up every tile here, so a terrain
        /// name missing from it throws KeyNotFoundException.
        /// </summary>
        Dictionary<string, Color> colors = new Dictionary<string, Color>() {
            { "dirt", Color.yellow },
            { "water", Color.blue },
        };

        private void DrawPerlin() {
            var tex = new Texture2D(mapGen.size.x, mapGen.size.y);
            // Each float value is used directly as the red, green and blue channel, giving a
            // grayscale image.
            float[,] grid = (float[,])genResult[mapName];
            for (int x = 0; x < mapGen.size.x; x++) {
                for (int y = 0; y < mapGen.size.y; y++) {
                    var col = grid[x, y];
                    tex.SetPixel(x, y, new Color(col, col, col, 1));
                }
            }
            tex.Apply();
            drawImage.texture = tex;
        }

        private void DrawTerrains() {
            // Each tile holds an integer terrain id, which the mapper turns back into a terrain
            // name and then into a color.
            var terrainIds = (IdMapper<string>)genResult["~terrain-ids"];
            var terrains = (int[,])genResult[mapName];
            var tex = new Texture2D(mapGen.size.x, mapGen.size.y);
            for (int x = 0; x < mapGen.size.x; x++) {
                for (int y = 0; y < mapGen.size.y; y++) {
                    var tn = terrainIds.GetObjFromId(terrains[x, y]);
                    var col = colors[tn];
                    tex.SetPixel(x, y, col);
                }
            }
            // Apply uploads the pixels set above; without it the texture does not show them.
            tex.Apply();
            drawImage.texture = tex;
        }
    }
}

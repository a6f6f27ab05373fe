/*
 * Runs ConnectedIslandsMapGenerator one step per frame and shows its progress as a texture.
 * GenerateMap passes in a 41 by 41 square of positions around the map center, together with
 * settings that hold three iteration definitions. It then starts a coroutine that advances the
 * generator's enumerator, redrawing the biome map after every step and once more at the end.
 * Generation starts only when a camera script is assigned, and R starts a new run.
 */
using Infrastructure;
using RalsaNo;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

namespace Testing {
    public class TestVoronoiIslandMazeGen : MonoBehaviour {
        public RawImage drawImage;
        public CameraScript cameraScript;
        public LineRenderer lineRendererPrefab;

        public int size = 250;
        public int baseCount = 25;

        InputManager inputManager;

        /// <summary>
        /// Three iteration stages, each with its candidate guide sizes and a min/max range for
        /// maxIslands.
        /// </summary>
        VoronoiIslandIterationDef[] iterationDefs = {
            new VoronoiIslandIterationDef() { guideSizes = new GridPosition[] { new GridPosition(7, 7), new GridPosition(7, 11), new GridPosition(11, 7) }, maxIslandsMin = 10, maxIslandsMax = 14 },
            new VoronoiIslandIterationDef() { guideSizes = new GridPosition[] { new GridPosition(12, 12), new GridPosition(12, 16), new GridPosition(16, 12) }, maxIslandsMin = 10, maxIslandsMax = 15 },
            new VoronoiIslandIterationDef() { guideSizes = new GridPosition[] { new GridPosition(10, 20), new GridPosition(20, 10), new GridPosition(20, 20) }, maxIslandsMin = 20, maxIslandsMax = 25 },
        };

        float removeNeighborsChance = 0.85f;
        float voronoiVariation = 0.42f;

        Dictionary<string, Color> colors = new Dictionary<string, Color>() {
            { "dirt", Color.yellow },
            { "water", Color.blue },
        };

        /// <summary>
        /// Palette for positive biome ids, chosen by id modulo its 7 entries.
        /// </summary>
        Color[] voronoiColors = new Color[] {
            Color.yellow,
            Color.green,
            Color.blue,
            Color.grey,
            Color.red,
            Color.cyan,
            new Color(0.3f, 0.3f, 0),
        };

        GameObject linesParent;

        private void Start() {
            // The camera is zoomed to the map size and centered on it, using x and z for the
            // horizontal plane, before generation starts.
            if (cameraScript != null) {
                inputManager = InputManager.CreateInstance();
                cameraScript.Initialize(inputManager, null);
                cameraScript.SetZoom(size, false, false);
                cameraScript.PositionCamera(new Vector3(size / 2f, 0, size / 2f), false);
                GenerateMap();
            }
        }

        /// <summary>
        /// Each MoveNext advances the generator by one step and the map is redrawn before yielding,
        /// so one step appears per frame; the final draw shows the finished map.
        /// </summary>
        IEnumerator GenCoroutine(ConnectedIslandsMapGenerator voronoiGen) {
            var enumerator = voronoiGen.GenerateMap();
            while (enumerator.MoveNext()) {
                DrawBiomeMap(voronoiGen.map);
                yield return null;
            }
            DrawBiomeMap(voronoiGen.map);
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
            var hs = new HashSet<GridPosition>();
            var center = new GridPosition(size / 2, size / 2);
            // dx and dy run from -20 to 20, giving 41 × 41 = 1681 positions; for size 250 the
            // square spans cells 105 to 145 on both axes.
            for (int dx = -20; dx <= 20; dx++) {
                for (int dy = -20; dy <= 20; dy++) {
                    var x = dx + center.x;
                    var y = dy + center.y;
                    hs.Add(new GridPosition(x, y));
                }
            }

            var settings = new ConnectedIslandsMapGenerator.Settings() {
                mapSize = new GridPosition(size, size),
                wantedBaseQuadCount = baseCount,
                iterationDefs = iterationDefs,
                removeNeighborChance = removeNeighborsChance,
                voronoiVariation = voronoiVariation,
                connectionsToRestore = 8,
            };
            var voronoiGen = new ConnectedIslandsMapGenerator(settings, hs);

            StartCoroutine(GenCoroutine(voronoiGen));
        }

        private void DrawBiomeMap(int[,] map) {
            var width = map.SizeX();
            var height = map.SizeY();
            var tex = new Texture2D(width, height);
            for (int x = 0; x < width; x++) {
                for (int y = 0; y < height; y++) {
                    var biome = map[x, y];
                    // Biome 0 is white, negative ids are black, and positive ids cycle the
                    // palette, e.g. biome 9 gives 9 % 7 = 2, blue.
                    var col = biome == 0 ? Color.white : (biome < 0 ? Color.black : voronoiColors[biome % voronoiColors.Length]);
                    tex.SetPixel(x, y, col);
                }
            }
            tex.Apply();
            drawImage.texture = tex;
        }

        private void DrawVoronoi(IVoronoiMap map) {
            var width = map.SizeX;
            var height = map.SizeY;
            var tex = new Texture2D(width, height);
            for (int x = 0; x < width; x++) {
                for (int y = 0; y < height; y++) {
                    var biome = map.GetTileBiome(new GridPosition(x, y));
                    // Every tile is colored by its biome id modulo the palette length, with no
                    // special case for 0.
                    var col = voronoiColors[biome % voronoiColors.Length];
                    tex.SetPixel(x, y, col);
                }
            }
            tex.Apply();
            drawImage.texture = tex;
        }
    }
}

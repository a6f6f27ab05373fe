/*
 * Builds a Unity GameObject of flat terrain meshes from a map grid: one set of full-tile quads per
 * terrain, plus overlay quarter-quads that blend each higher-index terrain over the lower-index
 * tiles next to it. Create collects the distinct terrain types, orders them by TerrainPriority,
 * remaps tile ids to dense indices 0..n-1 and loads each type's textures into TerrainData.
 * CreateTerrains then checks the setup, builds the base meshes and builds the blend meshes, in
 * that order. The order matters because GenerateBaseMesh fills selectedTextureVariations and
 * uvSteps, which CreateBlendMeshes reads. TerrainMeshCacher collects vertex, triangle and UV lists
 * and splits them into several meshes when the vertex limit is passed. The static
 * creatingMinimapTexture flag switches texture and material names throughout.
 */
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using Infrastructure;
using System;

namespace RalsaNo
{
    public class TerrainCreatorTwoTextureBlend
    {

		/// <summary>
		/// Read both by the TerrainData constructor and by Validate, so it must be set before
		/// Create and before CreateTerrains. When set, it picks minimap texture and material names
		/// and leaves normal maps null.
		/// </summary>
		public static bool creatingMinimapTexture;

        /// <summary>
        /// Per-terrain render settings. availableVariations gives how many texture variations the
        /// atlas holds along x and y, and tilesPerTexture is how many grid tiles one variation
        /// spans on each axis.
        /// </summary>
        public class TerrainData
        {
            public Texture texture;
            public Texture normalTexture;
            public GridPosition availableVariations;
            public int tilesPerTexture;
            public float normalStrength;

            /// <summary>
            /// normalStrength defaults to 1 here. The TerrainType constructor below takes it from
            /// the type instead.
            /// </summary>
            public TerrainData(Texture texture, Texture normalTexture, GridPosition availableVariations, int tilesPerTexture)
            {
                this.texture = texture;
                this.normalTexture = normalTexture;
                this.availableVariations = availableVariations;
                this.tilesPerTexture = tilesPerTexture;
                normalStrength = 1;
            }

            public TerrainData(TerrainType terrainType)
            {
	            texture = Utils.GetTexture("Textures/Terrains", creatingMinimapTexture ? terrainType.MinimapTextureName : terrainType.TextureName, false);
				// The normal map is null when the type names none or when a minimap is being
				// built. GetTerrainMaterial and GetBlendMaterial pass that null straight to the
				// material.
				normalTexture = string.IsNullOrEmpty(terrainType.NormalName) || creatingMinimapTexture ? null : Utils.GetTexture("Textures/Terrains", terrainType.NormalName, false);
                availableVariations = terrainType.TextureVariations;
                tilesPerTexture = terrainType.TilesPerTexture;
                normalStrength = terrainType.NormalStrength;
            }
        }

        /// <summary>
        /// Dense terrain index per tile. Index 0 is the lowest TerrainPriority and acts as the base
        /// that all blends sample as their second texture.
        /// </summary>
        int[,] grid;
        int sizex;
        int sizey;
        int terrainCount;
        TerrainData[] terrainDatas;

        Material terrainMat;
        Material blendMat;

        /// <summary>
        /// Filled per terrain index by GenerateBaseMesh. CreateBlendMeshes reuses them so that
        /// blend quads sample the same random atlas variation as the base tiles under them.
        /// </summary>
        GridPosition[][,] selectedTextureVariations;
        Vector2[] uvSteps;
        /// <summary>
        /// One tile's share of a map-wide 0..1 noise UV range, set in the constructor.
        /// </summary>
        Vector2 noiseUvSteps;
        Texture2D noiseTexture;
   

        public static TerrainCreatorTwoTextureBlend Create(MapInstance map)
        {
            int sizex = map.Size.x;
            int sizey = map.Size.y;
            HashSet<TerrainType> types = new HashSet<TerrainType>();
            int[,] originalGrid = new int[sizex, sizey];
            for (int x = 0; x < sizex; x++)
            {
                for (int y = 0; y < sizey; y++)
                {
                    TerrainType type = map.GetTerrainIntile(x, y);
                    originalGrid[x, y] = type.Id;
                    types.Add(type);
                }
            }
            // Ascending order puts the highest priority at the largest index. The blend code lets
            // larger indices overlay smaller ones. Example: priorities 5, 1 and 3 become indices
            // 2, 0 and 1.
            List<TerrainType> orderedTerrainTypes = types.OrderBy(x => x.TerrainPriority).ToList();
            Dictionary<int, int> terrainIndexDict = new Dictionary<int, int>();
            for (int i = 0; i < orderedTerrainTypes.Count; i++)
            {
                terrainIndexDict[orderedTerrainTypes[i].Id] = i;
            }

            int[,] grid = new int[sizex, sizey];
            for (int x = 0; x < sizex; x++)
            {
                for (int y = 0; y < sizey; y++)
                {
                    // Example: if the type with Id 7 ended up at position 0 of
                    // orderedTerrainTypes, every tile holding Id 7 now holds 0.
                    grid[x, y] = terrainIndexDict[originalGrid[x, y]];
                }
            }

            TerrainData[] terrainDatas = new TerrainData[orderedTerrainTypes.Count];
			for (int i = 0; i < orderedTerrainTypes.Count; i++)
			{
				terrainDatas[i] = new TerrainData(orderedTerrainTypes[i]);
			}
			// Passing the known count skips the constructor's scan of the grid for the largest
			// index.
			return new TerrainCreatorTwoTextureBlend(grid, orderedTerrainTypes.Count).SetTerrainDatas(terrainDatas);
        }

        /// <summary>
        /// With a negative terrainCount, the count is derived as the largest index in the grid plus
        /// one. Example: a grid holding values 0, 2 and 1 gives 3. An empty grid leaves it at -1.
        /// </summary>
        public TerrainCreatorTwoTextureBlend(int[,] grid, int terrainCount = -1)
        {
            this.grid = grid;
            sizex = grid.SizeX();
            sizey = grid.SizeY();
            // Example: a 64x32 grid gives steps of (1/64, 1/32), so the noise UVs cover 0..1
            // across the whole map.
            noiseUvSteps = new Vector2(1f / sizex, 1f / sizey);
            if (terrainCount < 0)
            {
                for (int x = 0; x < sizex; x++)
                {
                    for (int y = 0; y < sizey; y++)
                    {
                        int terrain = grid[x, y];
                        if (terrain >= terrainCount)
                        {
                            terrainCount = terrain + 1;
                        }
                    }
                }
            }
            this.terrainCount = terrainCount;
        }

        /// <summary>
        /// Must be called before CreateTerrains. Validate rejects a null array and any array
        /// shorter than terrainCount.
        /// </summary>
        public TerrainCreatorTwoTextureBlend SetTerrainDatas(TerrainData[] terrainDatas)
        {
            this.terrainDatas = terrainDatas;
            return this;
        }

        /// <summary>
        /// Optional. Validate loads default materials for any that are still null.
        /// </summary>
        public TerrainCreatorTwoTextureBlend SetMaterials(Material terrainMat, Material blendMat)
        {
            this.terrainMat = terrainMat;
            this.blendMat = blendMat;
            return this;
        }

        /// <summary>
        /// Returns null after logging an exception when the creator was not initialized. Otherwise
        /// it returns a new "Terrains" object with every mesh parented under it.
        /// </summary>
        public GameObject CreateTerrains()
        {
            if (!Validate())
                return null;

            GameObject terrains = new GameObject("Terrains");

            // Must run before the blend loop, because it fills selectedTextureVariations and
            // uvSteps for every terrain index.
            List<Mesh>[] meshes = GenerateBaseMesh(grid, terrainCount);

            for (int i = 0; i < meshes.Length; i++)
            {
                List<Mesh> currentMeshes = meshes[i];
                Material material = GetTerrainMaterial(terrainDatas[i]);
                foreach (Mesh mesh in currentMeshes)
                {
                    GameUtils.CreateTerrainObjectFromMesh(mesh, "terrain" + i, material, Vector3.zero, 0, terrains.transform);
                }
            }

            // At the moment, only transitioning from terrain zero is supported
            // to support other terrains, a feature to add another color mask to the base texture system will be required.
            for (int i = 1; i < terrainCount; i++) 
            {
                // Terrain i supplies the first texture and terrain 0 supplies the second. Each
                // terrain's own tilesPerTexture is passed so the atlas UVs match its base tiles.
                List<Mesh> terrainBlendMesh = CreateBlendMeshes(grid, i, 0, terrainDatas[i].tilesPerTexture, terrainDatas[0].tilesPerTexture); 
                Material blendMat = GetBlendMaterial(terrainDatas[i], terrainDatas[0]);
                foreach (Mesh mesh in terrainBlendMesh)
                {
                    // Vector3.zero minus up times -0.0005 works out to 0.0005 upward, so the
                    // overlays sit just above the base quads at height 0.
                    GameUtils.CreateTerrainObjectFromMesh(mesh, "blend" + i, blendMat, Vector3.zero - Vector3.up * -0.0005f, i, terrains.transform);
                }
            }

            return terrains;
        }

        /// <summary>
        /// Fails with a logged exception when terrainDatas is missing or has fewer entries than
        /// terrainCount. Otherwise it fills any null material from the Materials resources,
        /// choosing minimap variants when creatingMinimapTexture is set, and returns true.
        /// </summary>
        private bool Validate()
        {
            if (terrainDatas == null || terrainDatas.Length < terrainCount)
            {
                Debug.LogException(new LoggedException("Terrain creator not initialized correctly"));
                return false;
            }

            if (terrainMat == null)
            {
				terrainMat = Infrastructure.ResourceLoader<Material>.GetResource("Materials", creatingMinimapTexture ? "TerrainFullTileMinimapMat" : "TerrainFullTileMat");
            }

            if (blendMat == null)
            {
				blendMat = Infrastructure.ResourceLoader<Material>.GetResource("Materials", creatingMinimapTexture ? "TerrainTransparentBlendMinimapMat" : "TerrainTwoTexturesBlendMat");
            }

            return true;
        }

        /// <summary>
        /// For each terrain index, it picks random atlas variations per block of tiles. It then
        /// emits one quad per tile of that terrain, with atlas UVs in uv and noise UVs in uv3. Each
        /// entry of the result holds one or more meshes from the vertex split.
        /// </summary>
        List<Mesh>[] GenerateBaseMesh(int[,] grid, int terrainsCount)
        {
            uvSteps = new Vector2[terrainsCount];
            selectedTextureVariations = new GridPosition[terrainsCount][,];

            List<Mesh>[] result = new List<Mesh>[terrainsCount];
            for (int t = 0; t < terrainsCount; t++)
            {
                CalculateTextureVariations(sizex, sizey, t, terrainDatas[t], out selectedTextureVariations[t], out uvSteps[t]);

                TerrainMeshCacher cacher = new TerrainMeshCacher();
                for (int x = 0; x < sizex; x++)
                {
                    for (int y = 0; y < sizey; y++)
                    {
                        if (grid[x, y] == t)
                        {
									// Called before each quad so that a split happens only between
									// quads. The cacher may swap in new lists, so its fields are
									// read only after this call.
									cacher.CheckAndCache();
                                    AddGridVerticesAndTris(x, y, cacher.vertices, cacher.triangles);
                            AddTerrainTextureUvs(x, y, terrainDatas[t].tilesPerTexture, selectedTextureVariations[t], uvSteps[t], cacher.uv);
                            AddNoiseUvs(x, y, noiseUvSteps, cacher.uv3);
                        }
                    }
                }

                result[t] = cacher.FinalizeAndGet();
			}
            return result;
        }

        /// <summary>
        /// Builds the square between the tile center and the tile corner in direction
        /// diagonalNeighbors[quarterIndex]. For each tile corner, it pulls any axis whose diagonal
        /// direction differs from the quarter's onto the center. This relies on
        /// diagonalNeighbors[i] pointing at corner (i + TopRightCornerIndex) % 4.
        /// </summary>
        static WorldPosition[] GetQuarterCorners(int x, int y, int quarterIndex, float[,] offsetx, float[,] offsety)
        {
            GridPosition cornerDirection = MapSearcher.diagonalNeighbors[quarterIndex];
            WorldPosition[] gridCorners = new GridPosition(x, y).GetWorldCorners();
            WorldPosition center = new GridPosition(x, y).ToWorldCenter();

            // based on the quarter fill in the proper, uv set
            WorldPosition[] result = new WorldPosition[4];
            int start = GridPosition.TopRightCornerIndex;
            for (int i = 0; i < 4; i++)
            {
                GridPosition neighborDirection = MapSearcher.diagonalNeighbors[i];
                int index = (i + start) % 4;
                float corner_x = gridCorners[index].x;
                float corner_y = gridCorners[index].y;
                if (neighborDirection.x != cornerDirection.x)
                {
                    corner_x = center.x;
                }
                if (neighborDirection.y != cornerDirection.y)
                {
                    corner_y = center.y;
                }
                result[index] = new WorldPosition(corner_x, corner_y);
            }

            return result;
        }

        static int AddGridVerticesAndTris(int x, int y, List<Vector3> vertices, List<int> triangles)
        {
            return AddGridVerticesAndTris(new GridPosition(x, y).GetWorldCorners(), vertices, triangles);
        }

        /// <summary>
        /// Appends the four corners at height 0 and two triangles, (0,1,2) and (2,3,0), which share
        /// the 0-2 diagonal. The corners must be in winding order. It returns the index of the
        /// first new vertex.
        /// </summary>
        static int AddGridVerticesAndTris(WorldPosition[] corners, List<Vector3> vertices, List<int> triangles)
        {
            int prevVerts = vertices.Count;
            for (int i = 0; i < 4; i++)
            {
                vertices.Add(corners[i].ToVector3(0));
            }
            triangles.Add(prevVerts + 0);
            triangles.Add(prevVerts + 1);
            triangles.Add(prevVerts + 2);
            triangles.Add(prevVerts + 2);
            triangles.Add(prevVerts + 3);
            triangles.Add(prevVerts + 0);
            return prevVerts;
        }

        /// <summary>
        /// A half-size version of AddTerrainTextureUvs for a quarter. It uses the quarter's
        /// bottom-left world coordinate in place of the tile index, so when one world unit is one
        /// tile, a quarter that starts at the tile center starts half a UV step into the tile.
        /// </summary>
        static void AddTerrainQuarterTextureUvs(int x, int y, WorldPosition[] corners, int tilesPerTexture, GridPosition[,] selectedTextureVariations, Vector2 uvSteps, List<Vector2> uv)
        {
            GridPosition chosenVariation = selectedTextureVariations[x / tilesPerTexture, y / tilesPerTexture];
            Vector2 startUvs = new Vector2(corners[GridPosition.BottomLeftCornerIndex].x % tilesPerTexture * uvSteps.x, corners[GridPosition.BottomLeftCornerIndex].y % tilesPerTexture * uvSteps.y);
            startUvs += new Vector2(uvSteps.x * tilesPerTexture * chosenVariation.x, uvSteps.y * tilesPerTexture * chosenVariation.y);
            uv.Add(startUvs);
            uv.Add(new Vector2(startUvs.x, startUvs.y + uvSteps.y / 2));
            uv.Add(new Vector2(startUvs.x + uvSteps.x / 2, startUvs.y + uvSteps.y / 2));
            uv.Add(new Vector2(startUvs.x + uvSteps.x / 2, startUvs.y));
        }

        /// <summary>
        /// Example: with tilesPerTexture 4 and variations (2,2), uvSteps is (1/8, 1/8). Tile (5,2)
        /// is in block (1,0) at in-block offset (1,2), giving (0.125, 0.25). With variation (1,0)
        /// added, that becomes start (0.625, 0.25). The four UVs must follow the corner order that
        /// GetWorldCorners uses.
        /// </summary>
        static void AddTerrainTextureUvs(int x, int y, int tilesPerTexture, GridPosition[,] selectedTextureVariations, Vector2 uvSteps, List<Vector2> uv)
        {
            GridPosition chosenVariation = selectedTextureVariations[x / tilesPerTexture, y / tilesPerTexture];
            Vector2 startUvs = new Vector2(x % (float)tilesPerTexture * uvSteps.x, y % (float)tilesPerTexture * uvSteps.y);
            startUvs += new Vector2(uvSteps.x * tilesPerTexture * chosenVariation.x, uvSteps.y * tilesPerTexture * chosenVariation.y);
            uv.Add(startUvs);
            uv.Add(new Vector2(startUvs.x, startUvs.y + uvSteps.y));
            uv.Add(new Vector2(startUvs.x + uvSteps.x, startUvs.y + uvSteps.y));
            uv.Add(new Vector2(startUvs.x + uvSteps.x, startUvs.y));
        }

        /// <summary>
        /// One variation is picked per tilesPerTexture-sized block, with the last block partial.
        /// Example: sizex 10 with tilesPerTexture 4 gives 3 columns, for x = 0, 4 and 8.
        /// tilesPerTexture must be positive, since it is both a divisor and the loop step.
        /// </summary>
        static void CalculateTextureVariations(int sizex, int sizey, int terrainIndex, TerrainData terrainData, out GridPosition[,] selectedTextureVariations, out Vector2 uvSteps)
        {
            GridPosition availableVariations = terrainData.availableVariations;
            int tilesPerTexture = terrainData.tilesPerTexture;

            selectedTextureVariations = new GridPosition[Mathf.CeilToInt((float)sizex / tilesPerTexture), Mathf.CeilToInt((float)sizey / tilesPerTexture)];
            for (int x = 0; x < sizex; x += tilesPerTexture)
            {
                for (int y = 0; y < sizey; y += tilesPerTexture)
                {
					selectedTextureVariations[x / tilesPerTexture, y / tilesPerTexture] = new GridPosition(Infrastructure.RandomGenerator.StaticInt(0, availableVariations.x), Infrastructure.RandomGenerator.StaticInt(0, availableVariations.y));
                }
            }
            // One tile's width in the atlas. Example: 4 tiles per variation with 2 variations
            // across gives 1/8.
            float ux = 1f / (tilesPerTexture * availableVariations.x);
            float uy = 1f / (tilesPerTexture * availableVariations.y);
            uvSteps = new Vector2(ux, uy);
        }

        /// <summary>
        /// A quarter version of AddNoiseUvs. It starts from the quarter's bottom-left world
        /// coordinate and spans half a tile.
        /// </summary>
        static void AddNoiseUvsQuarters(int x, int y, WorldPosition[] corners, Vector2 uvSteps, List<Vector2> uv3)
        {
            Vector2 startUvs = new Vector2(corners[GridPosition.BottomLeftCornerIndex].x * uvSteps.x, corners[GridPosition.BottomLeftCornerIndex].y * uvSteps.y);
            uv3.Add(startUvs);
            uv3.Add(new Vector2(startUvs.x, startUvs.y + uvSteps.y / 2));
            uv3.Add(new Vector2(startUvs.x + uvSteps.x / 2, startUvs.y + uvSteps.y / 2));
            uv3.Add(new Vector2(startUvs.x + uvSteps.x / 2, startUvs.y));
        }

        /// <summary>
        /// Example: tile (3,1) on a 64x32 map starts at (3/64, 1/32) and spans one step on each
        /// axis.
        /// </summary>
        static void AddNoiseUvs(int x, int y, Vector2 uvSteps, List<Vector2> uv3)
        {
            Vector2 startUvs = new Vector2(x * uvSteps.x, y * uvSteps.y);
            uv3.Add(startUvs);
            uv3.Add(new Vector2(startUvs.x, startUvs.y + uvSteps.y));
            uv3.Add(new Vector2(startUvs.x + uvSteps.x, startUvs.y + uvSteps.y));
            uv3.Add(new Vector2(startUvs.x + uvSteps.x, startUvs.y));
        }

        /// <summary>
        /// Walks every tile. AddBlendMaskUvsQuarters picks which quarters need an overlay and
        /// appends their mask UVs to uv3. Then each chosen quarter gets geometry, terrain-1 atlas
        /// UVs in uv, terrain-2 atlas UVs in uv2 and noise UVs in uv4.
        /// </summary>
        List<Mesh> CreateBlendMeshes(int[,] grid, int terrainIndex1, int terrainIndex2, int tilesPerTexture1, int tilesPerTexture2)
        {
            TerrainMeshCacher cacher = new TerrainMeshCacher();


            float[,] offsetx = PerlinGenerator.GeneratePerlinMap(grid.SizeX(), grid.SizeY(), 100);
            float[,] offsety = PerlinGenerator.GeneratePerlinMap(grid.SizeX(), grid.SizeY(), 100);
            for (int x = 0; x < sizex; x++)
            {
                for (int y = 0; y < sizey; y++)
                {
                    // Called before the mask UVs are appended, so a mesh split cannot separate a
                    // quarter's uv3 entries from its vertices.
                    cacher.CheckAndCache();
                    bool[] isOn = AddBlendMaskUvsQuarters(grid, terrainIndex1, x, y, cacher.uv3);

                    int n = 0;
                    // Quarters are emitted in the same ascending order in which their mask UVs
                    // were appended, which keeps uv3 aligned with the vertices.
                    for (int j = 0; j < isOn.Length; j++)
                    {
                        if (isOn[j])
                        {
                            WorldPosition[] corners = GetQuarterCorners(x, y, j, offsetx, offsety);
                            AddGridVerticesAndTris(corners, cacher.vertices, cacher.triangles);
                            AddTerrainQuarterTextureUvs(x, y, corners, tilesPerTexture1, selectedTextureVariations[terrainIndex1], uvSteps[terrainIndex1], cacher.uv);
                            AddTerrainQuarterTextureUvs(x, y, corners, tilesPerTexture2, selectedTextureVariations[terrainIndex2], uvSteps[terrainIndex2], cacher.uv2);
                            AddNoiseUvsQuarters(x, y, corners, noiseUvSteps, cacher.uv4);
                            n++;
                        }
                    }
                }
            }

            return cacher.FinalizeAndGet();
        }

        /// <summary>
        /// Returns an empty array, so no quarters, when the tile is not below terrainIndex or has
        /// no direct or diagonal neighbor of that terrain. For quarter i, left is direct neighbor
        /// i, right is direct neighbor (i+1)%4, and corner is diagonal i.
        /// </summary>
        bool[] AddBlendMaskUvsQuarters(int[,] grid, int terrainIndex, int x, int y, List<Vector2> maskUv)
        {
            bool[] result = new bool[4];
            if (grid[x, y] >= terrainIndex) // bigger index has priority (lava more important than road)
                return new bool[0];
            // The counts are discarded because ConnectionsCount gives the same information.
            ConnectionDirections conn = GetNeighborsWithTerrain(grid, terrainIndex, x, y, MapSearcher.directNeighbors, out int _);
            ConnectionDirections connCorner = GetNeighborsWithTerrain(grid, terrainIndex, x, y, MapSearcher.diagonalNeighbors, out int _);
            if (conn.ConnectionsCount == 0 && connCorner.ConnectionsCount == 0)
                return new bool[0];

            for (int i = 0; i < 4; i++)
            {
                bool left = conn.IsOn(i);
                bool right = conn.IsOn((i + 1) % 4);
                bool corner = connCorner.IsOn(i);
                if(!left && !right && !corner)
                {
                    result[i] = false;
                }
                else
                {
                    result[i] = true;
                    Vector2[] maskUvs = new Vector2[4];
                    int current = i;
                    int left_i = (i + 1) % 4;
                    int opposite = (i + 2) % 4;
                    int right_i = (i + 3) % 4;

                    // The mask UVs pick one column of a three-column mask across its full height.
                    // Both sides use x from 2/3 to 1, one side uses 1/3 to 2/3, and a lone corner
                    // uses 0 to 1/3.
                    if(left && right)
                    {
                        maskUvs[opposite] = new Vector2(0.6666667f, 0); //upper_left_corner
                        maskUvs[current] = new Vector2(1, 1); //bottom_right_corner
                    }
                    else if (left)
                    {
                        maskUvs[opposite] = new Vector2(0.33333334f, 0f); //upper_left_corner
                        maskUvs[current] = new Vector2(0.6666667f, 1);
                    }
                    else if (right)
                    {
                        // These values are the same column as left-only with x reversed. The two
                        // off-diagonal corners are also set swapped relative to the rule below,
                        // which mirrors the mask across the quarter's current-to-opposite
                        // diagonal.
                        maskUvs[opposite] = new Vector2(0.6666667f, 0f); //upper_left_corner
                        maskUvs[current] = new Vector2(0.33333334f, 1);  //bottom_right_corner

                        maskUvs[right_i] = new Vector2(0.33333334f, 0f); //lower_left_corner
                        maskUvs[left_i] = new Vector2(0.6666667f, 1);  //upper_right_corner
                    }
                    else //corner_only
                    {
                        maskUvs[opposite] = new Vector2(0, 0); //upper_left_corner
                        maskUvs[current] = new Vector2(0.33333334f, 1);
                    }

                    // In every case except right-only, the two remaining corners complete an
                    // axis-aligned rectangle from the opposite and current corners.
                    if (!right || left)
                    {
						maskUvs[right_i] = new Vector2(maskUvs[opposite].x, maskUvs[current].y); //lower_left_corner
						maskUvs[left_i] = new Vector2(maskUvs[current].x, maskUvs[opposite].y);  //upper_right_corner
                    }
                    for (int k = 0; k < 4; k++)
                    {
                        // maskUvs is indexed by direction. This maps the k-th appended vertex to
                        // direction (k + SoloDownLeft) % 4, to match the corner order of the quad.
                        int dir = (k + MapSearcher.SoloDownLeft) % 4;
                        maskUv.Add(maskUvs[dir]);
					}
                }
            }
			return result;
        }

        /// <summary>
        /// A whole-tile variant. It appends one four-UV set per direct neighbor of terrainIndex,
        /// plus one per diagonal neighbor whose adjoining edges do not already blend, and returns
        /// how many sets it appended.
        /// </summary>
        int AddBlendMaskUvs (int[,] grid, int terrainIndex, int x, int y, List<Vector2> maskUv)
        {
			if (grid[x, y] >= terrainIndex) // bigger index has priority (lava more important than road)
				return 0;
            ConnectionDirections terrainNeighbors = GetNeighborsWithTerrain(grid, terrainIndex, x, y, MapSearcher.directNeighbors, out int count);
            ConnectionDirections cornerTerrainNeighbors = GetNeighborsWithTerrain(grid, terrainIndex, x, y, MapSearcher.diagonalNeighbors, out int cornerCount);

			int added = 0;
            if (count >= 1)
            {
                added += AddAdjacentBlendUvs(terrainNeighbors, MapSearcher.directNeighbors.Length, x, y, maskUv);
            }
            if(cornerCount > 0)
            {
                for (int i = 0; i < MapSearcher.diagonalNeighbors.Length; i++)
                {
                    // Here diagonal i is treated as lying between direct neighbors i and (i+3)%4.
                    // The corner set is skipped when either of those edges already added a strip.
                    if (cornerTerrainNeighbors[i] && !terrainNeighbors[i] && !terrainNeighbors[(i+3)%4])
					{
						AddCornerBlendUvs(i, x, y, maskUv);
						added++;
                    }
                }
            }
            return added;
        }

        /// <summary>
        /// Appends partialUvs in the order (j - pointShift) mod 4 for each matching direction. The
        /// Left direction uses the listed order. Example: pointShift 1 appends entries 3, 0, 1, 2.
        /// The right column of the mask is used, at rows 1/3 to 2/3.
        /// </summary>
        int AddAdjacentBlendUvs(ConnectionDirections terrainNeighbors, int maxConnections, int x, int y, List<Vector2> uv2)
        {
            List<Vector2> partialUvs = new List<Vector2>();
            partialUvs.Add(new Vector2(0.666f, 0.333f)); //upper_left
            partialUvs.Add(new Vector2(0.666f, 0.666f)); //lower_left
            partialUvs.Add(new Vector2(1, 0.666f));//right_bottom
            partialUvs.Add(new Vector2(1, 0.333f));//right_top

            int shift = 4 - MapSearcher.Left;
            int added = 0;
            for(int i=0; i<maxConnections; i++)
            {
                if(terrainNeighbors[i])
                {
                    int pointShift = (i + shift) % 4;
                    for (int j = 0; j < 4; j++)
                    {
                        uv2.Add(partialUvs[(j + 4 - pointShift) % 4]);
                    }
                    added++;
                }
            }
            return added;
        }

        /// <summary>
        /// The same rotation as AddAdjacentBlendUvs, relative to SoloDownLeft, applied to the
        /// mask's top-right cell from 2/3 to 1 on both axes.
        /// </summary>
        void AddCornerBlendUvs(int cornerNum, int x, int y, List<Vector2> uv2)
        {
            List<Vector2> partialUvs = new List<Vector2>();
            partialUvs.Add(new Vector2(0.666f, 0.666f)); //lower_left
            partialUvs.Add(new Vector2(0.666f, 1)); //upper_left
            partialUvs.Add(new Vector2(1, 1));//right_top
            partialUvs.Add(new Vector2(1, 0.666f));//right_bottom

            int shift = 4 - MapSearcher.SoloDownLeft;
            int pointShift = (cornerNum + shift) % 4;
            for (int j = 0; j < 4; j++)
            {
                uv2.Add(partialUvs[(j + 4 - pointShift) % 4]);
            }
        }

        /// <summary>
        /// Sets bit i when neighborsDelta[i] leads to a tile of terrainIndex. Neighbors outside the
        /// grid are skipped, so map edges count as no neighbor.
        /// </summary>
        static ConnectionDirections GetNeighborsWithTerrain(int[,] grid, int terrainIndex, int x, int y, GridPosition[] neighborsDelta, out int count)
        {
            ConnectionDirections result = new ConnectionDirections();
            count = 0;
            for (int i = 0; i < neighborsDelta.Length; i++)
            {
                GridPosition delta = neighborsDelta[i];
                int nx = delta.x + x;
                int ny = delta.y + y;
                if (!MapUtils.IsInBounds(nx, ny, grid))
                    continue;
                if (grid[nx, ny] == terrainIndex)
                {
                    result.Add(i);
                    count++;
                }
            }
            return result;
        }

        Material GetTerrainMaterial(TerrainData terrainData)
        {
            // Works on a copy, so setting textures here leaves the loaded resource material
            // unchanged and lets each terrain keep its own textures.
            Material material = new Material(terrainMat);
            material.SetTexture("_MainTex", terrainData.texture);
            material.SetTexture("_BumpMap", terrainData.normalTexture);
            material.SetFloat("_BumpScale", terrainData.normalStrength);
            return material;
        }

        /// <summary>
        /// CreateBlendMeshes writes terrainData1's atlas coordinates to uv and terrainData2's to
        /// uv2, so the argument order must match that.
        /// </summary>
        Material GetBlendMaterial(TerrainData terrainData1, TerrainData terrainData2)
        {
            Material material = new Material(blendMat);
            
            material.SetTexture("_MainTex", terrainData1.texture);
            material.SetTexture("_BumpMap", terrainData1.normalTexture);
            material.SetFloat("_BumpScale", terrainData1.normalStrength);
            
            material.SetTexture("_MainTex2", terrainData2.texture);
            material.SetTexture("_BumpMap2", terrainData2.normalTexture);
            material.SetFloat("_BumpScale2", terrainData2.normalStrength);
            return material;
        }
    }

    /// <summary>
    /// Call CheckAndCache before each shape and read the list fields afterwards. The current mesh
    /// is closed only once its vertex count exceeds MaxVerticesPerMesh, so a mesh can go over the
    /// limit by the vertices of the last shape added. FinalizeAndGet closes the last mesh and is
    /// meant to be called once at the end.
    /// </summary>
    public class TerrainMeshCacher
    {
        public Mesh currentMesh;
        public List<Vector3> vertices;
        public List<Vector2> uv;
        public List<Vector2> uv2;
        public List<Vector2> uv3;
        public List<Vector2> uv4;
        public List<int> triangles;
        public List<Mesh> result = new List<Mesh>();

        public void CheckAndCache()
        {
            // vertices is null only before the first call, which then falls through to create the
            // first set of lists.
            if (vertices != null) // means we are adding stuff
            {
                if (vertices.Count > NumericConstants.MaxVerticesPerMesh) // means we are closing stuff
                {
                    // Closing sets currentMesh to null, so the block below starts fresh lists for
                    // the next mesh.
                    CloseCurrentMesh();
                }
            }
            if (currentMesh == null)
            {
                currentMesh = new Mesh();
                vertices = new List<Vector3>();
                triangles = new List<int>();
                uv = new List<Vector2>();
                uv2 = new List<Vector2>();
                uv3 = new List<Vector2>();
                uv4 = new List<Vector2>();
            }
        }

        public List<Mesh> FinalizeAndGet()
        {
            // If nothing was ever added, no mesh is closed and the list comes back empty. A mesh
            // created by CheckAndCache but left with no vertices is dropped.
            CloseCurrentMesh();
            return result;
        }

        void CloseCurrentMesh()
        {
            if (vertices != null && vertices.Count > 0)
            {
                currentMesh.vertices = vertices.ToArray();
                currentMesh.triangles = triangles.ToArray();
                currentMesh.uv = uv.ToArray();
                // Every quad lies flat at height 0, so every normal points straight up.
                Vector3[] normals = new Vector3[vertices.Count];
                for (int i = 0; i < vertices.Count; i++)
                {
                    normals[i] = Vector3.up;
                }
                currentMesh.normals = normals;
                // Only non-empty channels are assigned. Base meshes fill uv and uv3; blend meshes
                // fill all four.
                if (uv2 != null && uv2.Count > 0)
                {
                    currentMesh.uv2 = uv2.ToArray();
                }
                if (uv3 != null && uv3.Count > 0)
                {
                    currentMesh.uv3 = uv3.ToArray();
                }
                if (uv4 != null && uv4.Count > 0)
                {
                    currentMesh.uv4 = uv4.ToArray();
                }
                result.Add(currentMesh);
                currentMesh = null;
            }
        }
    }
}

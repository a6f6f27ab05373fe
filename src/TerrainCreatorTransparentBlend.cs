/*
 * Builds terrain meshes from a per-tile grid of terrain indices. For each index it makes base
 * quads over that terrain's tiles, with texture UVs from a randomly chosen variation per block of
 * tiles and noise UVs stretched once over the map. It then makes, for each index, blend quads over
 * lower-index tiles that border that terrain; their uv2 picks an edge or corner piece of the blend
 * mask, so each higher index reaches onto its lower neighbors. Use Create or the constructor, then
 * SetTerrainDatas, optionally SetMaterials, then CreateTerrains; the static minimap flag swaps
 * textures and materials.
 */
using System.Collections.Generic;
using System.Linq;
using Infrastructure;
using UnityEngine;
using UnityEngine.SceneManagement;

namespace RalsaNo
{
    public class TerrainCreatorTransparentBlend
    {
        /// <summary>
        /// Read when a TerrainData is built from a TerrainType and when Validate picks default
        /// materials, so it must be set before both. In minimap mode no normal map is loaded.
        /// </summary>
        public static bool creatingMinimapTexture = false;
        
        public class TerrainData
        {
            public Texture texture;
            public Texture normalTexture;
            public GridPosition availableVariations;
            public int tilesPerTexture;
            public float normalStrength;

            /// <summary>
            /// With this constructor the normal strength defaults to 1.
            /// </summary>
            public TerrainData(Texture texture, Texture normalTexture, GridPosition availableVariations, int tilesPerTexture)
            {
                this.texture = texture;
                this.normalTexture = normalTexture;
                this.availableVariations = availableVariations;
                this.tilesPerTexture = tilesPerTexture;
                this.normalStrength = 1;
            }

            public TerrainData(TerrainType terrainType)
            {
                this.texture = Utils.GetTexture("Textures/Terrains", 
                    creatingMinimapTexture ? terrainType.MinimapTextureName : terrainType.TextureName);
                // Null when the type names no normal map or a minimap is being made; the materials
                // then receive a null bump texture.
                this.normalTexture = string.IsNullOrEmpty(terrainType.NormalName) || creatingMinimapTexture 
                    ? null : Utils.GetTexture("Textures/Terrains", terrainType.NormalName);
                this.availableVariations = terrainType.TextureVariations;
                this.tilesPerTexture = terrainType.TilesPerTexture;
                this.normalStrength = terrainType.NormalStrength;
            }
        }
        
        /// <summary>
        /// Terrain index per tile. Indices run from 0 to terrainCount-1, and higher indices are
        /// blended over lower ones.
        /// </summary>
        private int[,] grid;
        private int sizex, sizey;
        private int terrainCount;
        
        /// <summary>
        /// Indexed by terrain index; Validate requires at least terrainCount entries.
        /// </summary>
        private TerrainData[] terrainDatas;
        private Material terrainMat;
        private Material blendMat;
        
        /// <summary>
        /// For each terrain index, the variation picked for each block of tilesPerTexture by
        /// tilesPerTexture tiles. GenerateBaseMesh fills both this and uvSteps, and
        /// CreateBlendMeshes reuses them, so a blend quad shows the same texture patch as the base
        /// quad under it.
        /// </summary>
        private GridPosition[][,] selectedTextureVariations;
        private Vector2[] uvSteps;
        /// <summary>
        /// One tile's share of the noise texture, so the noise UVs cover 0 to 1 once across the
        /// whole map.
        /// </summary>
        private Vector2 noiseUvSteps;

        private Texture2D noiseTexture;

        public static TerrainCreatorTransparentBlend Create(MapInstance map)
        {
            var sizex = map.Size.x;
            var sizey = map.Size.y;
            
            var terrainTypes = new HashSet<TerrainType>();
            var grid = new int[sizex, sizey];
            
            for (var i = 0; i < sizex; i++)
            {
                for (var j = 0; j < sizey; j++)
                {
                    var terrainType = map.GetTerrainIntile(i, j);
                    grid[i, j] = terrainType.Id;
                    terrainTypes.Add(terrainType);
                }
            }
            
            // Ascending TerrainPriority decides the new indices, so the highest priority gets the
            // top index and is blended over everything else. Example: id 7 with priority 2 and id
            // 3 with priority 5 become indices 0 and 1. OrderBy is stable, so ties keep the set's
            // enumeration order.
            var terrainTypesQueue = terrainTypes.OrderBy(x => x.TerrainPriority).ToList();
            var newTypesDict = new Dictionary<int, int>();
            for (var i = 0; i < terrainTypesQueue.Count; i++)
            {
                newTypesDict[terrainTypesQueue[i].Id] = i;
            }
            
            // The grid is rewritten from terrain ids to these dense indices, which is what the
            // mesh passes compare against.
            var newGrid = new int[sizex, sizey];
            for (var i = 0; i < sizex; i++)
            {
                for (var j = 0; j < sizey; j++)
                {
                    newGrid[i, j] = newTypesDict[grid[i, j]];
                }
            }

            var terrainDatas = new TerrainData[terrainTypesQueue.Count];
            for (var i = 0; i < terrainTypesQueue.Count; i++)
            {
                terrainDatas[i] = new TerrainData(terrainTypesQueue[i]);
            }

            return new TerrainCreatorTransparentBlend(newGrid, terrainTypesQueue.Count).SetTerrainDatas(terrainDatas);
        }

        public TerrainCreatorTransparentBlend(int[,] grid, int terrainCount = -1)
        {
            this.grid = grid;
            this.sizex = grid.SizeX();
            this.sizey = grid.SizeY();
            this.noiseUvSteps = new Vector2(1f / this.sizex, 1f / this.sizey);
            
            // When no count is given, it becomes the largest index in the grid plus one. A grid
            // holding only 0 and 2 gives 3, and index 1 then has no tiles but still gets its own
            // passes. An empty grid leaves -1.
            if (terrainCount < 0)
            {
                for (var i = 0; i < sizex; i++)
                {
                    for (var j = 0; j < sizey; j++)
                    {
                        var terrainNum = grid[i, j];
                        if (terrainNum >= terrainCount)
                        {
                            terrainCount = terrainNum + 1;
                        }
                    }
                }               
            }
            this.terrainCount = terrainCount;
        }

        public TerrainCreatorTransparentBlend SetTerrainDatas(TerrainData[] terrainDatas)
        {
            this.terrainDatas = terrainDatas;
            return this;
        }

        public TerrainCreatorTransparentBlend SetMaterials(Material terrainMat, Material blendMat)
        {
            this.terrainMat = terrainMat;
            this.blendMat = blendMat;
            return this;
        }

        public GameObject CreateTerrains()
        {
            // A failed validation is logged and yields null instead of a root object.
            if (!this.Validate())
            {
                return null;
            }
            
            var terrainRoot = new GameObject("Terrains");
            
            // Base meshes must be generated first, because that step fills
            // selectedTextureVariations and uvSteps, which the blend pass reads.
            var baseMeshes = GenerateBaseMesh(grid, terrainCount);
            for (var i = 0; i < baseMeshes.Length; i++)
            {
                var meshes = baseMeshes[i];
                var terrainMat = GetTerrainMaterial(terrainDatas[i]);
                
                foreach (var mesh in meshes)
                {
                    // Each terrain gets its own copy of the terrain material with its textures,
                    // and one terrain can produce several meshes.
                    GameUtils.CreateTerrainObjectFromMesh(mesh, "terrain" + i, terrainMat, Vector3.zero, 0, terrainRoot.transform);
                }
            }
        
            for (var i = 0; i < terrainCount; i++)
            {
                // Blend meshes for index i cover tiles with lower indices. The terrain index is
                // passed as the fifth argument, where base meshes pass 0.
                var blendMeshes = CreateBlendMeshes(grid, i, terrainDatas[i].tilesPerTexture);
                var blendMat = GetBlendMaterial(terrainDatas[i]);

                foreach (var mesh in blendMeshes)
                {
                    GameUtils.CreateTerrainObjectFromMesh(mesh, "blend" + i, blendMat, Vector3.zero, i, terrainRoot.transform);
                }
            }

            return terrainRoot;
        }

        private bool Validate()
        {
            // With fewer data entries than terrain indices, the index-based lookups below would
            // fail, so creation stops here.
            if (terrainDatas == null || terrainDatas.Length < terrainCount)
            {
                Debug.LogException(new LoggedException("Terrain creator not initialized correctly"));
                return false;
            }
            
            // Unity's implicit bool is false for null or destroyed materials. Missing ones are
            // loaded from the Materials resources, with the minimap variants chosen while the
            // static flag is set.
            if (!terrainMat)
            {
                terrainMat = ResourceLoader<Material>.GetResource("Materials", creatingMinimapTexture ? 
                    "TerrainFullTileMinimapMat" : 
                    "TerrainFullTileMat");
            }

            if (!blendMat)
            {
                blendMat = ResourceLoader<Material>.GetResource("Materials", creatingMinimapTexture ? 
                    "TerrainTransparentBlendMinimapMat" : 
                    "TerrainTransparentBlendMat");
            }

            return true;
        }

        private List<Mesh>[] GenerateBaseMesh(int[,] grid, int terrainsCount)
        {
            this.uvSteps = new Vector2[terrainsCount];
            this.selectedTextureVariations = new GridPosition[terrainsCount][,];
            var meshes = new List<Mesh>[terrainsCount];
            
            for (var t = 0; t < terrainsCount; t++)
            {
                // Variations and UV steps are chosen per terrain because tilesPerTexture and the
                // variation layout differ between terrains.
                CalculateTextureVariations(sizex, sizey, t, terrainDatas[t], out this.selectedTextureVariations[t], out this.uvSteps[t]);
                var cacher = new TerrainMeshCacher();
                for (var i = 0; i < sizex; i++)
                {
                    for (var k = 0; k < sizey; k++)
                    {
                        if (grid[i, k] == t)
                        {
                            // Called before every quad is added; FinalizeAndGet returns a list, so
                            // one terrain can be split across several meshes.
                            cacher.CheckAndCache();
                            
                            // Vertices, uv and uv3 each grow by four per quad in the same corner
                            // order, which keeps every channel aligned with its vertices.
                            AddGridVerticesAndTris(i, k,
                                cacher.vertices, cacher.triangles);
                            AddTerrainTextureUvs(i, k, terrainDatas[t].tilesPerTexture, selectedTextureVariations[t], uvSteps[t], cacher.uv);
                            AddNoiseUvs(i, k, noiseUvSteps, cacher.uv3);
                        }
                    }
                }

                meshes[t] = cacher.FinalizeAndGet();
            }

            return meshes;
        }

        private static int AddGridVerticesAndTris(int x, int y, List<Vector3> vertices, 
            List<int> triangles)
        {
            // Index of the first new vertex, so the triangles (0,1,2) and (2,3,0) refer to this
            // quad only.
            var indexOffset = vertices.Count;
            var corners = new GridPosition(x, y).GetWorldCorners();
            for (var j = 0; j < 4; j++)
            {
                vertices.Add(corners[j].ToVector3());
            }
            triangles.Add(indexOffset);
            triangles.Add(indexOffset+1);
            triangles.Add(indexOffset+2);
            triangles.Add(indexOffset+2);
            triangles.Add(indexOffset+3);
            triangles.Add(indexOffset);
            
            return indexOffset;
        }

        private static void AddTerrainTextureUvs(int x, int y, int tilesPerTexture, GridPosition[,] selectedTextureVariations, Vector2 uvSteps, List<Vector2> uv)
        {
            // Tiles in the same block share one variation, and each tile takes its own slot inside
            // it. Example: tilesPerTexture 4 and variations (2,1) give steps of (0.125, 0.25).
            // Tile (5,2) lies in block (1,0) with slot offset (0.125, 0.5); with variation (1,0)
            // it adds (0.5, 0), so its UVs start at (0.625, 0.5).
            var textureVariation = selectedTextureVariations[x / tilesPerTexture, y / tilesPerTexture];
            
            var textureUvSlotOffset = new Vector2(
                (x % tilesPerTexture) * uvSteps.x,
                (y % tilesPerTexture) * uvSteps.y);
                
            var textureVariationOffset = new Vector2(
                uvSteps.x * tilesPerTexture * textureVariation.x,
                uvSteps.y * tilesPerTexture * textureVariation.y);

            var beginning = textureUvSlotOffset + textureVariationOffset;
                
            uv.Add(beginning);
            // Corner order is origin, +y, +x+y, +x, the same as in AddNoiseUvs and the blend plate
            // mappings.
            uv.Add(new Vector2(beginning.x, beginning.y + uvSteps.y));
            uv.Add(new Vector2(beginning.x + uvSteps.x, beginning.y + uvSteps.y));
            uv.Add(new Vector2(beginning.x + uvSteps.x, beginning.y));
        }

        private static void CalculateTextureVariations(int sizex, int sizey, int terrainIndex, TerrainData terrainData,
            out GridPosition[,] selectedTextureVariations, out Vector2 uvSteps)
        {
            var availableVariations = terrainData.availableVariations;
            var tilesPerTexture = terrainData.tilesPerTexture;
            // Block counts round up, so a partial block at the far edge still gets a variation; a
            // size of 10 with 4 tiles per texture gives 3 blocks.
            selectedTextureVariations = new GridPosition[Mathf.CeilToInt(sizex / (float) tilesPerTexture), Mathf.CeilToInt(sizey / (float) tilesPerTexture)];
            
            for (var i = 0; i < sizex; i += tilesPerTexture)
            {
                for (var j = 0; j < sizey; j += tilesPerTexture)
                {
                    // Each block's variation column and row are drawn independently with
                    // RandomGenerator.StaticInt, bounded by the available counts.
                    selectedTextureVariations[i / tilesPerTexture, j / tilesPerTexture] =
                        new GridPosition(RandomGenerator.StaticInt(0, availableVariations.x),
                        RandomGenerator.StaticInt(0, availableVariations.y));
                }
            }
                
            // One tile's UV size: the texture holds availableVariations.x variations across, each
            // tilesPerTexture tiles wide, so 2 variations of 4 tiles give 1/8.
            var xSlice = 1f / (tilesPerTexture * availableVariations.x);
            var ySlice = 1f / (tilesPerTexture * availableVariations.y);
            
            uvSteps = new Vector2(xSlice, ySlice);
        }

        private static void AddNoiseUvs(int x, int y, Vector2 uvSteps, List<Vector2> uv3)
        {
            // Depends only on the tile position, so base and blend quads on the same tile receive
            // identical noise coordinates.
            var beginning = new Vector2(x * uvSteps.x, y * uvSteps.y);
            uv3.Add(beginning);
            uv3.Add(new Vector2(beginning.x, beginning.y + uvSteps.y));
            uv3.Add(new Vector2(beginning.x + uvSteps.x, beginning.y + uvSteps.y));
            uv3.Add(new Vector2(beginning.x + uvSteps.x, beginning.y));
        }

        private List<Mesh> CreateBlendMeshes(int[,] grid, int terrainIndex, int tilesPerTexture)
        {
            var meshCacher = new TerrainMeshCacher();

            for (var i = 0; i < sizex; i++)
            {
                for (var j = 0; j < sizey; j++)
                {
                    meshCacher.CheckAndCache();

                    // AddBlendUvs appends four uv2 values per needed quad and returns how many
                    // quads it needs. The loop then adds that many stacked quads with identical
                    // geometry, texture and noise UVs, keeping uv2 in step with the vertices.
                    var meshesAdded = AddBlendUvs(grid, terrainIndex, i, j, meshCacher.uv2);
                    for (var repeat = 0; repeat < meshesAdded; repeat++)
                    {
                        AddGridVerticesAndTris(i, j, meshCacher.vertices, meshCacher.triangles);
                        AddTerrainTextureUvs(i, j, tilesPerTexture, this.selectedTextureVariations[terrainIndex],
                            uvSteps[terrainIndex], meshCacher.uv);
                        AddNoiseUvs(i, j, noiseUvSteps, meshCacher.uv3);
                    }
                }
            }

            return meshCacher.FinalizeAndGet();
        }

        private int AddBlendUvs(int[,] grid, int terrainIndex, int x, int y, List<Vector2> uv2)
        {
            // Only tiles whose index is below terrainIndex receive this terrain's blend; tiles of
            // the same or a higher index get none.
            if (grid[x, y] >= terrainIndex)
            {
                return 0;
            }
            
            var terrainNeighbors = GetNeighborsWithTerrain(grid, terrainIndex, x, y, MapSearcher.directNeighbors, out var terrainNeighborsCount);
            var terrainCornerNeighbors = GetNeighborsWithTerrain(grid, terrainIndex, x, y, MapSearcher.diagonalNeighbors, out var checkCornerCount);

            var adjacentOrCornerMeshRequests = 0;
            if (terrainNeighborsCount >= 1)
            {
                adjacentOrCornerMeshRequests +=
                    AddAdjacentBlendUvs(terrainNeighbors, MapSearcher.directNeighbors.Length, x, y, uv2);
            }

            if (checkCornerCount > 0)
            {
                for (var i = 0; i < MapSearcher.diagonalNeighbors.Length; i++)
                {
                    // Diagonal i is paired with direct neighbors i and (i+3)%4, and its corner
                    // piece is added only when neither of them has the terrain, because an edge
                    // piece would already cover that corner. Example: a tile whose only matching
                    // neighbors are one side and a diagonal not touching that side gets two quads,
                    // one edge and one corner.
                    if (terrainCornerNeighbors[i] && !terrainNeighbors[i] && !terrainNeighbors[(i + 3) % 4])
                    {
                        this.AddCornerBlendUvs(i, x, y, uv2);
                        adjacentOrCornerMeshRequests++;
                    }
                }
            }

            return adjacentOrCornerMeshRequests;
        }

        private int AddAdjacentBlendUvs(ConnectionDirections terrainNeighbors, int maxConnections, int x, int y, List<Vector2> uv2)
        {
            // Four corners of the edge piece's cell in the blend mask, listed in the quad's corner
            // order.
            var plateMapping = new List<Vector2>();
            plateMapping.Add(new Vector2(0.666f, 0.333f));
            plateMapping.Add(new Vector2(0.666f, 0.666f));
            plateMapping.Add(new Vector2(1f, 0.666f));
            plateMapping.Add(new Vector2(1f, 0.333f));
            
            // A neighbor in direction MapSearcher.Left gets offset 0 and uses the cell unrotated;
            // each further direction index rotates the UV list by one corner.
            var up = 4 - MapSearcher.Left;
            var adjacentMeshRequests = 0;
            
            for (var serial = 0; serial < maxConnections; serial++)
            {
                if (terrainNeighbors[serial])
                {
                    var offset = (serial + up) % 4;
                    for (var i = 0; i < 4; i++)
                    {
                        // Example: offset 1 assigns the quad's corners entries 3, 0, 1 and 2 of
                        // plateMapping.
                        uv2.Add(plateMapping[(i + 4 - offset) % 4]);
                    }

                    // One count per matching side, so a tile bordered on three sides receives
                    // three stacked edge quads.
                    adjacentMeshRequests++;
                }
            }

            return adjacentMeshRequests;
        }

        private void AddCornerBlendUvs(int cornerNum, int x, int y, List<Vector2> uv2)
        {
            var plateMapping = new List<Vector2>();
            plateMapping.Add(new Vector2(0.666f, 0.666f));
            plateMapping.Add(new Vector2(0.666f, 1f));
            plateMapping.Add(new Vector2(1f, 1f));
            plateMapping.Add(new Vector2(1f, 0.666f));

            // The diagonal whose index equals MapSearcher.SoloDownLeft uses the corner cell
            // unrotated; other diagonals rotate it the same way edges do.
            var up = 4 - MapSearcher.SoloDownLeft;
            var offset = (cornerNum + up) % 4;

            for (int i = 0; i < 4; i++)
            {
                uv2.Add(plateMapping[(i + 4 - offset) % 4]);
            }
        }

        private static ConnectionDirections GetNeighborsWithTerrain(int[,] grid, int terrainIndex, int x, int y, 
            GridPosition[] neighborsDelta, out int count)
        {
            ConnectionDirections res = new ConnectionDirections();
            count = 0;
            
            for (var i = 0; i < neighborsDelta.Length; i++)
            {
                var delta = neighborsDelta[i];
                var checkX = delta.x + x;
                var checkY = delta.y + y;
                // Neighbors outside the grid never count, so map edges produce no blend toward the
                // outside.
                if (MapUtils.IsInBounds(checkX, checkY, grid) && grid[checkX, checkY] == terrainIndex)
                {
                    // Sets the flag for direction index i, which follows the order of
                    // neighborsDelta.
                    res.Add(i);
                    count++;
                }
            }

            return res;
        }

        private Material GetTerrainMaterial(TerrainData terrainData)
        {
            // A new Material built from the template is a separate copy, so setting per-terrain
            // textures leaves the shared template unchanged.
            var material = new Material(terrainMat);
            material.SetTexture("_MainTex", terrainData.texture);
            material.SetTexture("_BumpMap", terrainData.normalTexture);
            material.SetFloat("_BumpScale", terrainData.normalStrength);

            return material;
        }

        private Material GetBlendMaterial(TerrainData terrainData)
        {
            // Sets the same properties as the base material, on a copy of the blend template.
            var blendMaterial = new Material(blendMat);
            blendMaterial.SetTexture("_MainTex", terrainData.texture);
            blendMaterial.SetTexture("_BumpMap", terrainData.normalTexture);
            blendMaterial.SetFloat("_BumpScale", terrainData.normalStrength);

            return blendMaterial;
        }
    }
}

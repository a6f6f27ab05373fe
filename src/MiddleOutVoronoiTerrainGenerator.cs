/*
 * Turns a coarse grid of terrain cells into terrain type ids by giving each Voronoi quadrant one
 * terrain. GenerateMapInternal builds the Voronoi generator on first use unless one was injected,
 * picks the map named by "resultmap", builds a quadrant adjacency graph and then assigns terrains.
 * Each cell then takes the terrain of the quadrant it is anchored to. Assignment first marks
 * quadrants touching the border band with the edge terrain, then grows each configured terrain as
 * a random flood outward from the centre, and gives every leftover quadrant the remainder terrain.
 * The graph in quadrantConnectivity must be built before assignment or the centre search run.
 */
using Infrastructure;
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

namespace RalsaNo
{
    public class MiddleOutVoronoiTerrainGenerator : TerrainGeneratorBase
    {
        /// <summary>
        /// Cells whose distance to the nearest border is at most this value mark their quadrant as
        /// edge terrain; with 3, rows and columns 0 through 3 from each side qualify. The
        /// constructor overwrites this default from config.
        /// </summary>
        protected int minEdgeDistance = 3;
        protected TerrainType edgeTerrain;
        protected TerrainType remainderTerrain;
        /// <summary>
        /// Pairs of terrain and number of quadrants to claim, kept in config order, so the first
        /// entry is grown from the map centre and later entries continue from where the previous
        /// one stopped.
        /// </summary>
        protected List<KeyValuePair<TerrainType, int>> genOrder;
        protected VoronoiMultiMapGenerator voronoiGen;
        /// <summary>
        /// Rebuilt on every GenerateMapInternal call and read by both AssignTerrainsToQuadrants and
        /// GetFreeQuadFromCenter.
        /// </summary>
        protected QuadrantGraphNode[,] quadrantConnectivity;

        public MiddleOutVoronoiTerrainGenerator(GridPosition size, ConfigEntity genConfig, TypesManager typesManager) : base(size, genConfig, typesManager)
        {
            this.edgeTerrain = typesManager.GetByKey<TerrainType>(genConfig.GetValue<string>(ConfigConstants.MapGenEdgeTerrain));
            this.remainderTerrain = typesManager.GetByKey<TerrainType>(genConfig.GetValue<string>(ConfigConstants.MapGenRemainderTerrain));
            this.minEdgeDistance = genConfig.GetValue<int>(ConfigConstants.MapGenMinEdgeDistance);
            this.genOrder = new List<KeyValuePair<TerrainType, int>>();
            foreach(var t in genConfig.GetValue<List<ConfigEntity>>(ConfigConstants.MapGenTerrainsFromCenterList))
            {
                this.genOrder.Add(new KeyValuePair<TerrainType, int>(
                    t.GetValue<TerrainType>(ConfigConstants.MapGenTerrain),
                    t.GetValue<int>(ConfigConstants.MapGenTerrainsFromCenterListAmount)));
            }
        }

        public override void GenerateMapInternal(int[,] result)
        {
            // An already present generator, from SetMultiVoronoiGenerator or an earlier call, is
            // reused, so its Voronoi maps are not generated again.
            if(this.voronoiGen is null)
            {
                this.voronoiGen = new VoronoiMultiMapGenerator(this.terrainTileCount.x, this.terrainTileCount.y);
                this.voronoiGen.GenerateVoronoiMaps(this.genConfig.GetChild("voronoi", false));
            }

            IVoronoiMap voronoiMap = this.voronoiGen.GetVoronoiMap(this.genConfig.GetValue<string>("resultmap"));

            this.quadrantConnectivity = this.GetQuadrantConnectivity(voronoiMap);
            int[,] quadrantsTerrain = this.AssignTerrainsToQuadrants(voronoiMap);

            // The result is indexed by terrain cell rather than by quadrant, so every cell
            // anchored to the same quadrant receives the same terrain id.
            for(int terrainX = 0; terrainX < this.terrainTileCount.x; terrainX++)
            {
                for(int terrainY = 0; terrainY < this.terrainTileCount.y; terrainY++)
                {
                    GridPosition voronoiQuadrant = voronoiMap.GetTileAnchorQuadrant(terrainX, terrainY);
                    result[terrainX, terrainY] = quadrantsTerrain[voronoiQuadrant.x, voronoiQuadrant.y];
                }
            }
        }

        /// <summary>
        /// Only has an effect if called before the first GenerateMapInternal, because that method
        /// creates its own generator only when this field is still null.
        /// </summary>
        public void SetMultiVoronoiGenerator(VoronoiMultiMapGenerator voronoiGen)
        {
            this.voronoiGen = voronoiGen;
        }

        protected virtual int[,] AssignTerrainsToQuadrants(IVoronoiMap vmap)
        {
            GridPosition quadrantNumber = vmap.QuadrantCount;

            int[,] mapResult = new int[quadrantNumber.x, quadrantNumber.y];
            bool[,] assigned = new bool[quadrantNumber.x, quadrantNumber.y];
            HashSet<GridPosition> neighbours;

            // A quadrant becomes edge terrain as soon as any one of its anchored cells falls in
            // the border band, even if most of its cells lie deeper inside the map.
            for(int terrainX = 0; terrainX < this.terrainTileCount.x; terrainX++)
            {
                for(int terrainY = 0; terrainY < this.terrainTileCount.y; terrainY++)
                {
                    if(this.DistanceFromEdge(terrainX, terrainY, vmap.SizeX, vmap.SizeY) <= this.minEdgeDistance )
                    {
                        GridPosition voronoiQuadrant = vmap.GetTileAnchorQuadrant(terrainX, terrainY);
                        if(!assigned[voronoiQuadrant.x, voronoiQuadrant.y])
                        {
                            mapResult[voronoiQuadrant.x, voronoiQuadrant.y] = this.edgeTerrain.Id;
                            assigned[voronoiQuadrant.x, voronoiQuadrant.y] = true;
                        }
                    }
                }
            }

            neighbours = new HashSet<GridPosition>();
            // The growth starts at the quadrant holding the centre cell of the terrain grid.
            neighbours.Add(vmap.GetTileAnchorQuadrant(this.terrainTileCount.x / 2, this.terrainTileCount.y / 2));
                               
            for(int terrainNo = 0; terrainNo < this.genOrder.Count; terrainNo++)
            {
                int type = this.genOrder[terrainNo].Key.Id;
                int amount = this.genOrder[terrainNo].Value;


                // A later terrain starts from a random quadrant still on the previous terrain's
                // frontier, so consecutive terrains border each other; an NA result means that
                // frontier is empty.
                GridPosition nextQuad = neighbours.GetRandomElement(GridPosition.NA);

                /// quadrant from center
                if(nextQuad == GridPosition.NA)
                {
                    // Falls back to the unfilled quadrant closest to the centre in graph hops; NA
                    // means nothing reachable is free, which ends all further terrain placement.
                    nextQuad = this.GetFreeQuadFromCenter(assigned, vmap);
                    if(nextQuad == GridPosition.NA)
                        break;
                }

                // The frontier is narrowed to the single start so the new terrain grows as one
                // region from that point.
                neighbours.Clear();
                neighbours.Add(nextQuad);

                // Each step claims one random frontier quadrant and adds its unassigned graph
                // neighbours, so amount counts quadrants, not cells.
                for(int i = 0; i < amount; i++)
                {
                    if(neighbours.Count == 0)
                    {
                        UnityEngine.Debug.LogException(new LoggedException("No more neighbors"));
                        break;
                    }

                    GridPosition quad = neighbours.GetRandomElement();
                    mapResult[quad.x, quad.y] = type;
                    assigned[quad.x, quad.y] = true;
                    neighbours.Remove(quad);
                    foreach (GridPosition n in this.quadrantConnectivity[quad.x, quad.y].Neighbours)
                    {
                        if (!assigned[n.x, n.y])
                            neighbours.Add(n);
                    }

                    /// nobody puts baby into corner
                    if (neighbours.Count == 0)
                    {
                        // When the region is boxed in by claimed quadrants, growth jumps to the
                        // free quadrant nearest the centre so the full amount can still be placed,
                        // at the cost of a split region.
                        GridPosition quadCorner = this.GetFreeQuadFromCenter(assigned, vmap);
                        if(quadCorner == GridPosition.NA)
                        {
                            break;
                        }
                        neighbours.Add(quadCorner);
                    }
                }
            }

            // Whatever neither the edge pass nor the terrain growth claimed gets the remainder
            // terrain, so every quadrant ends up with a terrain id.
            for(int qx = 0; qx < quadrantNumber.x; qx++)
            {
                for(int qy = 0; qy < quadrantNumber.y; qy++)
                {
                    if(!assigned[qx, qy])
                    {
                        mapResult[qx, qy] = this.remainderTerrain.Id;
                        assigned[qx, qy] = true;
                    }
                }
            }

            return mapResult;
        }

        /// <summary>
        /// Breadth-first search over the quadrant graph from the centre quadrant, returning the
        /// first unfilled quadrant it dequeues, which is one with the fewest hops from the centre.
        /// The done array keeps each quadrant from being queued twice; NA comes back when every
        /// reachable quadrant is filled.
        /// </summary>
        protected GridPosition GetFreeQuadFromCenter(bool[,] filledQuadrants, IVoronoiMap vmap)
        {
            Queue<GridPosition> todo = new Queue<GridPosition>();
            bool[,] done = new bool[vmap.QuadrantCount.x, vmap.QuadrantCount.y];
            GridPosition center = vmap.GetTileAnchorQuadrant(this.terrainTileCount.x / 2, this.terrainTileCount.y / 2);
            done[center.x, center.y] = true;
            todo.Enqueue(center);

            while(todo.Count > 0)
            {
                GridPosition curr = todo.Dequeue();
                if(!filledQuadrants[curr.x, curr.y])
                    return curr;

                foreach(GridPosition n in this.quadrantConnectivity[curr.x, curr.y].Neighbours)
                {
                    if(!done[n.x, n.y])
                    {
                        done[n.x, n.y] = true;
                        todo.Enqueue(n);
                    }
                }
            }

            return GridPosition.NA;
        }

        /// <summary>
        /// Distance to the nearest border in cells, 0 on the border itself; for position (2,5) in a
        /// 10 by 10 grid it is min(2, 5, 7, 4) = 2.
        /// </summary>
        protected int DistanceFromEdge(int posX, int posY, int sizeX, int sizeY)
        {
            return Mathf.Min(posX, posY, sizeX - posX - 1, sizeY - posY - 1);
        }

        /// <summary>
        /// Builds one node per quadrant, then looks at each tile's four orthogonal in-bounds
        /// neighbours and counts a contact from the tile's quadrant to the neighbour's quadrant.
        /// Neighbours in the same quadrant are counted as well, so a node usually lists itself;
        /// callers skip it through their assigned or done checks.
        /// </summary>
        protected QuadrantGraphNode[,] GetQuadrantConnectivity(IVoronoiMap vmap)
        {
            GridPosition numQuadrants = vmap.QuadrantCount;
            var resultConnectivity = new QuadrantGraphNode[numQuadrants.x, numQuadrants.y];
            for(int quadX = 0; quadX < numQuadrants.x; quadX++)
            {
                for(int quadY = 0; quadY < numQuadrants.y; quadY++)
                {
                    resultConnectivity[quadX, quadY] = new QuadrantGraphNode(new GridPosition(quadX, quadY));
                }
            }

            for(int tileX = 0; tileX < vmap.SizeX; tileX++)
            {
                for(int tileY = 0; tileY < vmap.SizeY; tileY++)
                {
                    GridPosition quadrant = vmap.GetTileAnchorQuadrant(tileX, tileY);
                    resultConnectivity[quadrant.x, quadrant.y].AddTile(new GridPosition(tileX, tileY));

                    // for each tile, for each direction
                    for(int dX = -1; dX <= 1; dX++)
                    {
                        for(int dY = -1; dY <= 1; dY++)
                        {
                            // taxicab neighbors
                            if((dX == 0) != (dY == 0) && MapUtils.IsInBounds(tileX + dX, tileY + dY, vmap.SizeX, vmap.SizeY))
                            {
                                // Logs the tile and direction that failed before rethrowing, so
                                // the failure can be traced to a position.
                                try
                                {
                                    GridPosition neighbourQuadrant = vmap.GetTileAnchorQuadrant(tileX + dX, tileY + dY);
                                    resultConnectivity[quadrant.x, quadrant.y].AddNeighbour(neighbourQuadrant);
                                }
                                catch(Exception e)
                                {
                                    UnityEngine.Debug.LogErrorFormat("Error: {0},{1} delta {2},{3}", tileX, tileY, dX, dY);
                                    throw e;
                                }
                            }
                        }
                    }
                }
            }

            return resultConnectivity;
        }

        /// <summary>
        /// Counts, per neighbouring quadrant, how many tile edges touch it. Neighbours exposes only
        /// those with at least 3 contacts, so quadrants that meet along just one or two tile edges
        /// are not treated as adjacent. Each adjacent tile pair is counted once from each side, so
        /// both nodes see the same count.
        /// </summary>
        protected class QuadrantGraphNode
        {
            private Dictionary<GridPosition, int> neighbours;
            private HashSet<GridPosition> tiles;
            public IEnumerable<GridPosition> Neighbours => this.neighbours.Where(x => x.Value >= 3).Select(x => x.Key);

            public QuadrantGraphNode(GridPosition quadrant)
            {
                this.neighbours = new Dictionary<GridPosition, int>();
                this.tiles = new HashSet<GridPosition>();
            }

            public void AddNeighbour(GridPosition neighbour)
            {
                // Ensures the key exists with a count of 0 so the increment below cannot fail on a
                // new neighbour.
                this.neighbours.GetOrAdd(neighbour, 0);
                this.neighbours[neighbour]++;
            }

            public void AddTile(GridPosition tile)
            {
                this.tiles.Add(tile);
            }
        }
    }
}

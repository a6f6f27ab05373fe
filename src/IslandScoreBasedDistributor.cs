/*
 * Picks islands for resources by weighted random choice, steering repeated picks apart from each
 * other and toward the home island. The constructor gives each island a quadrant and a base score
 * from its distance to the home island. GetRandomIsland turns the scores of the offered islands
 * into weights and draws one. It then lowers the scores of that island, its direct neighbours, its
 * quadrant and the two side-sharing quadrants. Penalties go both to a general table and to a table
 * kept per resource id, and both tables persist between calls, so each pick shapes every later
 * one.
 */
using System.Collections.Generic;
using Infrastructure;

namespace RalsaNo
{
    public class IslandScoreBasedDistributor
    {
        /// <summary>
        /// General score per island id, lowered by every pick whatever its resource.
        /// </summary>
        protected System.Collections.Generic.Dictionary<int, float> islandScores = new Dictionary<int, float>();
        /// <summary>
        /// Extra scores per resource id, added to the general score only when that resource is
        /// placed.
        /// </summary>
        protected Dictionary<string, Dictionary<int, float>> resourceSpecificScores = new Dictionary<string, Dictionary<int, float>>();

        protected RandomGenerator random;
        protected IslandsMap islandsMap;
        protected GridPosition size;

        /// <summary>
        /// Four sets of island ids, one per quadrant, filled in the constructor and read by
        /// ModifyQuadScores.
        /// </summary>
        protected HashSet<int>[] quadrantIslands = new HashSet<int>[4];
        protected int[] islandToQuadrant;

        private float neighborGeneralPenalty;
        private float neighborSameResourceExtraPenalty;
        private float quadGeneralPenalty;
        private float quadSameResourceExtraPenalty;
        private float adjacentQuadSameResourcePenalty;
        private float centerDistancePenalty;

        public IslandScoreBasedDistributor(RandomGenerator random, IslandsMap islandsMap, GridPosition size, ConfigEntity config)
        {
            this.random = random;
            this.islandsMap = islandsMap;
            this.size = size;
            this.neighborGeneralPenalty = config.GetValue<float>("neighbor-penalty");
            this.neighborSameResourceExtraPenalty = config.GetValue<float>("neighbor-same-resource-penalty");
            this.quadGeneralPenalty = config.GetValue<float>("quad-penalty");
            this.quadSameResourceExtraPenalty = config.GetValue<float>("quad-same-resource-penalty");
            this.adjacentQuadSameResourcePenalty = config.GetValue<float>("adjacent-quad-same-resource-penalty");
            this.centerDistancePenalty = config.GetValue<float>("center-distance-penalty");

            // Island distances from the home island, indexed by island id and used for the base
            // score below.
            var distFromCenter = islandsMap.GetDistances(NumericConstants.MapGenHomeIslandNumber);

            for (int i = 0; i < 4; i++)
            {
                quadrantIslands[i] = new HashSet<int>();
            }

            islandScores[NumericConstants.MapGenHomeIslandNumber] = 0f;
            islandToQuadrant = new int[islandsMap.HighestIslandId + 1];
            // The loop starts at id 2, and every id up to HighestIslandId gets a score and a
            // quadrant entry.
            for (int i = 2; i <= islandsMap.HighestIslandId; i++)
            {
                int xSum = 0;
                int ySum = 0;
                int count = 0;
                var tiles = islandsMap.GetIslandTiles(i);
                if (tiles == null)
                {
                    // An island without tiles gets a very low score and joins no quadrant set, so
                    // neighbour and quadrant penalties never reach it.
                    islandScores[i] = -10000f;
                    islandToQuadrant[i] = 0;
                    continue;
                }
                foreach (var tile in tiles)
                {
                    xSum += tile.x;
                    ySum += tile.y;
                    count++;
                }
                // The average uses integer division, so the centroid truncates toward zero.
                int avgX = xSum / count;
                int avgY = ySum / count;
                // Quadrants run in a cycle: 0 has high y and low x, 1 high y and high x, 2 low y
                // and high x, 3 low y and low x. Neighbours in this cycle share a side, which
                // ModifyScores relies on.
                int quadIndex = avgY > this.size.y / 2 ? (avgX <= this.size.x / 2 ? 0 : 1) : (avgX > size.x / 2) ? 2 : 3;
                quadrantIslands[quadIndex].Add(i);
                islandToQuadrant[i] = quadIndex;
                // An island at distance 1 gets 0, and one at distance 3 with a penalty of 0.5 gets
                // -1.
                islandScores[i] = -(distFromCenter[i] - 1) * centerDistancePenalty;
            }
        }

        public int GetRandomIsland(string resourceId, List<int> options)
        {
            var chances = GetChances(resourceId, options);

            int selected = Utils.GetRandomByChances(chances);
            // The scores change only when the draw returns a positive island id.
            if (selected > 0)
                ModifyScores(resourceId, selected);
            return selected;
        }

        private float GetIslandScore(int islandId, string resourceId)
        {
            var resourceScores = resourceSpecificScores.GetOrDefault(resourceId, null);
            return islandScores.GetOrDefault(islandId, 0f) + (resourceScores == null ? 0f : resourceScores.GetOrDefault(islandId, 0f));
        }

        private Dictionary<int, float> GetChances(string resourceId, List<int> options)
        {
            var resourceScores = new Dictionary<int, float>();

            float maxScore = float.MinValue;
            foreach (var option in options)
            {
                var single = GetIslandScore(option, resourceId);
                resourceScores[option] = single;
                if (single > maxScore)
                    maxScore = single;
            }
            // Only options scoring within 1 of the best remain, weighted by how close they are.
            // For scores -0.5, -1.2 and -2 the cut is -1.5, giving weights 1 and 0.3, and the last
            // option is dropped.
            float cut = maxScore - 1;
            foreach (var option in options)
            {
                var result = resourceScores[option] - cut;
                if (result > 0)
                {
                    resourceScores[option] = result;
                }
                else
                {
                    resourceScores.Remove(option);
                }
            }

            return resourceScores;
        }

        private void ModifyScores(string resourceId, int selectedIsland)
        {
            // The large drop pushes a chosen island out of the 1-point window, so it is picked
            // again only when every other option sits just as low.
            islandScores[selectedIsland] -= 10000f;
            Dictionary<int, float> resourceScores = resourceSpecificScores.GetOrAddNew(resourceId);

            // neighbors
            foreach (var neigbor in islandsMap.GetIslandsInDistnace(selectedIsland, 1, 1, x => true))
            {
                islandScores[neigbor] -= this.neighborGeneralPenalty;
                resourceScores[neigbor] = resourceScores.GetOrDefault(neigbor, 0f) - this.neighborSameResourceExtraPenalty;
            }

            // same quad
            int quadrant = islandToQuadrant[selectedIsland];
            ModifyQuadScores(quadrant, resourceScores, quadGeneralPenalty, quadSameResourceExtraPenalty);

            // adjacent quads
            int firstNeigQuad = (quadrant + 1) % 4;
            int secondNeigQuad = (quadrant + 3) % 4;
            ModifyQuadScores(firstNeigQuad, resourceScores, 0f, adjacentQuadSameResourcePenalty);
            ModifyQuadScores(secondNeigQuad, resourceScores, 0f, adjacentQuadSameResourcePenalty);
        }

        private void ModifyQuadScores(int quadrant, Dictionary<int, float> resourceScores, float generalPenalty, float sameResourcePenalty)
        {
            foreach (var inQuad in quadrantIslands[quadrant])
            {
                islandScores[inQuad] -= generalPenalty;
                // A missing resource entry counts as 0 before the penalty is subtracted.
                resourceScores[inQuad] = resourceScores.GetOrDefault(inQuad, 0f) - sameResourcePenalty;
            }
        }
    }
}

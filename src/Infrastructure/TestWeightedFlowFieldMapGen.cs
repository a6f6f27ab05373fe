/*
 * Turns one connected-islands generator run into a grid of blocked tiles: each attempt builds a
 * fresh generator from the stored settings, steps its GenerateMap enumerator to the end, then
 * marks cells with a negative map value as blocked. A MapGenException is logged and retried, up to
 * five attempts.
 */
using System.Collections.Generic;
using UnityEngine;

namespace Infrastructure
{
    public class TestWeightedFlowFieldMapGen
    {
        private RandomGenerator random;
        private GridPosition size;
        private ConnectedIslandsMapGenerator.Settings genSettings;

        public TestWeightedFlowFieldMapGen(GridPosition size, ConfigEntity config)
        {
            this.size = size;
            genSettings = new ConnectedIslandsMapGenerator.Settings(size, config);
        }
        
        public bool[,] GenerateBlockedTiles()
        {
            var count = 0;
            bool[,] blocked = null;

            // If all five attempts throw, count reaches 5, the loop ends and null is returned;
            // other exception types propagate.
            do
            {
                try
                {
                    var gen = new ConnectedIslandsMapGenerator(genSettings, new List<GridPosition>());
                    var f = gen.GenerateMap();
                    while(f.MoveNext())
                    {
                        
                    }
                
                    blocked = new bool[size.x, size.y];
                    for (int x = 0; x < size.x; x++)
                    {
                        for (int y = 0; y < size.y; y++)
                        {
                            blocked[x,y] = gen.map[x, y] < 0;
                        }
                    }
                } catch (MapGenException e)
                {
                    count++;
                    Debug.LogException(e);
                    Debug.LogError("Exception generating map. Trying again. Attempts: " + count);
                    continue;
                }
                
                break;

            } while (count < 5);
            return blocked;
        }
    }
}

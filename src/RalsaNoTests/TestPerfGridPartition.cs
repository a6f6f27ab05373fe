/*
 * Benchmarks range queries on GridSpacePartitionManager: on start it fills a partition covering
 * the inspector-sized map with unitsPerGrid TestObj instances per cell, and every frame it queries
 * the partition around each unit and sums squared distances to the results. A countdown logs the
 * avg field every three seconds.
 */
using System;
using System.Collections.Generic;
using Infrastructure;
using UnityEngine;

namespace RalsaNoTests
{
    /// <summary>
    /// Minimal object that can be stored in the partition; its grid position is derived once from
    /// the world position and is not updated if WorldPosition is set later.
    /// </summary>
    public class TestObj: IHasGridPosition, IHasWorldPosition
    {
        public GridPosition GridPosition { get; set; }
        public WorldPosition WorldPosition { get; set; }

        public TestObj(WorldPosition pos)
        {
            GridPosition = pos.ToGridPosition();
            WorldPosition = pos;
        }
    }
    
    public class TestPerfGridPartition : MonoBehaviour
    {
        public Vector2 size = new Vector2(10f, 10f);
        public int quadSize = 2;
        public int unitsPerGrid = 5;
        public int searchDistance = 5;
    
        private GridSpacePartitionManager<TestObj> pm;
        private GridPosition mapSize;
        private List<TestObj> units;

        float avg = 0;

        private void Start()
        {
            // Inspector size is rounded to whole cells, e.g. 10.4 x 9.6 becomes 10 x 10.
            mapSize = new GridPosition(Mathf.RoundToInt(size.x), Mathf.RoundToInt(size.y));
            pm = new GridSpacePartitionManager<TestObj>(mapSize, quadSize);
            units = new List<TestObj>();

            GenerateUnits();
        }

        private float time = 3;
    
        void Update()
        {
            float avgLocal = 0;
            foreach (var u in units)
            {
                float distance = 0.0f;
                int count = 0;
                foreach (var u2 in pm.GetObjectsInRange(u.WorldPosition, searchDistance))
                {
                    distance += MapUtils.GetDistanceSquared(u2.WorldPosition, u.WorldPosition);
                    count++;    
                }
            }

            // With no units, for example a size that rounds to zero, this is 0f / 0 and yields
            // NaN.
            avg = avgLocal / units.Count;
            
            time -= Time.deltaTime;
            if (time <= 0f)
            {

                time = 3f;
                Debug.Log("Average: " + avg);
            }
        }

        void GenerateUnits()
        {
            // Creates mapSize.x * mapSize.y * unitsPerGrid objects, e.g. 10 x 10 x 5 = 500, each
            // registered both in the partition and in units.
            for (int x = 0; x < mapSize.x; x++)
            {
                for (int y = 0; y < mapSize.y; y++)
                {
                    for (int i = 0; i < unitsPerGrid; i++)
                    {
                        var worldPos = new GridPosition(x, y).ToWorldRandom();
                        var obj = new TestObj(worldPos);
                        pm.AddObject(obj);
                        units.Add(obj);
                    }
                }
            }
        }

        void IterateFlat<T>(IEnumerable<HashSet<T>> lstOfLst, Action<T> action)
        {
            foreach (var lst in lstOfLst)
            {
                foreach (var t in lst)
                {
                    action(t);
                }
            }
        }
    }
}

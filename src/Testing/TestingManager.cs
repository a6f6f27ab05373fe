/*
 * Runs a small grid steering simulation. TestSteeringManager owns the blocked-tile grid, a spatial
 * partition of units and a GroupMoveNumbers component with tuning values; each Simulate step moves
 * every unit out of a blocked or off-map tile, gathers nearby units, sums the steering of each
 * enabled behavior in list order, then scales, clamps and applies it as a force. The behaviors
 * push away from blocked tiles, follow a TestFlowField built by Dijkstra from target cells, or
 * seek a fixed point. The flow field holds the manager's blockedTiles array itself, so toggled
 * tiles take effect after OnBlockChanged recalculates it.
 */
using System.Collections.Generic;
using System.Linq;
using Infrastructure;
using RalsaNo;
using UnityEngine;

namespace Testing
{
    public abstract class TestSteeringBase : MonoBehaviour
    {
        public int order;
        
        public abstract Vector2 GetSteering(TestSteeringUnit unit, GroupMoveNumbers numbers, 
            IEnumerable<TestSteeringUnit> neighbors, TestSteeringManager steeringManager, float deltaTime);
        

        /// <summary>
        /// Behaviors with isOn false are skipped by SimulateUnit and add nothing.
        /// </summary>
        public bool isOn = true;
    }
    
    public class TestSteeringBlockedTiles : TestSteeringBase
    {
        public override Vector2 GetSteering(TestSteeringUnit unit, GroupMoveNumbers numbers, 
            IEnumerable<TestSteeringUnit> neighbors, TestSteeringManager steeringManager, float deltaTime)
        {
            var pos = unit.WorldPosition;
            var gPos = pos.ToGridPosition();

            Vector2 steering = Vector2.zero;

            var cs = new GridPosition(1, 1);
            var size = steeringManager.size;

            // Checks the four orthogonal neighbors and the unit's own tile; cells off the map are
            // repelled from as if blocked, so units are pushed back inside the grid.
            foreach (var d in blockerTestDeltas)
            {
                int nx = gPos.x + d.x;
                int ny = gPos.y + d.y;

                if (nx >= size.x || nx < 0 || ny >= size.y || ny < 0)
                {
                    var nGridPos = new GridPosition(nx, ny);
                    steering += GetSteeringAwayFromBlocker(unit, nGridPos.ToWorldCenter(), cs, pos);
                    continue;
                }

                if (steeringManager.blockedTiles[nx, ny])
                {
                    var nGridPos = new GridPosition(nx, ny);
                    var nWorld = nGridPos.ToWorldCenter();
                    
                    steering += GetSteeringAwayFromBlocker(unit, nWorld, cs, pos);
                }
            }

            return steering;
        }

        private GridPosition[] blockerTestDeltas = new []
        {
            new GridPosition(-1, 0), 
            
            new GridPosition(0, 1), 
            new GridPosition(1, 0), 
            new GridPosition(0, -1),
            
            new GridPosition(0, 0),
        };

        /// <summary>
        /// Repulsion falls linearly with distance to the blocker's closest point: full maxForce at
        /// or below minDistance, none from maxDistance on. With minDistance 0.2, maxDistance 1 and
        /// a distance of 0.6, InverseLerp gives 0.5 and the push is 0.5 * maxForce. A unit exactly
        /// on that point gets a zero vector, as normalizing a zero vector yields zero.
        /// </summary>
        protected Vector2 GetSteeringAwayFromBlocker(TestSteeringUnit unit, WorldPosition blockCenter, 
            GridPosition cellSize, WorldPosition unitWorldPos)
        {
            var calc = new MapObjectPositionCalc(blockCenter, cellSize);
            var blockedWorldPos = calc.GetClosestWorldPosition(unitWorldPos);

            var distanceSquared = unitWorldPos.GetDistanceSquared(blockedWorldPos);
            var maxDistSquared = maxDistance * maxDistance;
            if (distanceSquared < maxDistSquared)
            {
                var distPerc = Mathf.InverseLerp(minDistance, maxDistance, Mathf.Sqrt(distanceSquared));
                    
                float forceMag = (1f - distPerc) * maxForce;
                return ((unitWorldPos - blockedWorldPos).ToVector2()).normalized * forceMag;
            }

            return Vector2.zero;
        }
        
        public Vector2 target;
        public float maxDistance;
        public float minDistance;
        public float maxForce;
                
    }
    
    public class TestSteeringFlowField : TestSteeringBase
    {
        public TestFlowField ff;
        
        public override Vector2 GetSteering(TestSteeringUnit unit, GroupMoveNumbers numbers, 
                        IEnumerable<TestSteeringUnit> neighbors, TestSteeringManager steeringManager, float deltaTime)
        {
            if (ff == null)
            {
                return Vector2.zero;
            }

            // Returns nothing when there is no field or the unit's cell has no direction, e.g. a
            // cell outside the grid.
            var dir = ff.GetDirection(unit.GridPosition.x, unit.GridPosition.y);
            if (dir == null || dir.IsZero())
            {
                return Vector2.zero;
            }

            var d = dir.ToVector2().normalized;
            // Seek-style force: desired velocity minus current velocity, scaled by maxForce /
            // maxVelocity. With maxVelocity 5 and the unit at rest, direction (1,0) gives (5,0) /
            // 5 * 20 = (20,0); a unit already moving at (5,0) gets zero.
            return (((d.normalized * unit.maxVelocity) - unit.Velocity) / unit.maxVelocity) * maxForce;
        }

        public void SetFlowField(GridPosition target, TestSteeringManager steeringManager)
        {
            ff = new TestFlowField(steeringManager.size, steeringManager.blockedTiles,
                Infrastructure.Utils.MakeArray(target));
        }

        /// <summary>
        /// Needed after ToggleBlock; SetFlowField must have been called first, as ff is
        /// dereferenced directly.
        /// </summary>
        public void OnBlockChanged()
        {
            ff.Recalc();
        }

        public float maxForce = 20f;
    }

    public class TestFlowField
    {
        protected GridPosition size;

        /// <summary>
        /// distances holds Dijkstra distances scaled by 100 as ints; directions holds, per cell,
        /// the offset to its Dijkstra parent.
        /// </summary>
        protected int[,] distances;
        protected WorldPosition[,] directions;
        protected GridPosition[] targets;
        protected bool[,] blockedTiles;

        public TestFlowField(GridPosition size, bool[,] blockedTiles, IEnumerable<GridPosition> targets)
        {
            this.size = size;
            this.blockedTiles = blockedTiles;
            this.targets = targets.ToArray();
            Recalc();
        }
        
        public WorldPosition GetDirection(int x, int y)
        {
            if (!MapUtils.IsInBounds(x, y, size.x, size.y))
            {
                return null;
            }
            
            return directions[x, y];
        }

        public float GetDistance(int x, int y)
        {
            if (!MapUtils.IsInBounds(x, y, size.x, size.y))
            {
                return float.NaN;
            }
            
            // Undoes the scaling: a stored 250 reads back as 2.5.
            return distances[x, y] / 100f;
        }
        
        /// <summary>
        /// Reallocating before Calculate means an early return there leaves all distances 0 and all
        /// directions null.
        /// </summary>
        public void Recalc()
        {
            distances = new int[size.x, size.y];
            directions = new WorldPosition[size.x, size.y];
            Calculate();
        }

        protected void Calculate()
        {
            if (blockedTiles.SizeX() != size.x || blockedTiles.SizeY() != size.y)
            {
                Debug.LogException(new LoggedException($"Incorrect size of blocked: {blockedTiles.SizeX()},{blockedTiles.SizeY()} received instead of {size.x},{size.y}"));
                return;
            }

            if (targets == null)
            {
                Debug.LogException(new LoggedException($"Null targets received"));
                return;
            }

            for (int i = 0; i < size.x; i++)
            {
                for (int j = 0; j < size.y; j++)
                {
                    distances[i, j] = int.MaxValue;
                    directions[i, j] = null;
                }
            }

            // Dijkstra is computed against the current contents of blockedTiles and the target
            // list.
            var dijkstra = new DijkstraPathCalculator(size, blockedTiles);
            dijkstra.Calculate(targets);

            CalculateDistances(dijkstra);
            CalculateDirections(dijkstra);
        }

        protected void CalculateDistances(DijkstraPathCalculator dijkstra)
        {
            for (int i = 0; i < size.x; i++)
            {
                for (int j = 0; j < size.y; j++)
                {
                    distances[i, j] = dijkstra.GetDistanceMultiplied(i, j);
                }
            }
        }

        protected void CalculateDirections(DijkstraPathCalculator dijkstra)
        {
            for (int i = 0; i < size.x; i++)
            {
                for (int j = 0; j < size.y; j++)
                {
                    GridPosition dir = dijkstra.GetParent(i, j);
                    // Offset to the parent cell: for cell (3,4) with parent (4,4) this stores
                    // (1,0); cells without a parent get null.
                    directions[i, j] = dir == null ? null : new WorldPosition(dir.x - i, dir.y - j);
                }
            }
        }
    }
    
    public class TestSteeringManager
    {
        public GridSpacePartitionManager<TestSteeringUnit> space;
        public HashSet<TestSteeringUnit> units = new HashSet<TestSteeringUnit>();
        public bool[,] blockedTiles;
        public GridPosition size;
        public GroupMoveNumbers numbers;
        private List<TestSteeringBase> steeringBehaviors;
        
        public TestSteeringManager(GridPosition size, List<TestSteeringBase> steeringBehaviors)
        {
            this.size = size;
            this.steeringBehaviors = steeringBehaviors;
            space = new GridSpacePartitionManager<TestSteeringUnit>(size, 2);
            blockedTiles = new bool[size.x, size.y];

            // Creates a new scene GameObject for the tuning component on every construction, so
            // this must run on Unity's main thread.
            numbers = new GameObject("Steering Numbers").AddComponent<GroupMoveNumbers>();
        }
        
        public void AddUnit(TestSteeringUnit unit)
        {
            // Units must be added here so both the iteration set and the neighbor partition know
            // them.
            units.Add(unit);
            space.AddObject(unit);
        }

        public void ToggleBlock(int x, int y)
        {
            // Out-of-bounds coordinates are ignored; the flow field is not recalculated here.
            if (MapUtils.IsInBounds(x, y, blockedTiles))
            {
                blockedTiles[x, y] = !blockedTiles[x, y];
            }
        }
        
        public void Simulate(float deltaTime)
        {
            // A zero-length step returns before any unit is touched, including the unblocking
            // move.
            if (Infrastructure.Utils.FloatEqual(deltaTime, 0.0f))
            {
                return;
            }
            
            foreach (var unit in units)
            {
                SimulateUnit(unit, deltaTime);
            }
        }

        public void SimulateUnit(TestSteeringUnit unit, float deltaTime)
        {
            var gridPos = unit.GridPosition;

            // Moving the unit before querying neighbors keeps the range query and every behavior
            // working from its corrected position.
            var newWorldPos = CheckAndUnblockPosition(blockedTiles, size, unit.WorldPosition);
            if (newWorldPos != null)
            {
                unit.SetPosition(newWorldPos);
            }

            var worldPos = unit.WorldPosition;
            // Where is deferred, so each behavior that enumerates neighbors reruns the range
            // query; the unit itself is filtered out.
            var neighbors = space.GetObjectsInRange(worldPos, numbers.neighborMaxDistance)
                                       .Where(x => x != unit);

            var totalSteering = Vector2.zero;

            foreach (var sb in steeringBehaviors)
            {
                if (sb.isOn)
                {
                    var steering = sb.GetSteering(unit, numbers, neighbors, this, deltaTime);
                    totalSteering += steering;
                }
            }
            
            totalSteering *= numbers.steeringForceMul;

            // Clamp, then scale by time: a total of (30,40) with multiplier 1 and maxSteeringForce
            // 20 becomes (12,16), and with deltaTime 0.02 the applied force is (0.24,0.32).
            var force = Vector2.ClampMagnitude(totalSteering, numbers.maxSteeringForce) * deltaTime;
            unit.ApplyForce(force);
        }
        
        public static WorldPosition CheckAndUnblockPosition(bool[,] blockedTiles, GridPosition size, WorldPosition worldPos)
        {
            var g = worldPos.ToGridPosition();
            // Returns null when the tile is on the map and unblocked; otherwise asks a
            // MapSearcher, with diagonals turned off and unblocked cells counted as valid, for the
            // closest valid neighbor.
            if (!MapUtils.IsInBounds(g, size) || blockedTiles[g.x, g.y])
            {
                var searcher = new MapSearcher(size).SetAllowDiagonal(false).SetValidFunc((x, y) => !blockedTiles[x, y]);
                var unblocked = searcher.GetClosestValidNeighbor(g);
            
                return MapUtils.GetClosestWorldPosition(unblocked, worldPos);
            }

            return null;
        }
    }

    public class TestSteeringMoveToTarget : TestSteeringBase
    {
        public override Vector2 GetSteering(TestSteeringUnit unit, GroupMoveNumbers numbers, 
            IEnumerable<TestSteeringUnit> neighbors, TestSteeringManager steeringManager, float deltaTime)
        {
            // Same seek formula as the flow-field behavior, with the direction taken straight
            // toward target.
            var d = (target - unit.WorldPosition.ToVector2()).normalized;
            return (((d.normalized * unit.maxVelocity) - unit.Velocity) / unit.maxVelocity) * maxForce;
        }
        
        public Vector2 target;
        public float maxForce = 20f;
    }
}

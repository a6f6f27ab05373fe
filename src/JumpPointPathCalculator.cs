/*
 * Finds grid paths with jump point search, an A* variant that skips straight runs needing no
 * decision and only queues jump points. GetPath turns each target into the passable cells within
 * the given distance of it. It then runs A* from the source until it dequeues any such cell, and
 * returns the path along with the target that cell belongs to. IterateNode prunes neighbours by
 * the direction a node was reached from, follows each with GetJumpPoint, and relaxes gCosts,
 * parents and the open heap. Cost and parent arrays are reused across calls while closed and
 * visited flags are recreated per call, so an instance runs one search at a time.
 */
using System.Collections.Generic;
using System.Linq;
using Infrastructure;
using UnityEngine;

namespace RalsaNo
{
    /// <summary>
    /// path holds jump points only, so consecutive entries can be several cells apart. It excludes
    /// start and ends at the reached cell; chosenTarget is the target that cell was matched to.
    /// </summary>
    public class AstarResult
    {
        public List<GridPosStruct> path;
        public GridPosStruct start;
        public GridPosStruct chosenTarget;

        public void DebugPrint()
        {
            var sb = new System.Text.StringBuilder();
            sb.AppendLine("start: " + start);
            sb.AppendLine("chosenTarget: " + chosenTarget);
            sb.Append("path: " + string.Join("-", path.Select(x => x.ToString()).ToArray()));
            Debug.Log(sb.ToString());
        }
    }

    /// <summary>
    /// Gives the same estimate as DefaultHeuristicCalculator.
    /// </summary>
    public class DistanceHeuristic : IHeuristicCalculator
    {
        public int GetHeuristic(GridPosStruct source, GridPosStruct dest)
        {
            return MapUtils.GetDistanceMultiplied(source, dest, DijkstraPathCalculator.DiagonalCost);
        }
    }

    public class JumpPointPathCalculator
    {
        private MapInstance map;
        private BlockedTilesInstance blockedTiles;

        private int[,] gCosts;
        private GridPosStruct[,] parents;
        private bool[,] closedNodes;
        private bool[,] visitedNodes;

        /// <summary>
        /// Maps each passable cell within range of a target to that target, and reaching any key
        /// ends the search. When ranges overlap, the later target in the sequence wins.
        /// </summary>
        private Dictionary<GridPosStruct, GridPosStruct> matchingForTarget;

        private MinHeap<GridPosStruct, int> openNodes;
        private IHeuristicCalculator heuristic;

        public JumpPointPathCalculator(MapInstance map, BlockedTilesInstance blockedTiles, IHeuristicCalculator heuristic = null)
        {
            this.map = map;
            this.blockedTiles = blockedTiles;
            this.heuristic = heuristic ?? new DefaultHeuristicCalculator();
            // Heap capacity covers every cell of the map.
            openNodes = new MinHeap<GridPosStruct, int>(map.Size.x * map.Size.y);
            gCosts = new int[map.Size.x, map.Size.y];
            parents = new GridPosStruct[map.Size.x, map.Size.y];
        }

        ///return null if no path could be found
        public AstarResult GetPath(GridPosStruct source, IEnumerable<GridPosStruct> targets, float distance)
        {
	        if (targets.Count() == 0)
	        {
		        Debug.LogWarning("GetPath with no targets from source: " + source);
		        return null;
	        }

            matchingForTarget = new Dictionary<GridPosStruct, GridPosStruct>();
	        foreach (GridPosStruct target in targets)
	        {
		        var tilesInRange = MapUtils.GetNeighbors(target, distance, includeSelf:true);
		        foreach (GridPosStruct matching in tilesInRange)
		        {
			        if (IsPassable(matching.x, matching.y))
				        matchingForTarget[matching] = target;
                }
	        }

	        // No passable cell near any target means there is nothing to reach.
	        if (matchingForTarget.Count == 0)
	        {
		        return null;
	        }

            closedNodes = new bool[map.Size.x, map.Size.y];
            visitedNodes = new bool[map.Size.x, map.Size.y];

            openNodes.Clear();
            openNodes.Insert(source, 0);
            CalculateNodeH(source, matchingForTarget.Keys);
            gCosts[source.x, source.y] = 0;
            // GridPosStruct.Null as parent means "no arrival direction", so IterateNode explores
            // all eight neighbours of the source.
            parents[source.x, source.y] = GridPosStruct.Null;

            while (true)
            {
                if (openNodes.Count == 0)
                {
                    // Open set exhausted without reaching a target; default is null for this
                    // class.
                    return default;
                }

                var node = GetNextNode();
                // The goal test runs when a node is dequeued, so the cheapest queued route to a
                // matching cell is the one returned.
                if (IsTargetReached(node))
                {
                    return GetResult(source, node);
                }

                IterateNode(node, matchingForTarget.Keys);
            }
        }

        public AstarResult GetPath(GridPosStruct source, GridPosStruct target, int distance)
        {
            List<GridPosStruct> targets = new List<GridPosStruct>();
            targets.Add(target);
            return GetPath(source, targets, distance);
        }

        private bool IsPassable(int x, int y)
        {
            // Bounds are checked against the blocked array's own size.
            return MapUtils.IsInBounds(x, y, blockedTiles.blockedTiles) && !blockedTiles.blockedTiles[x, y];
        }

        /// <summary>
        /// Takes the minimum estimate over all target-range cells, so the estimate points at the
        /// nearest one. Example: estimates 30 and 14 give 14.
        /// </summary>
        private int CalculateNodeH(GridPosStruct node, IEnumerable<GridPosStruct> targets)
        {
            int minH = int.MaxValue;
            foreach (var target in targets)
            {
                int h = GetNodeH(node, target);
                if (h < minH)
                {
                    minH = h;
                }
            }
            return minH;
        }

        private int GetNodeH(GridPosStruct node, GridPosStruct target)
        {
            return heuristic.GetHeuristic(node, target);
        }

        private GridPosStruct GetNextNode()
        {
            return openNodes.ExtractMin().Key;
        }

        private bool IsTargetReached(GridPosStruct node)
        {
            return matchingForTarget.ContainsKey(node);
        }

        private AstarResult GetResult(GridPosStruct source, GridPosStruct finalNode)
        {
            var result = new AstarResult();
            result.start = source;
            result.path = (GetPath(source, finalNode));
            result.chosenTarget = matchingForTarget[finalNode];
            return result;
        }

        private List<GridPosStruct> GetPath(GridPosStruct source, GridPosStruct finalNode)
        {
            List<GridPosStruct> path = new List<GridPosStruct>();
            var node = finalNode;
            // Follows parent links back from the end cell. The loop stops at source, so the start
            // is not added to the path.
            while (node != source)
            {
                path.Insert(0, node);
                node = parents[node.x, node.y];
            }

            return path;
        }

        private void IterateNode(GridPosStruct node, IEnumerable<GridPosStruct> targets)
        {
            closedNodes[node.x, node.y] = true;
            // The arrival direction is reduced to -1, 0 or 1 per axis. Example: a jump of (+4, 0)
            // from the parent gives (1, 0).
            int parentDx = parents[node.x, node.y] == GridPosStruct.Null ? 0 : node.x - parents[node.x, node.y].x;
            int parentDy = parents[node.x, node.y] == GridPosStruct.Null ? 0 : node.y - parents[node.x, node.y].y;
            parentDx = Normalize(parentDx);
            parentDy = Normalize(parentDy);
            foreach (GridPosStruct neighbor in PruneNeighbors(node, parentDx, parentDy))
            {
                if (!CanPass(node, neighbor))
                {
                    continue;
                }

                int dx = neighbor.x - node.x;
                int dy = neighbor.y - node.y;

                var jumpPoint = GetJumpPoint(neighbor, dx, dy);
                if (jumpPoint != GridPosStruct.Null && !closedNodes[jumpPoint.x, jumpPoint.y])
                {
                    // Cost of the straight or diagonal run to the jump point, using the same
                    // diagonal weight as the heuristic.
                    int g = gCosts[node.x, node.y] + MapUtils.GetDistanceMultiplied(node, jumpPoint, DijkstraPathCalculator.DiagonalCost);
                    // Despite its name, h holds heuristic plus g, which is the heap priority.
                    int h = CalculateNodeH(jumpPoint, targets) + g;

                    // On first sighting the node is inserted. A cheaper route to an already queued
                    // node lowers its priority. Otherwise the neighbour is skipped and its costs
                    // stay unchanged.
                    if (!visitedNodes[jumpPoint.x, jumpPoint.y])
                    {
                        openNodes.Insert(jumpPoint, h);
                        visitedNodes[jumpPoint.x, jumpPoint.y] = true;
                    }
                    else if (g < gCosts[jumpPoint.x, jumpPoint.y])
                    {
                        openNodes.Update(jumpPoint, h);
                    }
                    else
                    {
                        continue;
                    }

                    gCosts[jumpPoint.x, jumpPoint.y] = g;
                    parents[jumpPoint.x, jumpPoint.y] = node;
                }
            }
        }

        /// <summary>
        /// The start, which has no direction, gets every in-bounds neighbour. Straight and diagonal
        /// arrivals are pruned by their own rules.
        /// </summary>
        private List<GridPosStruct> PruneNeighbors(GridPosStruct node, int dx, int dy)
        {
            List<GridPosStruct> result = new List<GridPosStruct>();
            if (dx == 0 && dy == 0)
            {
                for (var i = -1; i <= 1; i++)
                for (var j = -1; j <= 1; j++)
                {
                    if (i == 0 && j == 0) continue;
                    if (map.IsInBounds(node.x + i, node.y + j))
                    {
                        GridPosStruct newPos = new GridPosStruct(node.x + i, node.y + j);
                        result.Add(newPos);
                    }
                }
                return result;
            }

            if (dx == 0 || dy == 0)
                return PruneNonDiagonal(node, dx, dy);
            return PruneDiagonal(node, dx, dy);
        }

        private List<GridPosStruct> PruneNonDiagonal(GridPosStruct node, int dx, int dy)
        {
            List<GridPosStruct> result = new List<GridPosStruct>();
            // Example: a step right (dx 1, dy 0) at (5,5) tests (4,4) and (4,6) behind on each
            // side. A blocked one adds the side cell (5,4) or (5,6), plus the forward diagonal
            // (6,4) or (6,6) when the cell ahead is in bounds.
            var dxv = dx == 0 ? new[] {node.x - 1, node.x + 1} : new[] {node.x - dx, node.x - dx};
            var dyv = dy == 0 ? new[] {node.y - 1, node.y + 1} : new[] {node.y - dy, node.y - dy};

            var addDxv = dx == 0 ? new[] {node.x - 1, node.x + 1} : new[] {node.x, node.x};
            var addDyv = dy == 0 ? new[] {node.y - 1, node.y + 1} : new[] {node.y, node.y};

            var addForcedDxv = dx == 0 ? new[] {node.x - 1, node.x + 1} : new[] {node.x + dx, node.x + dx};
            var addForcedDyv = dy == 0 ? new[] {node.y - 1, node.y + 1} : new[] {node.y + dy, node.y + dy};


            bool inBounds = map.IsInBounds(node.x + dx, node.y + dy);
            if (inBounds)
            {
                result.Add(new GridPosStruct(node.x + dx, node.y + dy));
            }

            for (int i = 0; i < 2; i++)
            {
                // Out-of-bounds cells behind are not treated as blockers, so the map edge creates
                // no forced neighbours.
                if (map.IsInBounds(dxv[i], dyv[i]) && !IsPassable(dxv[i], dyv[i]))
                {
                    result.Add(new GridPosStruct(addDxv[i], addDyv[i]));
                    if (inBounds)
                    {
                        result.Add(new GridPosStruct(addForcedDxv[i], addForcedDyv[i]));
                    }
                }
            }

            return result;
        }

        /// <summary>
        /// A diagonal arrival continues along both straight components. The diagonal itself is
        /// added only when both component cells are inside the map.
        /// </summary>
        private List<GridPosStruct> PruneDiagonal(GridPosStruct node, int dx, int dy)
        {
            List<GridPosStruct> result = new List<GridPosStruct>();
            var newx = node.x + dx;
            var newy = node.y + dy;
            var insideX = map.IsInBounds(newx, node.y);
            var insideY = map.IsInBounds(node.x, newy);
            if (insideX)
                result.Add(new GridPosStruct(newx, node.y));
            if (insideY)
                result.Add(new GridPosStruct(node.x, newy));
            if (insideX && insideY)
                result.Add(new GridPosStruct(newx, newy));
            return result;
        }

        private bool CanPass(GridPosStruct source, GridPosStruct dest)
        {
            if (source.x == dest.x || source.y == dest.y)
            {
                // no diagonal
                return IsPassable(dest.x, dest.y);
            }
            else
            {
                // A diagonal step needs both side cells open, so paths never cut a blocked corner.
                return IsPassable(dest.x, dest.y) && IsPassable(source.x, dest.y) && IsPassable(dest.x, source.y);
            }
        }

        /// <summary>
        /// Steps in direction (dx, dy) and returns the first cell where the search must stop: a
        /// target-range cell, a cell with a forced neighbour, or a diagonal cell whose straight
        /// scans find one. It returns Null if a blocked cell or the map edge comes first. Recursion
        /// depth grows with the length of the run.
        /// </summary>
        private GridPosStruct GetJumpPoint(GridPosStruct node, int dx, int dy)
        {
            if (!IsPassable(node.x, node.y))
            {
                return GridPosStruct.Null;
            }

            if (IsTargetReached(node))
            {
                return node;
            }

            if (dx == 0 || dy == 0)
                return GetJumpPointNonDiagonal(node, dx, dy);
            return GetJumpPointDiagonal(node, dx, dy);
        }

        private GridPosStruct GetJumpPointNonDiagonal(GridPosStruct node, int dx, int dy)
        {
            // Uses the same side tests as PruneNonDiagonal: a blocked cell diagonally behind, next
            // to an open side cell, makes this cell a jump point.
            var dxv = new IntPair(dx == 0 ? node.x - 1 : node.x - dx, dx == 0 ? node.x + 1 : node.x - dx);
            var dyv = new IntPair(dy == 0 ? node.y - 1 : node.y - dy, dy == 0 ? node.y + 1 : node.y - dy);

            var addDxv = new IntPair(dx == 0 ? node.x - 1 : node.x, dx == 0 ? node.x + 1 : node.x);
            var addDyv = new IntPair(dy == 0 ? node.y - 1 : node.y, dy == 0 ? node.y + 1 : node.y);

            var newx = node.x + dx;
            var newy = node.y + dy;
            bool inBoundsForced = map.IsInBounds(newx, newy);

            if (map.IsInBounds(dxv.a, dyv.a) && !IsPassable(dxv.a, dyv.a) && IsPassable(addDxv.a, addDyv.a))
            {
                return node;
            }

            if (map.IsInBounds(dxv.b, dyv.b) && !IsPassable(dxv.b, dyv.b) && IsPassable(addDxv.b, addDyv.b))
            {
                return node;
            }

            if (!inBoundsForced)
            {
                return GridPosStruct.Null;
            }
            return GetJumpPoint(new GridPosStruct(newx, newy), dx, dy);
        }

        private GridPosStruct GetJumpPointDiagonal(GridPosStruct node, int dx, int dy)
        {
            var newx = node.x + dx;
            var newy = node.y + dy;
            bool xinb = map.IsInBounds(newx, node.y);
            bool yinb = map.IsInBounds(node.x, newy);
            // Before each diagonal step, straight scans run along both components. If either finds
            // a jump point, this cell becomes one so the search can turn here.
            if (xinb && GetJumpPoint(new GridPosStruct(newx, node.y), dx, 0) != GridPosStruct.Null)
            {
                return node;
            }

            if (yinb && GetJumpPoint(new GridPosStruct(node.x, newy), 0, dy) != GridPosStruct.Null)
            {
                return node;
            }

            // The diagonal step requires both orthogonal cells to be open, matching CanPass.
            if (xinb && yinb && IsPassable(newx, node.y)
                && IsPassable(node.x, newy))
            {
                return GetJumpPoint(new GridPosStruct(newx, newy), dx, dy);
            }

            return GridPosStruct.Null;
        }

        private int Normalize(int x)
        {
            if (x > 0)
                return 1;
            if (x < 0)
                return -1;
            return 0;
        }

        struct IntPair
        {
            public int a;
            public int b;

            public IntPair(int a, int b)
            {
                this.a = a;
                this.b = b;
            }
        }
    }
}

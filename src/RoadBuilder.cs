/*
 * Computes the grid path of a dragged road and lays transport pieces along it, reusing,
 * redirecting or replacing what is already there. GetRailPositionsToBuild turns a start and end
 * cell into an L-shaped run of cells. BuildRails first checks every new cell against the build
 * limits. It then makes or cancels crossings at cells that already hold transport nodes, and
 * finally walks the remaining cells in order, pointing each existing node or new piece at the next
 * cell. Cells of a producing object at the start or a consuming object at the end are skipped, and
 * those objects are linked to the road afterwards.
 */
namespace RalsaNo
{
    using System.Collections.Generic;
    using System.Linq;
    using Infrastructure;
    using RalsaNo.State;
    using UnityEngine;
    
    public class RoadBuilder
    {
        private MapInstance map;
        private BuildManager buildManager;
        private NewTransportGraphManager graphManager;

        public RoadBuilder(MapInstance map, BuildManager buildManager)
        {
            this.buildManager = buildManager;
            this.map = map;
            this.graphManager = map.TransportGraphManager;
        }
        
        /// <summary>
        /// Walks one axis fully and then the other, so the path is an L with its corner at the end
        /// of the first leg. firstX chooses the first leg and is overwritten for straight lines (dx
        /// 0 forces y first, dy 0 forces x first); the value used is written back through ref.
        /// Example: (0,0) to (2,1) with firstX true gives (0,0), (1,0), (2,0), (2,1).
        /// </summary>
        public static List<GridPosition> GetRailPositionsToBuild(GridPosition startGrid, GridPosition endGrid, ref bool firstX)
        {
            var result = new List<GridPosition>();
            
            if (startGrid == endGrid)
            {
                // The same start and end cell give a one-cell path.
                return new []{startGrid}.MakeList();
            }

            var dx = endGrid.x - startGrid.x;
            var dy = endGrid.y - startGrid.y;

            if (dx == 0)
            {
                firstX = false;
            }

            if (dy == 0)
            {
                firstX = true;
            }

            // An axis with zero delta gets step -1 here, but it is never stepped, because an axis
            // only moves while its offset differs from its delta.
            var stepX = dx > 0 ? 1 : -1;
            var stepY = dy > 0 ? 1 : -1;

            var x = 0;
            var y = 0;
            var i = 0;
            // Offsets x and y run from 0 toward dx and dy. Each pass adds the current cell and
            // moves exactly one axis by one, so the end cell is added after the loop.
            while (x != dx || y != dy)
            {
                result.Add(new GridPosition(startGrid.x + x, startGrid.y + y));
                
                var stepToX = ((firstX && x != dx) || (!firstX && y == dy)) ? stepX : 0;
                var stepToY = ((firstX && x == dx) || (!firstX && y != dy)) ? stepY : 0;

                x += stepToX;
                y += stepToY;

                i++;
                if (i == 1000)
                {
                    Utils.LogException("Road positions calc took more than 1000 iterations. This shouldn't happen.");
                }
            }
            
            result.Add(endGrid);
            return result;
        }
        
        /// <summary>
        /// Returns the number of cells that were built, redirected, or turned into or out of a
        /// crossing. 0 means nothing changed, which includes failed validation and paths of fewer
        /// than two cells.
        /// </summary>
        public int BuildRails(IEnumerable<GridPosition> grids, ConstructionType constructionType)
        {
            if (grids == null)
            {
                return 0;
            }
        
            var tilesToBuild = new List<GridPosition>(grids);
            if (tilesToBuild.Count < 2)
            {
                return 0;
            }
        
            var startTile = tilesToBuild[0];
            var endTile = tilesToBuild[tilesToBuild.Count-1];
        
            // The start object is the first object on the start cell with an output inventory, and
            // the end object is the first on the end cell with an input inventory. All of their
            // cells are excluded from building.
            var startObject = map.ObjectsManager.GetObjectsInTile(startTile).FirstOrDefault(x => !x.GetComponentsOfType<IOutputInventory>().IsEmpty());
            var startPositions = new HashSet<GridPosition>(startObject?.Positions ?? new List<GridPosition>());
            var endObject = map.ObjectsManager.GetObjectsInTile(endTile).FirstOrDefault(x => !x.GetComponentsOfType<IInputInventory>().IsEmpty());
            var endPositions = new HashSet<GridPosition>(endObject?.Positions ?? new List<GridPosition>());
        
            var tilesToProcess = new List<GridPosition>();
        
            // Validation pass. Every cell without a transport node must pass the build limits, and
            // the first failure shows its error and returns before anything is changed. Cells that
            // already hold a node are kept without a check.
            foreach (var gridPos in tilesToBuild)
            {
                if (startPositions.Contains(gridPos) || endPositions.Contains(gridPos))
                {
                    continue;
                }
                if (!graphManager.DoesPosHaveTransportNode(gridPos))
                {
                    if (!buildManager.IsMatchBuildLimits(constructionType, map, gridPos.ToWorldCenter(), 0, false, out string error))
                    {
                        GameUtils.ShowErrorMessageWithSound(error, "error");
                        return 0;
                    }
                }
                tilesToProcess.Add(gridPos);
            }

            // The start and end objects covered every cell, so there is nothing to build.
            if (tilesToProcess.Count == 0)
            {
                AudioManager.PlayClipAtCamera("error");
                return 0;
            }
        
            var isFirst = true;
            var result = 0;
            var modifiedPositions = new HashSet<GridPosition>();

            // Crossing pass over the full path. It indexes tilesToBuild, so the neighbours used by
            // the crossing checks include cells of the start and end objects. Only cells that
            // already have a transport node are considered.
            for (int i = 0; i < tilesToBuild.Count; i++)
            {
                var gridPos = tilesToBuild[i];
                if (startPositions.Contains(gridPos) || endPositions.Contains(gridPos))
                {
                    continue;
                }

                if (!graphManager.DoesPosHaveTransportNode(gridPos))
                {
                    continue;
                }

                // A middle cell that an existing perpendicular line runs straight through loses
                // its graph-node objects. A crossing object takes their place, rotated from the
                // two directions.
                if (ShouldMakeCrossing(tilesToBuild, i, out var crossingDirection1, out var crossingDirection2))
                {
                    Debug.Log("Make crossing. Directions: "+ crossingDirection1 +" / "+ crossingDirection2);
                    foreach (var objToRemove in map.ObjectsManager.GetObjectsInTile(gridPos).Where(x=> x.GetComponentOfType<MapObjectComponentGraphNodeBase>() != null).ToHashSet())
                    {
                        map.ObjectsManager.RemoveObject(objToRemove);
                    }
                    var rotation = GetCrossingRotation(crossingDirection1, crossingDirection2);
                    var crossingType = TypesManager.GetByKeyWithNull<MapObjectType>(ConfigConstants.ObjectCrossing);

                    map.ObjectsManager.AddObject(crossingType.CreateObjectState(gridPos.ToWorldCenter(), rotation));
                    SystemsManager.Instance.AchievementsManager.SetAchievement(crossingType.GetConstruction().AchievementOnBuild);
                    result++;
                    modifiedPositions.Add(gridPos);
                }

                // At the first or last cell of the path, an existing crossing whose exits lack the
                // next cell (at the start) or whose entrances lack the previous cell (at the end)
                // is turned back into plain rails.
                if (CheckAndCancelCrossing(tilesToBuild, i, constructionType.ConstructedObject))
                {
                    result++;
                    modifiedPositions.Add(gridPos);
                }
            }
        
            // Build pass over the validated cells. Each cell is pointed at the following one, and
            // the last cell has no next cell.
            for (int i = 0; i < tilesToProcess.Count; i++)
            {
                var gridPos = tilesToProcess[i];
                var nextGrid = i == tilesToProcess.Count - 1 ? null : tilesToProcess[i + 1];
                // Cells already counted by the crossing pass are skipped, so they are not
                // redirected or counted twice.
                if (modifiedPositions.Contains(gridPos))
                {
                    continue;
                }

                // An existing node is redirected toward the next cell instead of being rebuilt,
                // and it still counts as processed.
                if (graphManager.DoesPosHaveTransportNode(gridPos))
                {
                    if (nextGrid != null)
                    {
                        graphManager.ChangeRailDirection(gridPos, nextGrid);
                    }
                    
                    result++;
                    continue;
                }

                // The direction toward the next cell is passed as a construction modification.
                // Soil may only be destroyed until the first piece is built successfully, since
                // isFirst turns false after that.
                var mods = nextGrid != null ? new List<GameComponentState> { new ConstructionInfoComponentState(new MapObjComponentConstructionDirectionState(nextGrid)) } : null;
                if (buildManager.BuildObject(constructionType, map, gridPos.ToWorldCenter(), 0, modifications: mods, canDestroySoil: isFirst) == null)
                {
                    // A failed build stops the whole pass. If there is a previous cell with a
                    // transport component, that component drops its destination pointing at the
                    // failed cell.
                    if (i <= 0)
                    {
                        break;
                    }
                    var prevGrid = tilesToProcess[i - 1];
                    var prevObject = map.ObjectsManager.GetComponentsInTile<MapObjectComponentTransport>(prevGrid).FirstOrDefault();
                    if (prevObject == null)
                    {
                        break;
                    }
                    prevObject.RemoveDestination(gridPos);
                    break;
                }
                else
                {
                    result++;
                    isFirst = false;
                }
            }
            // Any change links the start object to the first processed cell through the output
            // selection window.
            if (result > 0 && startObject != null)
            {
                OutputSelectionUtils.OpenOutputSelectWindow(startObject, tilesToProcess[0], map);
            }
            // The end object gets an input slot only when the count equals the number of processed
            // cells, which is not the case when a build failed partway.
            if (result == tilesToProcess.Count && endObject != null)
            {
                map.TransportSystem.InputOutputManager.AddSlot(endObject, tilesToProcess[tilesToProcess.Count - 1]);
            }
            return result;
        }

        /// <summary>
        /// Decides whether a middle cell of a straight run should become a crossing. The path must
        /// pass straight through (the same step in and out), the cell must have nodes, and an
        /// existing crossing there must not already exit to the next cell. The method then looks
        /// for a direction perpendicular to the new road among the cell's existing transport
        /// directions. On a crossing that direction is taken as is or negated. Otherwise it counts
        /// only if the cell on the opposite side also links in that direction, into this cell.
        /// </summary>
        private bool ShouldMakeCrossing(List<GridPosition> tilesToBuild, int index, out GridPosition resultDir1, out GridPosition resultDir2)
        {
            resultDir1 = null;
            resultDir2 = null;
            if (index == 0 || index == tilesToBuild.Count - 1)
            {
                return false;
            }
            var curPos = tilesToBuild[index];
            var prevPos = tilesToBuild[index - 1];
            var nextPos = tilesToBuild[index + 1];
            var direction = curPos - prevPos;
            var direction2 = nextPos - curPos;
            // A corner in the new path never becomes a crossing.
            if (direction != direction2)
            {
                return false;
            }
            resultDir1 = direction;
            var isCrossing = false;
            var isSameCrossing = false;
            var nodes = graphManager.GetNodesInPosition(curPos);
            if (nodes == null)
            {
                return false;
            }
            nodes.Iterate(x =>
            {
                if (x is MapObjectComponentRailCrossing crossing)
                {
                    isCrossing = true;
                    if (crossing.ExitToPosition == nextPos)
                    {
                        isSameCrossing = true;
                    }
                }
            });
            
            if (isSameCrossing)
            {
                return false;
            }

            // (dir.x == 0) != (direction.x == 0) keeps only directions on the other axis. For a
            // road moving along x with direction (1,0), only directions with x 0, such as (0,1) or
            // (0,-1), pass.
            foreach (var otherDir in GetExistingTransportDirections(curPos).Where(dir => (dir.x == 0) != (direction.x == 0)).ToHashSet())
            {
                if (isCrossing)
                {
                    resultDir2 = GetExistingTransportDirections(curPos).Contains(otherDir) ? otherDir : otherDir * -1;
                    return true;
                }
                else
                {
                    if (GetExistingTransportDirections(curPos - otherDir).Contains(otherDir))
                    {
                        resultDir2 = otherDir;
                        return true;
                    }
                }
            }
            return false;
        }
        
        /// <summary>
        /// Handles only the first and last cell of the path. If that cell holds a crossing and the
        /// road leaves toward a cell that is not one of its exits (start), or arrives from a cell
        /// that is not one of its entrances (end), the crossing is replaced by plain rails of the
        /// built type. The road's link through the cell is then set, and the rails are pointed at
        /// the first two collected exits.
        /// </summary>
        private bool CheckAndCancelCrossing(List<GridPosition> tilesToBuild, int index, MapObjectType railsType)
        {
            if (index != 0 && index != tilesToBuild.Count - 1)
            {
                return false;
            }
            var curPos = tilesToBuild[index];
            var crossingExits = new List<GridPosition>();
            var crossingEntrances = new List<GridPosition>();
            MapObject crossingObj = null;

            var nodes = graphManager.GetNodesInPosition(curPos);

            if (nodes == null)
            {
                return false;
            }
            
            nodes.Iterate(x =>
            {
                if (x is MapObjectComponentRailCrossing crossing)
                {
                    crossingExits.Add(crossing.ExitToPosition);
                    crossingEntrances.Add(crossing.EnterFromPosition);
                    // Exits and entrances are gathered from every crossing node in the cell; the
                    // object is taken from the last one seen.
                    crossingObj = crossing.MapObject;
                }
            });
            if (crossingObj == null)
            {
                return false;
            }

            if (index == 0)
            {
                var nextPos = tilesToBuild[index + 1];
                if (crossingExits.Contains(nextPos))
                {
                    return false;
                }
                map.ObjectsManager.RemoveObject(crossingObj);
                map.ObjectsManager.AddObject(railsType.CreateObjectState(curPos.ToWorldCenter(), 0));

                graphManager.ChangeRailDirection(curPos, nextPos);
            
                graphManager.ChangeRailDirection(curPos, crossingExits[0]);
                graphManager.ChangeRailDirection(curPos, crossingExits[1]);
            }
            else
            {
                var prevPos = tilesToBuild[index - 1];
                if (crossingEntrances.Contains(prevPos))
                {
                    return false;
                }
                map.ObjectsManager.RemoveObject(crossingObj);
                map.ObjectsManager.AddObject(railsType.CreateObjectState(curPos.ToWorldCenter(), 0));

                graphManager.ChangeRailDirection(prevPos, curPos);

                graphManager.ChangeRailDirection(curPos, crossingExits[0]);
                graphManager.ChangeRailDirection(curPos, crossingExits[1]);
            }
            return true;
        }
        
        /// <summary>
        /// Collects the offsets from pos to each destination of every node in the cell. For
        /// example, a node at (3,3) leading to (3,4) gives (0,1). The set is empty when the cell
        /// has no nodes.
        /// </summary>
        private HashSet<GridPosition> GetExistingTransportDirections(GridPosition pos)
        {
            var directions = new HashSet<GridPosition>();

            var nodes = graphManager.GetNodesInPosition(pos);
            if (nodes == null)
            {
                return directions;
            }
            
            nodes.Iterate(node =>
            {
                var destinations = graphManager.GetDestinations(node);
                if (destinations == null)
                {
                    return;
                }

                destinations.Iterate(dest => { directions.Add(dest.NodePosition - pos); });
            });

            return directions;
        }
        
        /// <summary>
        /// Takes the smaller of the two direction indices from MapSearcher after sorting, except
        /// that the pair 0 and 3 gives 3. Indices 1 and 2, for example, give 1.
        /// </summary>
        private int GetCrossingRotation(GridPosition dir1, GridPosition dir2)
        {
            var directions = new List<int>();
            directions.Add(MapSearcher.GridPositionToDirection(dir1));
            directions.Add(MapSearcher.GridPositionToDirection(dir2));
            directions.Sort();
            if (directions[0] == 0 && directions[1] == 3)
            {
                return 3;
            }
            return directions[0];
        }
    }
}

/*
 * Scene behaviour that paints a fixed two-terrain grid as coloured quads and traces the outline of
 * every region of terrain borderMark. Start flips the literal grid into [x, y], optionally sets up
 * a camera, then calls DrawGrid and DrawBorders. FindBorderTiles collects tiles with an exposed
 * side, and GetBorderSegments with SetSegment maps each exposed side to a directed edge keyed by
 * its start corner, nulling corners that start two edges. DrawBorders then walks closed loops out
 * of that shared dictionary, consuming entries and recording crossed null corners to seed further
 * walks.
 */
using Infrastructure;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

namespace RalsaNo
{
    public class TestTerrainMeshGen : MonoBehaviour
    {
        public CameraScript cameraScript;
        private InputManager inputManager;

        public Material[] materials; // len 2

        // Outline stuff
        public Material borderMarkMat;
        public Material borderMeshMat;
        /// <summary>
        /// Neighbour offsets in the order -x, +y, +x, -y; FindBorderTiles and GetBorderSegments
        /// both test each tile's four sides in this order.
        /// </summary>
        private static GridPosition[] neighborsOrder = new GridPosition[]
        {
            new GridPosition(-1, 0),
            new GridPosition(0, 1),
            new GridPosition(1, 0),
            new GridPosition(0, -1),
        };

        /// <summary>
        /// Terrain value whose regions Start outlines; with the default 1, the cells GetGridMesh
        /// paints green are traced.
        /// </summary>
        public int borderMark = 1;

        public Color[] borderSegmentColors;

        public float lineHeight = 0.001f;

        public float lineOffsetDistanceMin = 0.05f;
        public float lineOffsetDistanceMax = 0.2f;

        public float lineFuzzyMax = 0.3f;

        public int tweenVertices = 3;

        private int[,] grid =
        {
                { 0,0,0,0,0,0 },
                { 0,0,1,0,1,0 },
                { 0,0,1,0,1,1 },
                { 0,1,1,1,1,1 },
                { 0,1,1,0,1,0 },
                { 1,1,0,0,0,0 }
        };

        private void Start()
        {
            // Turns the row-per-line literal into [x, y] with y flipped, so the last written row
            // becomes y = 0; its first two cells become temp[0, 0] = 1 and temp[1, 0] = 1.
            int[,] temp = new int[grid.GetLength(1), grid.GetLength(0)];
            for (int y = 0; y < grid.GetLength(0); y++)
                for (int x = 0; x < grid.GetLength(1); x++)
                    temp[x, (grid.GetLength(0) - 1 - y)] = grid[y, x];

            grid = temp;
            if (cameraScript != null)
            {
                inputManager = InputManager.CreateInstance();
                cameraScript.Initialize(inputManager, null);
                // Grid x maps to world x and grid y to world z, so the 6 by 6 grid centres the
                // camera at (3, 0, 3).
                var camPoint = new Vector3(grid.GetLength(0) / 2f, 0, grid.GetLength(1) / 2f);
                cameraScript.PositionCamera(camPoint);
            }

            DrawGrid(grid);

            DrawBorders(grid, borderMark);
        }

        private void Update()
        {
            if (inputManager == null)
                return;
            inputManager.Simulate();
            cameraScript.Simulate(Time.deltaTime, TimeManager.UnscaledDeltaTime);
        }

        /// <summary>
        /// Works in two phases over the map from GetBorderSegments: first it starts walks at
        /// corners whose entry is still non-null until none remain, then it reopens null corners
        /// that were crossed only once. Each walk takes the next drawnShapes value as its colour
        /// index.
        /// </summary>
        private void DrawBorders(int[,] grid, int terrain)
        {
            var borderSegments = GetBorderSegments(grid, terrain);
            var possibleHolesToPatch = new Dictionary<WorldPosition, WorldPosition>();
            var drawnShapes = 0;
            while (!borderSegments.Where(x => x.Value != null).IsEmpty())
            {
                // A walk must start on a non-null entry so prevPoint is already set when the first
                // null corner is met.
                var start = borderSegments.Where(x => x.Value != null).First().Key;

                DrawEntireShapeOffset(borderSegments, start, possibleHolesToPatch, drawnShapes++);
            }

            // possibleHolesToPatch maps each null corner crossed once to the continuation chosen
            // then; the loop also stops once borderSegments is empty.
            while (borderSegments.Count > 0 && possibleHolesToPatch.Count > 0)
            {
                var key = possibleHolesToPatch.First().Key;
                var prev = possibleHolesToPatch[key];
                // Mirrors the stored continuation through the corner to take the opposite way out:
                // for key (3, 2) and stored (3, 3), diff is (0, 1) and the new entry points to (3,
                // 1).
                var diff = prev - key;
                var value = key - diff;

                // A non-null value makes this corner a valid start and lets the walk consume it
                // like an ordinary corner.
                borderSegments[key] = value;
                possibleHolesToPatch.Remove(key);

                DrawEntireShapeOffset(borderSegments, key, possibleHolesToPatch, drawnShapes++);
            }

        }

        /// <summary>
        /// Follows successor links from startPoint until it returns there, drawing each step as its
        /// own LineRenderer through DrawSegment, with the same removal of corners as
        /// DrawEntireShapeOffset.
        /// </summary>
        private void DrawEntireShape(Dictionary<WorldPosition, WorldPosition> borderSegments, WorldPosition startPoint, Dictionary<WorldPosition, WorldPosition> drawnNulls, int color)
        {
            var nextPoint = startPoint;
            WorldPosition prevPoint = null;
            do
            {
                var nextNextPoint = borderSegments[nextPoint];
                if (nextNextPoint == null)
                {
                    // Means there are two separate paths drawn
                    // 8 or H shape instead of O shape
                    nextNextPoint = GetEightShapeNextSegment(prevPoint, nextPoint);

                    if (drawnNulls.ContainsKey(nextPoint))
                    {
                        borderSegments.Remove(nextPoint);
                        drawnNulls.Remove(nextPoint);
                    }
                    else
                    {
                        drawnNulls[nextPoint] = nextNextPoint;
                    }
                }
                else
                {
                    borderSegments.Remove(nextPoint);
                }

                DrawSegment(nextPoint, nextNextPoint, color);

                prevPoint = nextPoint;
                nextPoint = nextNextPoint;
            }
            while (nextPoint != startPoint);
        }

        /// <summary>
        /// Walks one loop from startPoint back to itself, consuming entries as it goes and
        /// collecting each visited corner as a Vector3 at lineHeight into the local segments list
        /// rather than creating line objects.
        /// </summary>
        private void DrawEntireShapeOffset(Dictionary<WorldPosition, WorldPosition> borderSegments, WorldPosition startPoint, Dictionary<WorldPosition, WorldPosition> drawnNulls, int color)
        {
            var nextPoint = startPoint;
            WorldPosition prevPoint = null;
            var segments = new List<Vector3>();
            do
            {
                var nextNextPoint = borderSegments[nextPoint];
                if (nextNextPoint == null)
                {
                    // Means there are two separate paths drawn
                    // 8 or H shape instead of O shape
                    nextNextPoint = GetEightShapeNextSegment(prevPoint, nextPoint);

                    // A null corner can be crossed twice: the first crossing records the chosen
                    // continuation in drawnNulls and keeps the null entry, and the second removes
                    // it from both dictionaries.
                    if (drawnNulls.ContainsKey(nextPoint))
                    {
                        borderSegments.Remove(nextPoint);
                        drawnNulls.Remove(nextPoint);
                    }
                    else
                    {
                        drawnNulls[nextPoint] = nextNextPoint;
                    }
                }
                else
                {
                    // Removing used corners is what lets the outer loop in DrawBorders run out of
                    // non-null entries.
                    borderSegments.Remove(nextPoint);
                }

                // Add the nextPoint to the list of segments
                var nextPointVector = nextPoint.ToVector3(lineHeight);
                segments.Add(nextPointVector);

                prevPoint = nextPoint;
                nextPoint = nextNextPoint;
            }
            while (nextPoint != startPoint);
        }

        /// <summary>
        /// Treats origVertices as a closed loop and returns tweenAmount + 1 points per vertex: the
        /// vertex itself, then tweenAmount points towards the next vertex at fractions i /
        /// (tweenAmount + 2), so 3 gives 1/5, 2/5 and 3/5. Each point is pushed a random distance
        /// in [-maxFuzz, maxFuzz] along one sideways direction.
        /// </summary>
        private Vector3[] AddTweenVertices(Vector3[] origVertices, int tweenAmount, float maxFuzz)
        {
            var verticesPerOrigVertex = tweenAmount + 1;
            var result = new Vector3[origVertices.Length * verticesPerOrigVertex];

            for (int x = 0; x < origVertices.Length; x++)
            { 
                var resultingIndex0 = x * verticesPerOrigVertex;
                // Indices wrap with modulo, so the first vertex's previous one is the last and the
                // last vertex's next one is the first.
                var origV0 = origVertices[(x - 1 + origVertices.Length) % origVertices.Length];
                var v0 = origVertices[x];
                var v1 = origVertices[(x + 1) % origVertices.Length];

                // The direction runs from the previous to the next vertex; turning it 90 degrees
                // about Vector3.down leaves its height component unchanged.
                var dir = (v1 - origV0).normalized;
                var rot = Quaternion.AngleAxis(90, Vector3.down);
                var offsetDir = rot * dir;

                result[resultingIndex0] = v0 + offsetDir * Random.Range(-maxFuzz, maxFuzz);

                for (int i = 1; i <= tweenAmount; i++)
                {
                    var percent = ((float)i) / (tweenAmount + 2);
                    var tweenV = Vector3.Lerp(v0, v1, percent) + offsetDir * Random.Range(-maxFuzz, maxFuzz);
                    result[resultingIndex0 + i] = tweenV;
                }
            }

            return result;
        }

        /// <summary>
        /// Builds a strip between an inner and an outer closed loop: internal vertex i goes to
        /// index 2i coloured red, external vertex i to 2i + 1 coloured green. Face i adds triangles
        /// (2i, 2i+1, 2i+2) and (2i+1, 2i, 2i-1) modulo the vertex count; with four pairs, face 3
        /// gives (6, 7, 0) and (7, 6, 5).
        /// </summary>
        Mesh GetBorderMesh(Vector3[] externalVertices, Vector3[] internalVertices)
        {
            // Assuming len is the same
            var verticesTotal = new Vector3[externalVertices.Length + internalVertices.Length];
            var verticesColors = new Color[verticesTotal.Length];
            for (int i = 0; i < externalVertices.Length; i++)
            {
                var resultIndex = i * 2;
                verticesTotal[resultIndex] = internalVertices[i];
                verticesTotal[resultIndex + 1] = externalVertices[i];

                verticesColors[resultIndex] = new Color(1, 0, 0, 1);
                verticesColors[resultIndex + 1] = new Color(0, 1, 0, 1);
            }
            var mesh = new Mesh();
            mesh.vertices = verticesTotal;
            
            var numFaces = internalVertices.Length;
            var trisPerFace = 2;
            var trisVertsPerTri = 3;
            var trigs = new int[trisPerFace * trisVertsPerTri * numFaces];
            for (int i = 0; i < numFaces; i++)
            {
                var rawIndex = i * trisPerFace * trisVertsPerTri;
                var vertexIndex = rawIndex / trisVertsPerTri;
                trigs[rawIndex] = vertexIndex;
                trigs[rawIndex + 1] = vertexIndex + 1;
                trigs[rawIndex + 2] = (vertexIndex + 2) % verticesTotal.Length;
                trigs[rawIndex + 3] = vertexIndex + 1;
                trigs[rawIndex + 4] = vertexIndex;
                trigs[rawIndex + 5] = (vertexIndex - 1 + verticesTotal.Length) % verticesTotal.Length;
            }

            mesh.triangles = trigs;
            mesh.colors = verticesColors;

            return mesh;
        }

        /// <summary>
        /// Returns one point per vertex of the closed loop, each moved a random distance in
        /// [minOffset, maxOffset] along the previous-to-next direction rotated by angle degrees
        /// about Vector3.down; 90 and -90 push to opposite sides.
        /// </summary>
        private Vector3[] GetOffsetVertices(Vector3[] origVertices, float minOffset, float maxOffset, float angle)
        {
            var verticesPerOrigVertex = 1;
            var result = new Vector3[origVertices.Length * verticesPerOrigVertex];

            for (int x = 0; x < origVertices.Length; x++)
            {
                var dist = Random.Range(minOffset, maxOffset);
                var origV0 = origVertices[(x - 1 + origVertices.Length) % origVertices.Length];
                var v0 = origVertices[x];
                var v1 = origVertices[(x + 1) % origVertices.Length];

                var dir = (v1 - origV0).normalized;
                var rot = Quaternion.AngleAxis(angle, Vector3.down);
                var offsetDir = rot * dir;

                result[x] = v0 + offsetDir * dist;
            }

            return result;
        }

        /// <summary>
        /// Draws a closed polyline as one LineRenderer by appending the first vertex again, which
        /// also changes the caller's list; colour index 5 with three colours picks colour 2.
        /// </summary>
        private void DrawFullLine(List<Vector3> vertices, int colorIndex)
        {
            var color = borderSegmentColors[colorIndex % borderSegmentColors.Length];
            vertices.Add(vertices[0]);
            var obj = new GameObject("Border " + colorIndex);
            var line = obj.AddComponent<LineRenderer>();
            line.positionCount = vertices.Count;
            line.SetPositions(vertices.ToArray());
            line.sharedMaterial = borderMarkMat;
            line.startWidth = 0.1f;
            line.endWidth = 0.1f;
            line.startColor = color;
            line.endColor = color;
        }

        /// <summary>
        /// Picks where to continue from a null corner from the arrival direction pos - prev, so
        /// prev must be non-null. Towards -x it returns the TopLeft corner of the tile holding pos,
        /// towards +y its BottomRight; towards +x, and otherwise, it uses the tile one lower in
        /// both x and y, taking its BottomRight or TopLeft corner.
        /// </summary>
        private WorldPosition GetEightShapeNextSegment(WorldPosition prev, WorldPosition pos)
        {
            var dir = pos - prev;
            var gridPos = pos.ToGridPosition();
            var adjGridPos = new GridPosition(gridPos.x - 1, gridPos.y - 1);

            if (dir.x < 0)
                return gridPos.GetWorldCorners()[GridPosition.TopLeftCornerIndex];
            if (dir.y > 0)
                return gridPos.GetWorldCorners()[GridPosition.BottomRightCornerIndex];
            if (dir.x > 0)
                return adjGridPos.GetWorldCorners()[GridPosition.BottomRightCornerIndex];
            return adjGridPos.GetWorldCorners()[GridPosition.TopLeftCornerIndex];
        }

        /// <summary>
        /// Creates one GameObject with a LineRenderer between the two corners at height 0.001,
        /// coloured by colorIndex modulo the number of colours.
        /// </summary>
        private void DrawSegment(WorldPosition source, WorldPosition dest, int colorIndex)
        {
            var color = borderSegmentColors[colorIndex % borderSegmentColors.Length];
            var obj = new GameObject("Border " + source + " : " + dest);
            var line = obj.AddComponent<LineRenderer>();
            line.SetPositions(new Vector3[] { source.ToVector3(0.001f), dest.ToVector3(0.001f) });
            line.sharedMaterial = borderMarkMat;
            line.startWidth = 0.1f;
            line.endWidth = 0.1f;
            line.startColor = color;
            line.endColor = color;
        }

        /// <summary>
        /// Creates a separate GameObject and mesh for every cell, placed at the origin because
        /// GetGridMesh already uses world corners.
        /// </summary>
        private void DrawGrid(int[,] grid)
        {
            for (int x = 0; x < grid.GetLength(0); x++)
            {
                for (int y = 0; y < grid.GetLength(1); y++)
                {
                    DrawMesh(GetGridMesh(grid, x, y), "Grid " + x + "," + y, borderMeshMat, Vector3.zero);
                }
            }
        }

        private void DrawMesh(Mesh mesh, string name, Material mat, Vector3 pos)
        {
            var obj = new GameObject(name);
            var meshFilter = obj.AddComponent<MeshFilter>();
            meshFilter.mesh = mesh;
            var meshRenderer = obj.AddComponent<MeshRenderer>();
            meshRenderer.material = mat;
            obj.transform.position = pos;
        }

        /// <summary>
        /// Builds a quad from the cell's four world corners as two triangles sharing corners 0 and
        /// 2, with one vertex colour for all four: red for 0, green for 1, black otherwise.
        /// </summary>
        private Mesh GetGridMesh(int[,] grid, int x, int y)
        {
            var gridPos = new GridPosition(x, y);
            var mesh = new Mesh();
            mesh.vertices = gridPos.GetWorldCorners().Select(world => world.ToVector3()).ToArray();
            mesh.triangles = new[] { 0, 1, 2, 0, 2, 3 };
            var gridNum = grid[x, y];
            var color = new Color(gridNum == 0 ? 1 : 0, gridNum == 1 ? 1 : 0, 0, 1);
            var colors = new Color[4];
            for (int i = 0; i < colors.Length; i++)
            {
                colors[i] = color;
            }
            mesh.colors = colors;
            return mesh;
        }

        /// <summary>
        /// Flood-fills each four-neighbour region of the terrain breadth-first and returns every
        /// tile with a side facing another terrain or the grid edge. Tiles are marked visited when
        /// queued, so each is queued once, and the set keeps a tile once even with several exposed
        /// sides; regions are not kept apart.
        /// </summary>
        private HashSet<GridPosition> FindBorderTiles(int[,] grid, int terrain)
        {
            var visited = new bool[grid.GetLength(0), grid.GetLength(1)];

            var border = new HashSet<GridPosition>();
            for (int x = 0; x < grid.GetLength(0); x++)
            {
                for (int y = 0; y < grid.GetLength(1); y++)
                {
                    if (visited[x, y])
                        continue;

                    if (grid[x, y] == terrain)
                    {
                        var iterationQueue = new Queue<GridPosition>();
                        iterationQueue.Enqueue(new GridPosition(x, y));
                        visited[x, y] = true;
                        while (iterationQueue.Count > 0)
                        {
                            var current = iterationQueue.Dequeue();
                            foreach (var direction in neighborsOrder)
                            {
                                var neighbor = current + direction;
                                // Out-of-bounds neighbours count as borders, so regions touching
                                // the grid edge are closed along it too.
                                if (!MapUtils.IsInBounds(neighbor.x, neighbor.y, grid)
                                    || grid[neighbor.x, neighbor.y] != terrain)
                                {
                                    border.Add(current);
                                    continue;
                                }

                                if (visited[neighbor.x, neighbor.y])
                                    continue;

                                iterationQueue.Enqueue(neighbor);
                                visited[neighbor.x, neighbor.y] = true;
                            }
                        }
                    }
                }
            }

            return border;
        }

        /// <summary>
        /// Maps each exposed side of a border tile to a directed edge keyed by its start corner, so
        /// edges chain into loops. The sides run TopLeft to TopRight, TopRight to BottomRight,
        /// BottomRight to BottomLeft and BottomLeft to TopLeft for every tile, so sides shared by
        /// two region tiles are never emitted and a lone tile yields four entries forming one loop.
        /// </summary>
        private Dictionary<WorldPosition, WorldPosition> GetBorderSegments(int[,] grid, int terrain)
        {
            var border = FindBorderTiles(grid, terrain);
            var borderSegments = new Dictionary<WorldPosition, WorldPosition>();
            foreach (var tile in border)
            {
                var corners = tile.GetWorldCorners();
                // The key is the grid tile direction of the terrain elevation change
                foreach (var direction in neighborsOrder)
                {
                    var neighbor = tile + direction;
                    if (!MapUtils.IsInBounds(neighbor.x, neighbor.y, grid)
                        || grid[neighbor.x, neighbor.y] != terrain)
                    {
                        if (direction.x > 0)
                        {
                            SetSegment(corners[GridPosition.TopRightCornerIndex], corners[GridPosition.BottomRightCornerIndex], borderSegments);
                        }
                        else if (direction.x < 0)
                        {
                            SetSegment(corners[GridPosition.BottomLeftCornerIndex], corners[GridPosition.TopLeftCornerIndex], borderSegments);
                        }
                        else if (direction.y > 0)
                        {
                            SetSegment(corners[GridPosition.TopLeftCornerIndex], corners[GridPosition.TopRightCornerIndex], borderSegments);
                        }
                        else
                        {
                            SetSegment(corners[GridPosition.BottomRightCornerIndex], corners[GridPosition.BottomLeftCornerIndex], borderSegments);
                        }
                    }
                }
            }
            return borderSegments;
        }

        /// <summary>
        /// With terrain tiles (0, 0) and (1, 1) and the other two cells outside, their shared
        /// corner starts the right side of (0, 0) and the left side of (1, 1), so its entry becomes
        /// null; any later hit keeps it null because ContainsKey stays true.
        /// </summary>
        private void SetSegment(WorldPosition source, WorldPosition dest, Dictionary<WorldPosition, WorldPosition> segments)
        {
            if (segments.ContainsKey(source))
            {
                // If there's a duplicate segment found,
                // It's either because we rounded off a turn, an 8 shape, or an H shape
                // Either way, we must not draw off this segment
                // Mark all duplicates with null to arrive at the desired result
                // Desired: "Zero", "Eight", "H", Others

                // Defaulting to "H" and filling in missing segments as the "8" can use the "Zero" shape
                segments[source] = null;
                return;
            }

            segments[source] = dest;
        }
    }
}

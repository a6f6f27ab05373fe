/*
 * Runs a crowd pathing test on a 220 by 220 grid. It builds impassable terrain and breakable
 * walls, spawns units near unitsStartAround, and each frame moves them along a flow field toward a
 * target cell while they damage walls in their way. A background thread keeps recomputing the
 * field from snapshots of the per-cell weights, the target, and unit positions and velocities.
 * Update collects each finished result into flowField and flowFieldParents, which movement, wall
 * damage and drawing all read. ffLock guards weights and target between the two threads. Start
 * must run first: it fills every array and computes an initial field before starting the thread.
 */
using Infrastructure;
using RalsaNo;
using static RalsaNo.GameConfig;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Runtime;
using System.Threading;
using UnityEngine;
using Debug = UnityEngine.Debug;
using GridPosStruct = Infrastructure.GridPosStruct;

namespace Testing {
    public class TestContinuumCrowds : MonoBehaviour {
        public Camera cam;
        public TestGridCell cellPrefab;
        public SpriteRenderer unitPrefab, rangedUnitPrefab;
        public Transform mapParent, unitsParent;
        public bool showFFDirections;


        /// <summary>
        /// Terrain that can never be walked, from the map generator or a loaded save; wall damage
        /// never changes it.
        /// </summary>
        bool[,] blocked;
        /// <summary>
        /// Remaining hit points per cell, where 0 means no wall; new walls start at wallHealth.
        /// </summary>
        int[,] walls;
        /// <summary>
        /// Combined blocked-or-walled flag per cell, handed to the move system; every path that
        /// changes blocked or walls recomputes the matching entry here.
        /// </summary>
        bool[,] blockedAndWalls;
        /// <summary>
        /// Path cost per cell in hundredths: 100 for open ground and wallPriceInt for a walled
        /// cell. SetupWeights rebuilds it, and the flow field thread reads it under ffLock.
        /// </summary>
        int[,] weights;
        GridPosition size = new GridPosition(220, 220);

        TestGridCell[,] cells;

        /// <summary>
        /// Per-cell direction toward the target from the latest finished calculation, where a null
        /// entry means the cell has no direction; Update changes it in place.
        /// </summary>
        WorldPosition[,] flowField;
        /// <summary>
        /// Next cell on the path from each cell; DoWallDamage follows this chain until it reaches a
        /// null entry.
        /// </summary>
        GridPosStruct[,] flowFieldParents;

        TestWeightedFlowFieldMoveSystem moveSystem;

        ContinuumFlowFieldGenerator flowFieldGenerator;

        [Header("Map gen")]
        public float wallChance = 0.13f;
        public float wallPrice = 3;
        /// <summary>
        /// wallPrice scaled by 100 and rounded to match the weights scale, e.g. 3 becomes 300,
        /// three times the cost of an open cell.
        /// </summary>
        int wallPriceInt;

        public float maxCrowdPrice = 6;

        [Header("Unit spawn")]
        public float unitSpeed = 4;
        public float crowdednessMul = 4;

        List<TestWeightedFlowUnit> units;
        List<SpriteRenderer> unitObjects;

        public float crowdCostToWeightMultiplier = 50;
        public Vector2 unitsStartAround = new Vector2(50f, 50f);
        public int unitCount = 200;
        public int rangedUnits = 50;
        public int rangedUnitRange = 8;
        public float unitStartRadius = 5f;
        public int wallHealth = 25;
        public float attackCooldownTime = 0.3f;

        /// <summary>
        /// 0 means Start picks a random seed; any other value is used as is.
        /// </summary>
        public int seed;

        /// <summary>
        /// Guards weights and target, which Update writes and the flow field thread copies.
        /// </summary>
        object ffLock = new object();
        /// <summary>
        /// Held while units move and while LoadMap rewrites the map arrays.
        /// </summary>
        object unitsLock = new object();
        Thread flowFieldThread;
        GridPosStruct target;

        bool prevShowFFDirections;

        private void Start() {
            if (seed == 0) {
                seed = UnityEngine.Random.Range(0, int.MaxValue);
            }
            Debug.Log("Seed: " + seed);
            Utils.SetRandomSeed(seed);

            wallPriceInt = Mathf.RoundToInt(wallPrice * 100);
            // The target starts at the grid center, the cell that SetupBlocked forces open.
            target = (size / 2).ToStruct();
            SetupBlocked();
            SetupWeights();

            units = new List<TestWeightedFlowUnit>();
            // Each unit starts a random distance of up to unitStartRadius from unitsStartAround in
            // a random direction, made by rotating an upward offset about the Z axis. The first
            // rangedUnits units get rangedUnitRange and the rest get range 1; with 200 units and
            // 50 ranged, indices 0 to 49 have range 8.
            for (int i = 0; i < unitCount; i++) {
                var offset = Vector2.up * Random.Range(0, unitStartRadius);
                offset = Quaternion.AngleAxis(Random.Range(0f, 360f), Vector3.forward) * offset;
                var wp = WorldPosition.FromVector2(unitsStartAround + offset);
                var range = i < rangedUnits ? rangedUnitRange : 1;
                units.Add(new TestWeightedFlowUnit(wp, range));
            }

            // maxCrowdPrice is converted to the same hundredths scale as the weights.
            var genSettings = new ContinuumFlowFieldGenerator.Settings() {
                blocked = blocked,
                crowdednessMultiplier = crowdednessMul,
                crowdCostToWeightMultiplier = crowdCostToWeightMultiplier,
                unitSpeed = unitSpeed,
                maxCrowdPrice = Mathf.RoundToInt(maxCrowdPrice * 100),
            };
            flowFieldGenerator = new ContinuumFlowFieldGenerator(size, genSettings);
            // The first field is computed on the main thread, so flowField and flowFieldParents
            // exist before drawing, movement and wall damage read them.
            flowFieldGenerator.CalculateFlowField(weights, Utils.MakeArray(target), units.Select(x => new ContinuumEntity(x.position.ToVector2(), x.velocity)).ToArray());
            flowFieldGenerator.FetchLastCalc(out flowField, out flowFieldParents);

            InstantiateUnits();
            RefreshDisplay(true);
            moveSystem = new TestWeightedFlowFieldMoveSystem(blockedAndWalls, units, flowField, unitSpeed);

            // After this point, new fields come only from this thread's loop.
            flowFieldThread = new Thread(ExecuteFlowFieldThread);
            flowFieldThread.Start();
        }

        private void OnDestroy() {
            flowFieldThread.Abort();
        }

        private void ExecuteFlowFieldThread() {
            // The loop never exits; each pass snapshots the inputs and runs a full calculation,
            // and Update collects the result.
            while (true) {
                int[,] weightsCopy = null;
                GridPosStruct targetCopy = new GridPosStruct();
                // Weights are copied cell by cell under ffLock because SetupWeights swaps in a new
                // array under the same lock every frame.
                lock (ffLock) {
                    targetCopy = target;
                    weightsCopy = new int[size.x, size.y];
                    for (int x = 0; x < size.x; x++) {
                        for (int y = 0; y < size.y; y++) {
                            weightsCopy[x, y] = weights[x, y];
                        }
                    }
                }
                // Each unit's current position and velocity become a ContinuumEntity for the
                // generator's entity input.
                var flowUnits = new ContinuumEntity[units.Count];
                for (int i = 0; i < units.Count; i++) {
                    var unit = units[i];
                    flowUnits[i] = new ContinuumEntity(unit.position.ToVector2(), unit.velocity);
                }
                flowFieldGenerator.CalculateFlowField(weightsCopy, Utils.MakeArray(targetCopy), flowUnits);
            }
        }

        private void Update() {
            if (Input.GetKeyDown(KeyCode.F5)) {
                SaveMap();
            }
            if (Input.GetKeyDown(KeyCode.F9)) {
                LoadMap();
            }
            if (Input.GetKeyDown(KeyCode.Space)) {
                // Space switches between paused (0) and normal speed (1); any positive scale
                // counts as running and becomes 0.
                Time.timeScale = Time.timeScale > 0 ? 0 : 1;
            }

            var watch = new Stopwatch();

            // Left click toggles a wall on the clicked cell: an empty cell gets a full-health wall
            // and a walled one is cleared.
            if (Input.GetMouseButtonDown(0)) {
                var gp = WorldPosition.FromVector2(cam.ScreenToWorldPoint(Input.mousePosition)).ToGridPosition();
                if (gp.IsInBounds(size)) {
                    walls[gp.x, gp.y] = walls[gp.x, gp.y] > 0 ? 0 : wallHealth;
                    blockedAndWalls[gp.x, gp.y] = blocked[gp.x, gp.y] || walls[gp.x, gp.y] > 0;
                }
            }

            // Right click retargets; the thread picks up the new target on its next pass.
            if (Input.GetMouseButtonDown(1)) {
                var wp = WorldPosition.FromVector2(cam.ScreenToWorldPoint(Input.mousePosition));
                lock (ffLock) {
                    target = wp.ToGridPositionStruct();
                }
            }

            // Weights are rebuilt every frame from walls, so toggled or destroyed walls reach the
            // next field calculation.
            SetupWeights();

            var mapChanged = false;
            // A new result is merged into the existing arrays cell by cell instead of replacing
            // them. Parents are copied only where the direction differs, and mapChanged records
            // whether any direction differed, so the grid is redrawn only then.
            if (flowFieldGenerator.LastCalcChanged) {
                flowFieldGenerator.FetchLastCalc(out var grabbedFlowField, out var grabbedFlowFieldParents);
                for (int x = 0; x < size.x; x++) {
                    for (int y = 0; y < size.y; y++) {
                        if (flowField[x, y] != grabbedFlowField[x, y]) {
                            mapChanged = true;
                            flowField[x, y] = grabbedFlowField[x, y];
                            flowFieldParents[x, y] = grabbedFlowFieldParents[x, y];
                        }
                    }
                }
            }

            watch.Reset();
            watch.Start();
            lock (unitsLock) {
                moveSystem.Simulate(Time.deltaTime);
            }
            watch.Stop();

            RefreshDisplay(mapChanged);

            DoWallDamage(Time.deltaTime);
        }

        private void DoWallDamage(float deltaTime) {
            // A unit attacks at most once per cooldown: while attackCooldown is positive it only
            // counts down, and every hit resets it to attackCooldownTime.
            foreach (var unit in units) {
                // Removing the last hit point leaves only the terrain flag in blockedAndWalls, so
                // the cell opens unless it is terrain.
                void DamageWall(int x, int y) {
                    walls[x, y]--;
                    unit.attackCooldown = attackCooldownTime;
                    if (walls[x, y] <= 0) {
                        blockedAndWalls[x, y] = blocked[x, y];
                    }
                }
                if (unit.attackCooldown > 0) {
                    unit.attackCooldown -= deltaTime;
                    continue;
                }
                var unitGp = unit.WorldPosition.ToGridPositionStruct();
                // Ranged units walk the parent chain from their cell for ceil(range × 1.5) steps,
                // e.g. 12 steps for range 8. They hit the first walled cell on the chain whose
                // squared grid distance from the unit is within rangeSqr. The walk stops at a null
                // parent or after one hit.
                if (unit.range > 1.5f) {
                    var steps = Mathf.CeilToInt(unit.range * 1.5f);
                    var cur = unitGp;
                    for (int i = 0; i < steps; i++) {
                        cur = flowFieldParents[cur.x, cur.y];
                        if (cur.IsNull) {
                            break;
                        }
                        if (walls[cur.x, cur.y] > 0) {
                            var dx = Mathf.Abs(cur.x - unitGp.x);
                            var dy = Mathf.Abs(cur.y - unitGp.y);
                            if (dx * dx + dy * dy <= unit.rangeSqr) {
                                DamageWall(cur.x, cur.y);
                                break;
                            }
                        }
                    }
                } else {
                    // Melee units look one step ahead: the flow direction at their cell, added to
                    // their position, gives the cell they are moving into, which is hit if it
                    // holds a wall. Cells without a direction are skipped.
                    var worldPos = flowField[unitGp.x, unitGp.y];
                    if (worldPos == null) {
                        continue;
                    }
                    var gp = (unit.WorldPosition + worldPos).ToGridPositionStruct();
                    if (walls[gp.x, gp.y] > 0) {
                        DamageWall(gp.x, gp.y);
                    }
                }
            }
        }

        private void SetupBlocked() {
            // Terrain comes from the map generator. Walls are placed only on open cells, each with
            // chance wallChance and full wallHealth.
            var mapGen = new TestWeightedFlowFieldMapGen(size, GameConfig.Config.GetValue<ConfigEntity>("mapgen.purple.steps.island-terrains"));
            blocked = mapGen.GenerateBlockedTiles();
            walls = new int[size.x, size.y];
            blockedAndWalls = new bool[size.x, size.y];
            for (int x = 0; x < size.x; x++) {
                for (int y = 0; y < size.y; y++) {
                    var isBlocked = blocked[x, y];
                    var wall = !isBlocked && Random.value <= wallChance;
                    walls[x, y] = wall ? wallHealth : 0;
                    blockedAndWalls[x, y] = isBlocked || wall;
                }
            }
            // The center cell is always cleared because Start uses it as the first target.
            blocked[size.x / 2, size.y / 2] = false;
            walls[size.x / 2, size.y / 2] = 0;
            blockedAndWalls[size.x / 2, size.y / 2] = false;
        }

        private void SetupWeights() {
            // The array is replaced as a whole under the lock, so the thread's copy always sees a
            // complete set of weights.
            lock (ffLock) {
                weights = new int[size.x, size.y];
                for (int x = 0; x < size.x; x++) {
                    for (int y = 0; y < size.y; y++) {
                        weights[x, y] = walls[x, y] > 0 ? wallPriceInt : 100;
                    }
                }
            }
        }

        private void RefreshDisplay(bool mapChanged) {
            // Grid visuals change only when the field or map changed; unit sprites are updated on
            // every call.
            if (mapChanged) {
                // Cell objects are created once, on the first redraw, which Start forces by
                // passing true.
                if (cells == null) {
                    cells = new TestGridCell[size.x, size.y];
                    mapParent.DestroyChildren();
                    for (int x = 0; x < size.x; x++) {
                        for (int y = 0; y < size.y; y++) {
                            var cell = cellPrefab.InstantiateChild<TestGridCell>(mapParent);
                            cell.transform.position = new GridPosition(x, y).ToWorldCenter().ToVector2();
                            cells[x, y] = cell;
                            cell.arrow.gameObject.SetActive(false);
                        }
                    }
                }
                for (int x = 0; x < size.x; x++) {
                    for (int y = 0; y < size.y; y++) {
                        var wp = flowField[x, y];
                        var cell = cells[x, y];
                        cell.blocked.gameObject.SetActive(blocked[x, y]);
                        cell.wall.gameObject.SetActive(walls[x, y] > 0);
                        if (showFFDirections) {
                            // Arrows are shown only for cells with a direction and turned to face
                            // it; only cells whose state differs are touched.
                            var shouldShow = wp != null;
                            if (cell.arrow.gameObject.activeSelf != shouldShow) { // Performance boost
                                cell.arrow.gameObject.SetActive(shouldShow);
                            }
                            if (cell.arrow.gameObject.activeSelf && cell.arrow.transform.up != (Vector3)wp.ToVector2()) {
                                cell.arrow.transform.up = wp.ToVector2();
                            }
                        }
                    }
                }
                // Turning showFFDirections off hides all arrows, but only on the next redraw,
                // because this runs inside the mapChanged branch.
                if (prevShowFFDirections && !showFFDirections) {
                    for (int x = 0; x < size.x; x++) {
                        for (int y = 0; y < size.y; y++) {
                            cells[x, y].arrow.gameObject.SetActive(false);
                        }
                    }
                }
                prevShowFFDirections = showFFDirections;
            }
            if (units != null) {
                for (int i = 0; i < units.Count; i++) {
                    unitObjects[i].transform.position = units[i].position.ToVector2();
                    // A stopped unit keeps its last facing.
                    if (units[i].velocity != Vector2.zero) {
                        unitObjects[i].transform.up = units[i].velocity;
                    }
                }
            }
        }

        private void InstantiateUnits() {
            unitObjects = new List<SpriteRenderer>();
            foreach (var unit in units) {
                // unitObjects follows the order of units, which RefreshDisplay relies on to pair
                // them by index. The 1.5 range threshold matches the one DoWallDamage uses for
                // ranged units.
                var u = (unit.range > 1.5f ? rangedUnitPrefab : unitPrefab).InstantiateChild(unitsParent);
                u.transform.position = unit.position.ToVector2();
                unitObjects.Add(u);
            }
        }

        private void SaveMap() {
            // Writes one line per column x, holding two comma-separated flags per cell in y order:
            // wall, then blocked. Wall health is not stored, so LoadMap restores every wall at
            // full wallHealth.
            var sb = new MyStringBuilder();
            for (int x = 0; x < size.x; x++) {
                sb.AddTextNextLine("");
                for (int y = 0; y < size.y; y++) {
                    sb.AddTextAfterComma(walls[x, y] > 0 ? "1" : "0");
                    sb.AddTextAfterComma(blocked[x, y] ? "1" : "0");
                }
            }
            System.IO.File.WriteAllText("ContinuumMapSave.map", sb.ToString());
        }

        private void LoadMap() {
            var text = System.IO.File.ReadAllText("ContinuumMapSave.map");
            // Column x is on line x + 1, after the leading empty line from SaveMap.
            var lines = text.Split('\n');
            // ffLock keeps the flow field thread from copying weights during the load, and
            // unitsLock matches the lock Update holds around movement.
            lock (ffLock) {
                lock (unitsLock) {
                    for (int x = 0; x < size.x; x++) {
                        var cells = lines[x + 1].Trim().Split(',');
                        for (int y = 0; y < size.y; y++) {
                            // Cell y's flags sit at entries 2y and 2y+1 of the line; any value
                            // other than "1" counts as 0.
                            walls[x, y] = cells[y * 2].Trim() == "1" ? wallHealth : 0;
                            blocked[x, y] = cells[y * 2 + 1].Trim() == "1" ? true : false;
                            blockedAndWalls[x, y] = walls[x, y] > 0 || blocked[x, y];
                        }
                    }
                }
            }
            System.IO.File.WriteAllText("ContinuumMapSave.map", text);
        }
    }
}

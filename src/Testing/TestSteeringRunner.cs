/*
 * Runs a steering test scene. Awake gathers every TestSteeringBase component on this object and
 * hands them to a TestSteeringManager, along with a grid sized from the rounded size vector. Each
 * frame the manager simulates first, then mouse input is handled. Left click spawns and registers
 * a unit, right click retargets whichever optional behaviours exist, and middle click toggles a
 * blocker tile both in the scene and in the manager.
 */
using Infrastructure;
using RalsaNo;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

namespace Testing {
    public class TestSteeringRunner : MonoBehaviour {
        public TestSteeringUnit prefab;
        public GameObject blockerPrefab;
        public Vector2 size;

        /// <summary>
        /// Every TestSteeringBase component on this object, passed to the manager as its list of
        /// steering behaviours.
        /// </summary>
        List<TestSteeringBase> steerings;
        TestSteeringManager steeringManager;

        /// <summary>
        /// Blocker objects by cell, where null means open; ToggleBlock is called alongside every
        /// change so the manager's block state stays in step.
        /// </summary>
        GameObject[,] blockedTiles;

        GridPosition gridSize;

        Transform unitsParent, blockersParent;

        /// <summary>
        /// Optional behaviours; each is null when its component is absent, and right click updates
        /// only those present.
        /// </summary>
        TestSteeringMoveToTarget mtt;
        TestSteeringFlowField ff;

        private void Awake() {
            steerings = GetComponents<TestSteeringBase>().ToList();
            mtt = GetComponent<TestSteeringMoveToTarget>();
            ff = GetComponent<TestSteeringFlowField>();
            // The float size is rounded to whole cells, e.g. (20.4, 15.6) gives a 20 by 16 grid.
            gridSize = new GridPosition(Mathf.RoundToInt(size.x), Mathf.RoundToInt(size.y));
            blockedTiles = new GameObject[gridSize.x, gridSize.y];
            steeringManager = new TestSteeringManager(gridSize, steerings);

            unitsParent = new GameObject("Units").transform;
            blockersParent = new GameObject("Blockers").transform;
        }

        // Update is called once per frame
        void Update() {
            steeringManager.Simulate(Time.deltaTime);
            // The new unit is registered after this frame's Simulate, so it is first simulated on
            // the next frame.
            if (Input.GetMouseButtonDown(0)) {
                var wp = Camera.main.ScreenToWorldPoint(Input.mousePosition);
                var u = TestSteeringUnit.Create(unitsParent, prefab, WorldPosition.FromVector2(wp));
                steeringManager.AddUnit(u);
            }
            if (Input.GetMouseButtonDown(1)) {
                var wp = Camera.main.ScreenToWorldPoint(Input.mousePosition);
                if (mtt != null) {
                    mtt.target = wp;
                }
                if (ff != null) {
                    // Rebuilds the flow field toward the clicked cell.
                    ff.SetFlowField(WorldPosition.FromVector2(wp).ToGridPosition(), steeringManager);
                }
            }
            // Middle click toggles the clicked cell: it creates or destroys the blocker sprite,
            // flips the manager's block state, then tells the flow field the blocking changed.
            if (Input.GetMouseButtonDown(2)) {
                var pos = WorldPosition.FromVector2(Camera.main.ScreenToWorldPoint(Input.mousePosition)).ToGridPosition();
                if (blockedTiles[pos.x, pos.y] == null) {
                    var tile = blockerPrefab.InstantiateChild(blockersParent);
                    tile.transform.position = pos.ToWorldCenter().ToVector2();
                    blockedTiles[pos.x, pos.y] = tile;
                } else {
                    Destroy(blockedTiles[pos.x, pos.y]);
                    blockedTiles[pos.x, pos.y] = null;
                }
                steeringManager.ToggleBlock(pos.x, pos.y);
                if (ff != null) {
                    ff.OnBlockChanged();
                }
            }
        }
    }
}

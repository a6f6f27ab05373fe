/*
 * Steers each registered move task every frame by summing forces, and applies the results on the
 * calling thread. UnitsManager registration adds IMoveTask components to a set and removes them
 * from it. Simulate snapshots that set, runs MoveUnit for each task through the ThreadTaskSystem,
 * writes positions and facing, and removes tasks that report they are finished. MoveUnit first
 * pushes a unit out of a blocked tile if needed; otherwise it combines a force toward the wanted
 * direction, two separation forces from nearby units and a push away from blocked or off-map
 * cells, then integrates velocity and proposes a new position. Tuning values come from a
 * GroupMoveNumbers component on its own GameObject.
 */
using System.Collections.Generic;
using System.Linq;
using Infrastructure;
using UnityEngine;

namespace RalsaNo
{
    public class GroupMoveSystemForce
    {
        protected MapInstance map;
        protected BlockedTilesManager blockedTilesManager;

        //set of moves for iteration
        protected HashSet<IMoveTask> moveTasks;

        //steering components
        private GroupMoveNumbers numbers;

        private ThreadTaskSystem<IMoveTask, float, MoveUnitResult> threadTaskSystem;

        public GroupMoveSystemForce(MapInstance map, BlockedTilesManager blockedTilesManager)
        {
            this.map = map;
            this.blockedTilesManager = blockedTilesManager;
            moveTasks = new HashSet<IMoveTask>();
            numbers = new GameObject("SteeringNumbers").AddComponent<GroupMoveNumbers>();
            map.UnitsManager.RegisterComponentHandler<IMoveTask>(AddMoveTask, RemoveMoveTask);
            threadTaskSystem =
                new ThreadTaskSystem<IMoveTask, float, MoveUnitResult>(GameConfig.WorkerThreadCount, GameConfig.MaxWorkthreadTime, "GroupMoveSystem", MoveUnit);
        }

        /// <summary>
        /// The four orthogonal neighbours plus the unit's own cell. GetBlockerSteering adds a push
        /// for each of these that is blocked or off the map.
        /// </summary>
        private readonly GridPosition[] blockerTestDeltas = new[]
        {
            new GridPosition(-1, 0), new GridPosition(0, 1), new GridPosition(1, 0), new GridPosition(0, -1),
            new GridPosition(0, 0)
        };

        /// <summary>
        /// Carries a worker's outcome back to Simulate. newPos stays null when the unit should not
        /// move this frame, and stillValid false makes Simulate remove the task's component.
        /// </summary>
        private class MoveUnitResult
        {
            public IMoveTask movement;
            public bool stillValid;
            public WorldPosition newPos;
        }

        public void Simulate(float deltaTime)
        {
            // A zero delta is skipped because MoveUnit divides by deltaTime when clamping the
            // direction force.
            if (Utils.FloatEqual(deltaTime, 0))
                return;
            // The snapshot fixes the workers' input for this frame while results are applied.
            var unitsToHandle = moveTasks.ToArray();
            foreach (var result in threadTaskSystem.ExecuteConcurrently(unitsToHandle, deltaTime, out _))
            {
                // A null result stops the rest of this frame's results from being applied, not
                // only this one.
                if (result == null)
                {
                    Utils.LogException("Null movement result");
                    return;
                }

                var move = result.movement;

                if (result.newPos != null)
                {
                    move.Unit.manuallyUpdateFacing = true;
                    move.Unit.SetPosition(result.newPos);
                    // Facing turns toward the velocity only above minFacingChangeVelocity,
                    // compared squared to avoid a square root. maxFacingChangeRotationSpeed is
                    // scaled by deltaTime and passed to SetFacing.
                    if (move.CurrentVelocity.sqrMagnitude > numbers.minFacingChangeVelocity * numbers.minFacingChangeVelocity)
                        move.Unit.SetFacing(WorldPosition.FromVector2(move.CurrentVelocity), numbers.maxFacingChangeRotationSpeed * deltaTime);
                    move.Unit.manuallyUpdateFacing = false;
                }

                if (!result.stillValid)
		            move.MapEntity.RemoveComponent(move.ThisComponent);
            }
        }

        public void Stop()
        {
            threadTaskSystem.Stop();
        }

        protected void AddMoveTask(IMoveTask component)
        {
            moveTasks.Add(component);
        }

        protected void RemoveMoveTask(IMoveTask component)
        {
            moveTasks.Remove(component);
        }

        /// <summary>
        /// Called by the ThreadTaskSystem for each task. Besides the result, it writes only the
        /// task's CurrentVelocity; the unit's position changes later, in Simulate.
        /// </summary>
        private MoveUnitResult MoveUnit(IMoveTask movement, float deltaTime)
        {
            MoveUnitResult result = new MoveUnitResult{movement = movement};

            // Check and advance out of blocker if needed
            var advanced = GameUtils.CheckAndUnblockPosition(map, movement.MapEntity.CenterPosition,
                movement.BlockedTilesFilter);
            // A unit inside a blocked tile is moved straight to the returned position, and
            // steering is skipped for this frame.
            if (advanced != null)
            {
                result.stillValid = true;
                result.newPos = advanced;
                return result;
            }

            //get the direction towards which we wish to move 
            var moveDir = movement.GetMoveDirection();
            // No direction means the move has ended. Velocity is zeroed, and stillValid false
            // makes Simulate remove the component.
            if (moveDir == null || moveDir.IsZero())
            {
                movement.CurrentVelocity = Vector2.zero;
                result.stillValid = false;
                return result;
            }

            //add force from the pathfinding move vector, normalized to unit vector
            Vector2 vectorToSpeed = (moveDir.ToVector2().normalized * movement.MaxVelocity - movement.CurrentVelocity);
            // Scaling by wantedDirectionMaxForce / MaxVelocity turns the gap into a force. The
            // clamp to magnitude / (deltaTime * steeringForceMul) means this term alone, once
            // multiplied by steeringForceMul and deltaTime below, cannot overshoot the desired
            // velocity.
            Vector2 moveVectorForce = Vector2.ClampMagnitude(vectorToSpeed / movement.MaxVelocity * numbers.wantedDirectionMaxForce,
                    vectorToSpeed.magnitude / (deltaTime * numbers.steeringForceMul));

            var center = movement.Unit.CenterPosition;
            var otherOwner = movement.Unit.Type.IsEnemy ? UnitPositionManager.UnitOwner.Player : UnitPositionManager.UnitOwner.Enemy;
            // The neighbour query is lazy, so the filter runs again for each separation pass that
            // enumerates it.
            var nearbyOtherUnits =
                map.UnitsManager.UnitPositionManager.GetUnitsInRange(center, numbers.neighborMaxDistance, otherOwner).Where(x => !x.isInactive && x != movement.Unit);

            // Two separation passes with independent distance and force settings run over the same
            // neighbours.
            var separationSteering = GetSeparationSteering(movement, center, nearbyOtherUnits, numbers.separationMinDistance,
                numbers.separationMaxDistance, numbers.separationMaxForce);
            var separation2Steering = GetSeparationSteering(movement, center, nearbyOtherUnits, numbers.sep2MinDistance,
                numbers.sep2MaxDistance, numbers.sep2MaxForce);

            BlockedTilesInstance blockerMap = blockedTilesManager.GetOrCreateBlockerMap(movement.BlockedTilesFilter);
            Vector2 blockerMatrixSteering = GetBlockerSteering(movement, blockerMap.blockedTiles);

            //the resulting direction is the addition of all individual forces that took part
            Vector2 resultantForce = moveVectorForce + separationSteering + separation2Steering + blockerMatrixSteering;

            resultantForce *= numbers.steeringForceMul;
            // After the multiplier, forces below roundToZeroVelocity are rounded to zero, so
            // near-cancelling forces leave the velocity unchanged.
            if (resultantForce.sqrMagnitude < numbers.roundToZeroVelocity * numbers.roundToZeroVelocity)
                resultantForce = Vector2.zero;
            // The force is capped at maxSteeringForce and applied over deltaTime. The new velocity
            // is then capped at MaxVelocity.
            var steeringForce = Vector2.ClampMagnitude(resultantForce, numbers.maxSteeringForce) * deltaTime;
            var newMoveVector = Vector2.ClampMagnitude(movement.CurrentVelocity + steeringForce, movement.MaxVelocity);
            movement.CurrentVelocity = newMoveVector;
            result.stillValid = true;
            AdvanceMove(movement, deltaTime, blockerMap, result);
            return result;
        }

        /// <summary>
        /// Moves the centre by velocity * deltaTime. If that lands off the map or in a blocked
        /// cell, newPos stays null: the unit stays put and keeps its velocity for the next frame.
        /// </summary>
        private void AdvanceMove(IMoveTask movement, float deltaTime, BlockedTilesInstance blockedInstance, MoveUnitResult result)
        {
            WorldPosition moveVec = WorldPosition.FromVector2(movement.CurrentVelocity * deltaTime);
            WorldPosition newPos = movement.Unit.CenterPosition + moveVec;

            //check if the new position is blocked: if so, don't move, we'll try again next frame
            GridPosition gridPos = newPos.ToGridPosition();
            bool[,] blockedCells = blockedInstance.blockedTiles;
            if (!map.IsInBounds(gridPos) || blockedCells[gridPos.x, gridPos.y])
                return;

            //move the unit
            result.newPos = newPos;
        }

        /// <summary>
        /// Returns a steering force away from neighboring units based on the given parameters. Returns vector zero if there's no target
        /// in range.
        /// </summary>
        protected Vector2 GetSeparationSteering(IMoveTask moveComponent, WorldPosition pos, IEnumerable<Unit> neighbors,
            float minDistance, float maxDistnace, float maxForce)
        {
            Vector2 steeringSum = Vector2.zero;
            float count = 0f;
            float sqrMaxDistance = maxDistnace * maxDistnace;
            foreach (Unit unit in neighbors)
            {
                var sqrDistance = pos.GetDistanceSquared(unit.CenterPosition);
                // Distances are compared squared so that the square root is only taken for
                // neighbours in range.
                if (sqrDistance < sqrMaxDistance)
                {
                    var distance = Mathf.Sqrt(sqrDistance);
                    // InverseLerp clamps to 0 at or inside minDistance and to 1 at maxDistance, so
                    // the push is full strength up close and fades linearly to zero. Example: min
                    // 1, max 3 and distance 2 give 0.5, which is half of maxForce.
                    var lerpDistance = Mathf.InverseLerp(minDistance, maxDistnace, distance);
                    var steeringForceMul = (1 - lerpDistance) * maxForce;
                    var diff = (pos - unit.CenterPosition).ToVector2();
                    // The push points from the neighbour toward this unit. Unity normalizes a zero
                    // vector to zero, so a neighbour at the same position adds nothing.
                    steeringSum += diff.normalized * steeringForceMul;
                    count++;
                }
            }

            if (count == 0)
                return steeringSum;

            // For both passes the sum is capped by numbers.separationMaxForce, not by the maxForce
            // argument.
            return Vector2.ClampMagnitude(steeringSum, numbers.separationMaxForce);
        }

        /// <summary>
        /// Gets the steering vector needed to move away from sourrounding obstacles (not volatile terrain, only unpassable).
        /// Returns zero vector if no obstacles are close enough.
        /// </summary>
        protected Vector2 GetBlockerSteering(IMoveTask moveComponent, bool[,] blockedCells)
        {
            var worldPos = moveComponent.Unit.CenterPosition;

            var gridPos = worldPos.ToGridPosition();
            Vector2 steeringSum = Vector2.zero;
            // Each tested cell is treated as a 1x1 block.
            GridPosition blockerSize = new GridPosition(1, 1);
            var mapSize = map.Size;
            foreach (GridPosition delta in blockerTestDeltas)
            {
                //calculate every grid center around that position: if the position is blocked or outside bounds, create steering force vector
                //and add it to the steering value 
                var x = gridPos.x + delta.x;
                var y = gridPos.y + delta.y;
                // Cells outside the map push like blocked cells. Bounds are checked first, so
                // blockedCells is only indexed inside the map.
                if (x >= mapSize.x || x < 0 || y >= mapSize.y || y < 0)
                {
                    GridPosition testPos = new GridPosition(x, y);
                    steeringSum += GetSteeringAwayFromBlocker(moveComponent, testPos.ToWorldCenter(), blockerSize, worldPos);
                }
                else if (blockedCells[x, y])
                {
                    GridPosition blockedPos = new GridPosition(x, y);
                    var blockedCenter = blockedPos.ToWorldCenter();
                    steeringSum += GetSteeringAwayFromBlocker(moveComponent, blockedCenter, blockerSize, worldPos);
                }
            }

            return steeringSum;
        }

        protected Vector2 GetSteeringAwayFromBlocker(IMoveTask moveComponent, WorldPosition blockCenter, GridPosition cellSize,
            WorldPosition unitWorldPos)
        {
            var calc = new MapObjectPositionCalc(blockCenter, cellSize);
            // The distance is measured to the point GetClosestWorldPosition returns for the cell
            // area, not to the cell centre.
            WorldPosition closestPoint = calc.GetClosestWorldPosition(unitWorldPos);

            float sqrDistance = unitWorldPos.GetDistanceSquared(closestPoint);
            float sqrMaxDist = numbers.blockMaxDistance * numbers.blockMaxDistance;
            if (sqrDistance < sqrMaxDist)
            {
                float distance = Mathf.Sqrt(sqrDistance);
                // Same linear falloff as separation: full blockMaxForce at or inside
                // blockMinDistance, zero at blockMaxDistance.
                float lerpDistance = Mathf.InverseLerp(numbers.blockMinDistance, numbers.blockMaxDistance, distance);
                float steeringForceMul = (1 - lerpDistance) * numbers.blockMaxForce;
                return (unitWorldPos - closestPoint).ToVector2().normalized * steeringForceMul;
            }

            return Vector2.zero;
        }
    }
}

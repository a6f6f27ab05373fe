/*
 * Moves units over a grid of blocked tiles by steering. Each step a unit reads its wanted
 * direction from its flow field cell, adds two separation pushes from nearby units found through a
 * grid partition and a push away from blocked or off-map cells around it, then turns the sum into
 * clamped acceleration and velocity. A unit found inside a blocked or off-map cell is snapped to
 * the nearest free cell instead of moving that step. Tuning values come from a GroupMoveNumbers
 * component on a GameObject the constructor creates, and units with a positive attackCooldown are
 * skipped.
 */
using Infrastructure;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using static Infrastructure.Utils;
using static Infrastructure.ExtensionUtils;

/**
	Steering vectors are based on http://gamedevelopment.tutsplus.com/tutorials/understanding-steering-behaviors-flocking--gamedev-3444
	
	http://codereview.stackexchange.com/questions/89486/quadtree-based-boids-simulation Better Spatial Partition
*/

namespace RalsaNo
{
	public class TestWeightedFlowUnit : IHasGridPosition, IHasWorldPosition
	{
		public WorldPosition position;    // Position of the overall entity in world space.
		public Vector2 velocity;  // Current velocity of the entity component.
		public float attackCooldown;
		public float range;
		/// <summary>
		/// rangeSqr is computed once in the constructor; changing range later leaves it unchanged.
		/// </summary>
		public float rangeSqr;

		public WorldPosition WorldPosition { get => position; }
		public GridPosition GridPosition { get => position.ToGridPosition(); }

		public TestWeightedFlowUnit(WorldPosition startPos, float range)
		{
			this.position = startPos;
			this.velocity = Vector2.zero;
			this.range = range;
			rangeSqr = range * range;
		}

	}

	public class TestWeightedFlowFieldMoveSystem
	{
		private bool[,] blockedTiles;
		private GridPosition size;
		private GroupMoveNumbers numbers;
		private GridSpacePartitionManager<TestWeightedFlowUnit> pm;
		private List<TestWeightedFlowUnit> units;
		/// <summary>
		/// Per-cell direction indexed [x, y] like blockedTiles; a null or zero entry means no
		/// movement is wanted there.
		/// </summary>
		private WorldPosition[,] flowField;

		private float maxVelocity;

		/// <summary>
		/// Including the unit's own cell means a blocked cell under the unit pushes as well.
		/// </summary>
		private GridPosition[] blockerTestDeltas = new GridPosition[]
		{
			new GridPosition(-1, 0),
			new GridPosition(0, 1),
			new GridPosition(1, 0), 
			new GridPosition(0, -1),
			new GridPosition(0, 0), // just in case
		};

		public TestWeightedFlowFieldMoveSystem(bool[,] blockedTiles, List<TestWeightedFlowUnit> units, WorldPosition[,] flowField, float maxVelocity)
		{
			this.blockedTiles = blockedTiles;
			// The size comes from blockedTiles; flowField is indexed with the same cells, so it
			// needs at least these dimensions.
			this.size = new GridPosition(blockedTiles.SizeX(), blockedTiles.SizeY()); 
			this.units = units;

			this.flowField = flowField;
			this.maxVelocity = maxVelocity;

			// Each new system adds another GameObject to the scene to hold its tuning numbers.
			numbers = new GameObject("SteeringNumbers").AddComponent<GroupMoveNumbers>();

			pm = new GridSpacePartitionManager<TestWeightedFlowUnit>(size, 2, units);
		}

		public void Simulate(float deltaTime)
		{
			// A zero step returns early, which also keeps the deltaTime divisor in SimulateMove
			// from being zero.
			if (Utils.FloatEqual(deltaTime, 0.0f))
			{
				return;
			}
			foreach (TestWeightedFlowUnit unit in units)
			{
				if (unit.attackCooldown > 0)
				{
					continue;
				}
				SimulateMove(unit, deltaTime);
			}
		}

		/// <summary>
		/// Returns null when the position's cell is on the map and free; otherwise it returns a
		/// world position in the nearest free cell, searched without diagonals.
		/// </summary>
		public static WorldPosition CheckAndUnblockPosition(GridPosition size, bool[,] blockedTiles, WorldPosition worldPos)
		{
			GridPosStruct p = worldPos.ToGridPositionStruct();
			// Bounds are tested first, so the array is only indexed with in-range cells.
			if (p.IsInBounds(size) == false || blockedTiles[p.x, p.y])
			{
				return new MapSearcher(size)
					.SetAllowDiagonal(false)
					.SetValidFunc((x, y) => { return blockedTiles[x, y] == false; })
					.GetClosestValidNeighbor(p.ToGridPosition()).GetClosestWorldPosition(worldPos, true);
			}
			return null;
		}

		protected bool SimulateMove(TestWeightedFlowUnit entity, float deltaTime)
		{
			WorldPosition unblocked = CheckAndUnblockPosition(size, blockedTiles, entity.position);
			if (unblocked != null)
			{
				// The snap replaces this step's movement, and velocity is left as it was.
				entity.position = unblocked;
				return true;
			}
			
			WorldPosition startPosition = entity.position;
			GridPosStruct unitGridPosition = entity.position.ToGridPositionStruct();
			// Steering force sum
			WorldPosition flowFieldDestCpy = flowField[unitGridPosition.x, unitGridPosition.y];
			// Without a direction the unit stops completely and reports that it did not move.
			if (flowFieldDestCpy == null || flowFieldDestCpy.IsZero()) // no direction needed
			{
				entity.velocity = Vector2.zero;
				return false;
			}

			// Note: desired is only used as a term of lerping, actual could be significantly different from the desired steering force
			Vector2 flowFieldDirection = flowFieldDestCpy.ToVector2().normalized;
			// This is the velocity change needed to reach full speed along the flow; with
			// maxVelocity 2, a flow of (1,0) and a velocity of (0.5,0) it is (1.5,0).
			Vector2 wantedDirection = flowFieldDirection * maxVelocity - entity.velocity;
			// The cap |wanted| / (deltaTime * steeringForceMul) undoes the later multiplication by
			// steeringForceMul and deltaTime, so this term alone never adds more than the wanted
			// change; in the example the uncapped length is 0.75 * wantedDirectionMaxForce.
			Vector2 desiredSteering = Vector2.ClampMagnitude(wantedDirection/maxVelocity * numbers.wantedDirectionMaxForce, (wantedDirection).magnitude / (deltaTime * numbers.steeringForceMul));

			// Excludes the unit itself, which would sit at distance zero from its own position.
			IEnumerable<TestWeightedFlowUnit> neighbors = pm.GetObjectsInRange(startPosition, numbers.neighborMaxDistance)
				.Where(x => { return x != entity; });

			// Two separation bands with their own distance ranges and strengths are added
			// together.
			Vector2 sepSteering = GetSeparationSteering(entity, startPosition, neighbors, numbers.separationMinDistance, numbers.separationMaxDistance, numbers.separationMaxForce);
			Vector2 sep2Steering = GetSeparationSteering(entity, startPosition, neighbors, numbers.sep2MinDistance, numbers.sep2MaxDistance, numbers.sep2MaxForce);
					
			
			Vector2 blockSteering = GetBlockerSteering(entity, blockedTiles);





			// Sum the different steering appropriately, one vector then examined
			Vector2 steering = desiredSteering + sepSteering + sep2Steering + blockSteering;
			steering *= numbers.steeringForceMul;
			// Sums shorter than roundToZeroVelocity give no acceleration at all.
			if (steering.sqrMagnitude < numbers.roundToZeroVelocity * numbers.roundToZeroVelocity)
			{
				steering = Vector2.zero;
			}

			Vector2 accelDelta = (Vector2.ClampMagnitude(steering, numbers.maxSteeringForce) * deltaTime); // accel

			// Calculate the new velocity based on acceleration * unit time
			Vector2 newVelocity = Vector2.ClampMagnitude((entity.velocity + accelDelta), maxVelocity); // accel

			
			// Apply the new velocity to the entity.
			entity.velocity = newVelocity;

			// Advance the entity's location by applying the new velocity.
			if (entity.velocity != Vector2.zero)
			{
				AdvanceMove(entity, deltaTime);
			}

			return true;
		}

		protected void AdvanceMove(TestWeightedFlowUnit entity, float deltaTime)
		{
			WorldPosition move = WorldPosition.FromVector2(entity.velocity * deltaTime);
			WorldPosition newWorldPos = entity.position + move;
			GridPosition newGridPos = newWorldPos.ToGridPosition();
			// A move into a blocked or off-map cell is dropped whole, while the velocity is kept;
			// the partition is told only about moves that happen.
			if (newGridPos.IsInBounds(size) == false || blockedTiles[newGridPos.x, newGridPos.y])
			{
				return;
			}
			entity.position = newWorldPos;
			pm.ObjectMoved(entity);
		}

		/// <summary>
		/// The push from each neighbour falls linearly from maxForce at minDistance or closer to
		/// zero at maxDistance; with 0.5 and 1.5 and maxForce 4, a neighbour 1 away pushes with 2.
		/// The total is clamped by numbers.separationMaxForce whichever maxForce was passed.
		/// </summary>
		protected Vector2 GetSeparationSteering(TestWeightedFlowUnit entity, WorldPosition pos, IEnumerable<TestWeightedFlowUnit> neighbors, float minDistance, float maxDistnace, float maxForce)
		{
			Vector2 steer = Vector2.zero;
			float count = 0;

			// For every nearby entity in the neighbor list...
			float maxDistanceSqr = maxDistnace * maxDistnace;
			foreach (TestWeightedFlowUnit other in neighbors)
			{
				// If the distance is less than the maximum distance...
				float distanceBetweenSqr = pos.GetDistanceSquared(other.position);
				if (distanceBetweenSqr < maxDistanceSqr)
				{
					float distance = Mathf.Sqrt(distanceBetweenSqr);
					float inverseThresholdDistance = Mathf.InverseLerp(minDistance, maxDistnace, distance);
					float inverseStability = 1.0f - inverseThresholdDistance;
					float sepForce = inverseStability * maxForce;
					// Points from the neighbour to this unit; two units on the same spot give a
					// zero vector, which normalizes to zero and adds no push.
					Vector2 diffForce = (pos - other.position).ToVector2();

					// ... normalize the vector, multiply by strength and add it into steering
					steer += diffForce.normalized * sepForce;
					count++;
				}
			}

			// With no neighbour in range the zero vector is returned unclamped.
			if (count == 0)
			{
				return steer;
			}

			return Vector2.ClampMagnitude(steer, numbers.separationMaxForce);
		}

		/// <summary>
		/// Off-map cells count as blockers just like blocked tiles, and each of the five cells adds
		/// its own push.
		/// </summary>
		protected Vector2 GetBlockerSteering(TestWeightedFlowUnit entity, bool[,] blockedCells)
		{
			WorldPosition pos = entity.position;
			GridPosition gridPosition = pos.ToGridPosition();

			Vector2 steering = Vector2.zero;
			GridPosition cellSizeForMapTesting = new GridPosition(1, 1);
			foreach (GridPosition delta in blockerTestDeltas)
			{
				int x = gridPosition.x + delta.x;
				int y = gridPosition.y + delta.y;
				// Bounds are checked before blockedCells is indexed, so off-map neighbours never
				// index the array.
				if (x >= size.x || x < 0 || y >= size.y || y < 0)
				{
					// blocker (boundary)
					GridPosition blockGird = new GridPosition(x, y);
					steering += GetSteeringAwayFromBlocker(entity, blockGird.ToWorldCenter(), cellSizeForMapTesting, pos);
					continue;
				}
				else if (blockedCells[x, y])
				{
					// blocker (tile)
					GridPosition blockGird = new GridPosition(x, y);
					WorldPosition blockCenter = blockGird.ToWorldCenter();
					steering += GetSteeringAwayFromBlocker(entity, blockCenter, cellSizeForMapTesting, pos);
				}
				// else no blocker
			}

			return steering;
		}

		// at edge
		protected Vector2 GetSteeringAwayFromBlocker(TestWeightedFlowUnit entity, WorldPosition blockCenter, GridPosition cellSize, WorldPosition unitWorldPos)
		{ 
			// Distance is measured to the nearest point of the cell's 1 by 1 box, not to its
			// center, and distance holds the squared value.
			MapObjectPositionCalc calc = new MapObjectPositionCalc(blockCenter, cellSize);
			WorldPosition shapedWorldBlock = calc.GetClosestWorldPosition(unitWorldPos); 
			float distance = unitWorldPos.GetDistanceSquared(shapedWorldBlock); 
			float maxSqrDist = numbers.blockMaxDistance * numbers.blockMaxDistance;
			if (distance < maxSqrDist) 
			{
				// With blockMinDistance 0.1 and blockMaxDistance 0.5, a unit 0.3 from the box gets
				// half of blockMaxForce.
				float inverseThresholdDistance = Mathf.InverseLerp(numbers.blockMinDistance, numbers.blockMaxDistance, Mathf.Sqrt(distance));
				float inverseStability = 1.0f - inverseThresholdDistance;
				float sepForce = inverseStability * numbers.blockMaxForce;

				// ... normalize the vector, multiply by strength
				return (unitWorldPos - shapedWorldBlock).ToVector2().normalized * sepForce;
			}
			return Vector2.zero;
		}
	}
}

/*
 * Places raid spawn points on the map and spawns enemy groups from them. On first run it either
 * reads the existing raid-spawner objects or waits for the raid flow field and then places new
 * spawners by sweeping angles around the map centre, snapping each angle to the nearest reachable,
 * unblocked tile. Raids drop enemies on random tiles within a configured distance of a spawn
 * point, remove their usual AI and give each a raid AI state keyed to the first unit spawned. A
 * debug toggle draws blocked and available tile markers.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using Infrastructure;
using RalsaNo.State;
using UnityEngine;

namespace RalsaNo {
	public class RaidSpawner {
		private MapInstance map;
		private BlockedTilesManager blockManager;
		private EntityFilterType blockFilter;
		private BlockedTilesInstance _blockedTilesInstance;
		private int raidSpawnSpreadMaxDistance;
		
		/// <summary>
		/// Stays null until FirstRunInit reads existing spawners or the coroutine places new ones.
		/// </summary>
		private List<GridPosition> spawnerPositions;

		public IEnumerable<GridPosition> SpawnerPositions { get { return spawnerPositions; } }

		/// <summary>
		/// Built from the block-enemy-spawn filter on first use, then cached.
		/// </summary>
		private BlockedTilesInstance BlockedTilesInstance {
			get { return _blockedTilesInstance ?? (_blockedTilesInstance = blockManager.GetOrCreateBlockerMap(blockFilter)); }
		}

		public RaidSpawner (MapInstance map, BlockedTilesManager blockManager) {
			this.map = map;
			this.blockManager = blockManager;
			this.raidSpawnSpreadMaxDistance = GameConfig.Config.GetValue<int>("config.combat.raid-spawn-max-spread");
			blockFilter = TypesManager.GetByKeyWithNull<EntityFilterType>("block-enemy-spawn");
		}

		/// <summary>
		/// When no spawner objects exist yet, creation is deferred to a coroutine, so
		/// spawnerPositions stays null until that coroutine runs its placement loop.
		/// </summary>
		public void FirstRunInit() {
			var raidSpawners = map.ObjectsManager.GetObjectsOfType(TypesManager.GetByKeyWithNull<MapObjectType>("raid-spawner"));
			if(raidSpawners.IsEmpty()) {
				CoroutineRunner.Instance.StartCoroutine(CreateRaidSpawners());
			} else {
				spawnerPositions = raidSpawners.Select(x => x.CenterPosition.ToGridPosition()).ToList();
			}
		}
		
		/// <summary>
		/// Adjusts the enemy-count multiplier through the raid-enemy-numbers modifiers, builds a
		/// wave for the threat level and biome, then spawns it at the given point.
		/// </summary>
		public ActiveRaid.State SpawnEnemyRaid(int threatLevel, float extraValueMul, GridPosition spawnPoint) {
			extraValueMul = StatModifiersManager.Instance.ApplyModifiers(extraValueMul, null, "raid-enemy-numbers");
			var enemies = EnemySpawnUtils.GetWaveSpawnFromStrength(threatLevel, map.GenParams.biome, extraValueMul);
			return SpawnEnemyRaid(enemies, spawnPoint);
		}
		public void SpawnMiniRaid() {
			var mapThreateningRatio = GameConfig.Config.GetValue<RangeValue>("difficulty.mini-raid-map-amount-ratio");
			var distanceStrength = GameConfig.Config.GetValue<int>("difficulty.mini-raid-distance-difficulty");
			
			var enemies = EnemySpawnUtils.GetIslandSpawn(new MapEnemyChooser.Params(map.GenParams, null, distanceStrength, mapThreateningRatio));
			
			var spawnPoint = GetRandomSpawnerPosition();
			// With no spawner available, the mini raid is skipped with a warning.
			if(spawnPoint == null) {
				Debug.LogWarning("SpawnMiniRaid - Couldn't find spawner point");
				return;
			}
			
			// Candidate tiles are the unblocked cells reachable from the spawn point through
			// orthogonal steps within raid-spawn-max-spread.
			var possibleGridsMapSearcher = new MapSearcher(map.Size).SetSearchDistance(0, raidSpawnSpreadMaxDistance)
				.SetAllowDiagonal(false)
				.SetValidFunc((x, y) => !BlockedTilesInstance.blockedTiles[x, y]);
			var possibleGrids = possibleGridsMapSearcher.GetConnectedNeighbors(new[] { spawnPoint });
			
			var spawnedUnits = new HashSet<Unit>();
			Unit firstUnit = null;
			
			// Returns null when no candidate tile exists; otherwise it picks uniformly at random,
			// so the same tile may be returned more than once.
			Func<GridPosition> getGridFunc = () => {
				return possibleGrids.Count == 0 ? null : possibleGrids[UnityEngine.Random.Range(0, possibleGrids.Count)];
			};

			// The first unit spawned becomes the group's anchor: every unit, that one included,
			// loses its AI components and gets a raid AI state holding the anchor's entity id.
			Action<Unit, GridPosition> onSpawn = (spawn, grid) => {
				if(firstUnit == null) {
					firstUnit = spawn;
				}
				spawn.GetComponentsOfType<UnitComponentAiBase>().ToArray().Iterate(x => spawn.RemoveComponent(x.ThisComponent));
				spawn.AddComponent(new UnitComponentRaidAiState(firstUnit.EntityId));
				spawnedUnits.Add(spawn);
			};
			EnemySpawnUtils.SpawnSet(enemies, map, getGridFunc, onSpawn);
			CheckArmoredEnemiesTutorial(enemies);
		}
		
		public ActiveRaid.State SpawnEnemyRaid(EnemySpawnSetInstance enemies, GridPosition spawnPoint) {
			// Uses the same tile search and spawn callbacks as SpawnMiniRaid, but also returns a
			// raid state built from the spawn point and the units spawned.
			var possibleGridsMapSearcher = new MapSearcher(map.Size).SetSearchDistance(0, raidSpawnSpreadMaxDistance)
				.SetAllowDiagonal(false)
				.SetValidFunc((x, y) => !BlockedTilesInstance.blockedTiles[x, y]);
			var possibleGrids = possibleGridsMapSearcher.GetConnectedNeighbors(new[] { spawnPoint });
			
			var spawnedUnits = new HashSet<Unit>();
			Unit firstUnit = null;
			
			Func<GridPosition> getGridFunc = () => {
				return possibleGrids.Count == 0 ? null : possibleGrids[UnityEngine.Random.Range(0, possibleGrids.Count)];
			};

			Action<Unit, GridPosition> onSpawn = (spawn, grid) => {
				if(firstUnit == null) {
					firstUnit = spawn;
				}
				spawn.GetComponentsOfType<UnitComponentAiBase>().ToArray().Iterate(x => spawn.RemoveComponent(x.ThisComponent));
				spawn.AddComponent(new UnitComponentRaidAiState(firstUnit.EntityId));
				spawnedUnits.Add(spawn);
			};
			EnemySpawnUtils.SpawnSet(enemies, map, getGridFunc, onSpawn);
			CheckArmoredEnemiesTutorial(enemies);
			
			return ActiveRaid.CreateState(spawnPoint, spawnedUnits);
		}

		public GridPosition GetRandomSpawnerPosition() {
			if(spawnerPositions == null || spawnerPositions.Count == 0)
				return null;
			
			return spawnerPositions[UnityEngine.Random.Range(0, spawnerPositions.Count)];
		}

		/// <summary>
		/// Without an origin, a random edge tile is used; the result is the closest tile to the
		/// origin that is unblocked and has a flow-field entry.
		/// </summary>
		public GridPosition GetRandomEdgePotentialSpawnPoint(GridPosition originPoint = null) {
			originPoint ??= MapUtils.GetRandomEdgeTile(map.Size);
			var ff = map.RaidAiSystem.NormalRaidFlowFieldSystem.FlowField;
			
			var potentialGrids = new MapSearcher(map.Size).SetAllowDiagonal(false)
				.SetValidFunc((x, y) => !BlockedTilesInstance.blockedTiles[x, y] && ff[x, y] != null);

			var spawnPoint = potentialGrids.GetClosestValidNeighbor(originPoint);
			return spawnPoint;
		}

		private Transform spawnPosDisplay;

		public void TogglePossibleSpawnPointDisplay() {
			if (spawnPosDisplay == null)
				ShowPossibleSpawnPositions();
			else
				RemoveSpawnPositionsDisplay();
		}

		/// <summary>
		/// Any enemy type whose attackable config carries the armored tag activates the
		/// armored-enemies tutorial.
		/// </summary>
		private void CheckArmoredEnemiesTutorial (EnemySpawnSetInstance enemies) {
			foreach(var enemy in enemies.Entries.Keys) {
				var attackableData = enemy.GetComponentConfigOfType<MapEntityComponentAttackable>() as MapEntityComponentAttackable.ComponentConfigData;
				if(attackableData != null && attackableData.targetTypeTags.Contains("armored")) {
					GameUtils.ActivateTutorial("armored-enemies");
				}
			}
		}

		/// <summary>
		/// Projects each border cell onto its nearest valid spawn tile, and the HashSet merges
		/// border cells that land on the same tile. The row loop covers the corners, so the column
		/// loop runs from 1 to yMax - 1; a 5 by 5 map gives 10 + 6 = 16 border cells.
		/// </summary>
		private HashSet<GridPosition> GetAllPossibleSpawnPoints() {
			var possibleSpawns = new HashSet<GridPosition>();
			
			void AddOne(int x, int y) {
				var spawnPoint = GetRandomEdgePotentialSpawnPoint(new GridPosition(x, y));
				if(spawnPoint != null)
					possibleSpawns.Add(spawnPoint);
			}

			var yMax = map.Size.y - 1;
			var xMax = map.Size.x - 1;
			
			for (int i = 0; i <= xMax; i++) {
				AddOne(i, 0);
				AddOne(i, yMax);
			}
			
			for (int i = 1; i < yMax; i++) {
				AddOne(0, i);
				AddOne(xMax, i);
			}
			
			return possibleSpawns;
		}

		private void RemoveSpawnPositionsDisplay() {
			if (spawnPosDisplay != null) {
				GameObject.Destroy(spawnPosDisplay.gameObject);
				spawnPosDisplay = null;
			}
		}

		/// <summary>
		/// Draws one marker per map cell, chosen by the block-enemy filter, all under a single root
		/// so that RemoveSpawnPositionsDisplay can destroy them together.
		/// </summary>
		private void ShowPossibleSpawnPositions () {
			if (spawnPosDisplay == null) {
				spawnPosDisplay = new GameObject("SpawnPositions").transform;
				spawnPosDisplay.position = Vector3.zero;
				spawnPosDisplay.localScale = Vector3.one;
				spawnPosDisplay.eulerAngles = Vector3.zero;
			}

			var pos = InputManager.Instance.GetMapMousePosition().ToGridPosition();

			var availablePrefab = ResourceLoader<GameObject>.GetResource("Prefabs/Markers", "TileHighlightAvailablePrefab", false);
			var blockedPrefab = ResourceLoader<GameObject>.GetResource("Prefabs/Markers", "TileHighlightBlockedPrefab", false);
			// Uses a separate "block-enemy" filter for the display; the shared field read by
			// BlockedTilesInstance is left as set in the constructor.
			var displayFilter = TypesManager.GetByKeyWithNull<EntityFilterType>("block-enemy");
			var blockedMap = map.BlockedTilesManager.GetOrCreateBlockerMap(displayFilter).blockedTiles;
			var flowField = map.RaidAiSystem.NormalRaidFlowFieldSystem.FlowField;
			for (int i = 0; i < map.Size.x; i++) {
				for (int j = 0; j < map.Size.y; j++) {
					var grid = new GridPosition(i, j);

					bool blocked = blockedMap[i, j];
						
					Utils.InstantiateChild(blocked ? blockedPrefab : availablePrefab, spawnPosDisplay).transform.position = grid.ToWorldCenter().ToVector3(0.75f);
				}
			}
		}
		
		/// <summary>
		/// Waits frame by frame until the flow field exists, because spawn points are validated
		/// against it, then places the biome's spawner count, with a minimum of one.
		/// </summary>
		protected IEnumerator CreateRaidSpawners() {
			//We have to wait for the flow field to be generated before we can spawn those things :(
			while(map?.RaidAiSystem?.NormalRaidFlowFieldSystem?.FlowField == null) {
				yield return null;
			}
			var count = Mathf.Max(1, map.GenParams.biome.RaidSpawnerCount.GetRandomInt());
			var angleSpacing = 360f / count;
			// Each step moves the angle by 75% to 125% of the even spacing; with 4 spawners the
			// spacing is 90, so each step is 67.5 to 112.5 degrees.
			var angleAdditionRange = new RangeValue(angleSpacing * 0.75f, angleSpacing * 1.25f);
			var spawnerType = TypesManager.GetByKeyWithNull<MapObjectType>("raid-spawner");

			spawnerPositions = new List<GridPosition>();
			var angle = UnityEngine.Random.Range(0f, 360f);
			for (int i = 0; i < count; i++) {
				var spawnPoint = GetSpawnPointFromAngle(angle);
				// An angle with no valid tile is skipped but still advances the sweep, so fewer
				// spawners than count may be placed.
				if(spawnPoint == null) {
					angle += angleAdditionRange.GetRandomFloat();
					continue;
				}
				
				spawnerPositions.Add(spawnPoint);
				var spawnerObject = spawnerType.CreateObjectState(spawnPoint.ToWorldCenter());
				map.AddMapObject(spawnerObject);
				angle += angleAdditionRange.GetRandomFloat();
			}

			if(spawnerPositions != null && spawnerPositions.Count > 0){
				yield break;
			}

			Utils.LogException("Can't create spawners, didn't find suitable positions");
		}

		public GridPosition GetSpawnPointFromAngle(float angle) {
			var egdePosition = GetEdgePointFromAngle(angle);
			var potentialSpawnPoint = GetRandomEdgePotentialSpawnPoint(egdePosition);
			return potentialSpawnPoint;
		}
		
		/// <summary>
		/// Casts a ray from the map centre at the given angle about the vertical axis and returns
		/// the clamped grid cell where it meets the border. It computes hits on the vertical edges
		/// (x = ±half width) and the horizontal edges (y = ±half height), keeping the vertical-edge
		/// hit when its y lies within the map.
		/// </summary>
		protected GridPosition GetEdgePointFromAngle(float angle) {
			// Angle 0 points along +z, which becomes +y in the grid plane; 90 points along +x.
			var direction = (Quaternion.AngleAxis(angle, Vector3.up) * Vector3.forward);
			var target = new Vector2(direction.x, direction.z);
			var halfSize = map.Size / 2;

			// Adds half the size to convert centre-relative coordinates to grid coordinates, then
			// clamps, since a ray can land at index Size, one past the last cell.
			GridPosition GetGridPosition(Vector2 result) => new GridPosition(Mathf.Clamp(Mathf.RoundToInt(result.x + halfSize.x), 0, map.Size.x - 1),
				Mathf.Clamp(Mathf.RoundToInt(result.y + halfSize.y), 0, map.Size.y - 1));
			
			float xVal = target.x > 0f ? halfSize.x : -halfSize.x;
			float yVal = target.y > 0f ? halfSize.y : -halfSize.y;
			
			// Example on a 10 by 10 map at angle 90: target is (1, 0) and halfSize is (5, 5), so
			// valAtXEdge is (5, 0), which is inside the y range; the cell (10, 5) clamps to (9,
			// 5).
			var valAtXEdge = new Vector2(xVal, (xVal / target.x) * target.y);
			var valAtYEdge = new Vector2((yVal / target.y) * target.x, yVal);

			if(valAtXEdge.y <= halfSize.y && valAtXEdge.y >= -halfSize.y) {
				return GetGridPosition(valAtXEdge);
			} else {
				return GetGridPosition(valAtYEdge);
			}
		}
	}
}

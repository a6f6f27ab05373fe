/*
 * Divides the map into a grid of city quads centred on a configured tile, assigns every tile
 * inside the grid's rectangles to one quad, and tracks which quads the city owns. The persisted
 * State holds the tile-to-quad table, the owned flags and the expansion counters. The constructor
 * builds the rectangles and generates the tile table only when the state has none, then derives
 * the quad-to-tile sets and the owned set from that table. Quads are addressed by signed
 * coordinates around the centre quad (0,0), shifted by centerQuadIndex for array access.
 * AddCityQuadrant places city tiles over a quad and updates ownership, while
 * GetPossibleExpansionQuads and GetExpansionCosts read the same counters to offer and price the
 * next expansion.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Infrastructure;
using UnityEngine;

namespace RalsaNo {
	public class CityQuadManager {
		[Serializable]
		public class State {
			public GridPosition center;
			public GridPosition quadSize;
			/// <summary>
			/// Number of quads on each side of the centre quad; the grid is 2 * quadHalfCount + 1
			/// quads wide on each axis.
			/// </summary>
			public GridPosition quadHalfCount;
			/// <summary>
			/// Indexed by tile; holds the signed coordinates of the quad that owns the tile, or
			/// null for tiles outside every quad rectangle.
			/// </summary>
			public GridPosition[,] tileToQuad;
			/// <summary>
			/// Indexed by quad coordinates plus centerQuadIndex; this is the saved copy of
			/// ownership that the ownedQuads set mirrors.
			/// </summary>
			public bool[,] ownedQuads;
			/// <summary>
			/// Counts expansions; it selects the distance tier and the achievement key.
			/// </summary>
			public int expandedAmount;
			/// <summary>
			/// Counts purchased quads; it is the count the expansion price is computed from.
			/// </summary>
			public int purchasedQuadCount;
		}
		protected State state;

		/// <summary>
		/// The undistorted rectangle of a quad before noise moves its edge tiles, with inclusive
		/// corners and signed quad coordinates.
		/// </summary>
		protected class OrigQuad {
			public GridPosition botLeft;
			public GridPosition topRight;
			public GridPosition coords;
		}

		public IEnumerable<WorldPosition> OwnedQuadCenters { get { return ownedQuads.Select(x => GetQuadCenter(x.x, x.y)); } }
		public int OwnedQuadsCount { get { return ownedQuads.Count; } }
		public int ExpandedAmout { get { return state.expandedAmount; } }

		protected WorldPosition centerWorld;
		/// <summary>
		/// Reverse of state.tileToQuad, rebuilt on every construction rather than saved.
		/// </summary>
		protected HashSet<GridPosition>[,] quadToTiles;
		protected OrigQuad[,] origQuads;
		protected GridPosition quadCount;
		protected GridPosition centerQuadIndex;
		/// <summary>
		/// Mirror of the true entries in state.ownedQuads; SetOwnedQuad keeps the two in step.
		/// </summary>
		protected HashSet<GridPosition> ownedQuads;
		/// <summary>
		/// Inclusive corners of the centre quad's rectangle; every other rectangle is offset from
		/// centerMin.
		/// </summary>
		protected GridPosition centerMin;
		protected GridPosition centerMax;
		protected RangeDefintions<ConfigEntity> expansionCosts;

		public static State GenerateState(GridPosition center, GridPosition quadSize, GridPosition quadHalfCount) {
			return new State {
				center = center,
				quadSize = quadSize,
				quadHalfCount = quadHalfCount
			};
		}

		public CityQuadManager(State state, MapInstance map) {
			this.state = state;
			// Example: quadHalfCount (2,3) gives a 5 x 7 grid and centre index (2,3), so quad
			// (-2,-3) is stored at [0,0].
			quadCount = new GridPosition(state.quadHalfCount.x * 2 + 1, state.quadHalfCount.y * 2 + 1);
			centerQuadIndex = state.quadHalfCount;
			quadToTiles = new HashSet<GridPosition>[quadCount.x, quadCount.y];
			origQuads = new OrigQuad[quadCount.x, quadCount.y];
			// Integer halving: a centre of (50,50) with quadSize (10,10) gives centerMin (45,45)
			// and centerMax (54,54).
			centerMin = new GridPosition(state.center.x - state.quadSize.x / 2, state.center.y - state.quadSize.y / 2);
			centerMax = centerMin + state.quadSize - GridPosition.One;
			centerWorld = centerMin.ToWorldPosition() + (WorldPosition)state.quadSize.ToWorldPosition() / 2f;

			for (int ix = -state.quadHalfCount.x; ix <= state.quadHalfCount.x; ix++) {
				for (int iy = -state.quadHalfCount.y; iy <= state.quadHalfCount.y; iy++) {
					GridPosition coords = new GridPosition(ix, iy);
					quadToTiles[ix + centerQuadIndex.x, iy + centerQuadIndex.y] = new HashSet<GridPosition>();
					// Rectangles tile outward from the centre quad without gaps or overlap; with
					// the numbers above, quad (-1,0) spans x 35 to 44.
					GridPosition botLeft = new GridPosition(centerMin.x + ix * state.quadSize.x, centerMin.y + iy * state.quadSize.y);
					GridPosition topRight = botLeft + state.quadSize - GridPosition.One;
					origQuads[ix + centerQuadIndex.x, iy + centerQuadIndex.y] = new OrigQuad {
						botLeft = botLeft,
						topRight = topRight,
						coords = coords
					};
				}
			}

			// Only a state without a tile table is generated here, so a loaded state keeps both
			// its layout and its ownership flags.
			if (state.tileToQuad == null) {
				GenerateQuadTiles(map.Size);
				state.ownedQuads = new bool[state.tileToQuad.SizeX(), state.tileToQuad.SizeY()];
			}


			for (int ix = 0; ix < map.Size.x; ix++) {
				for (int iy = 0; iy < map.Size.y; iy++) {
					GridPosition quad = state.tileToQuad[ix, iy];
					// Tiles outside all rectangles have no quad and stay out of every set.
					if (quad == null) {
						continue;
					}
					quadToTiles[quad.x + centerQuadIndex.x, quad.y + centerQuadIndex.y].Add(new GridPosition(ix, iy));
				}
			}

			ownedQuads = new HashSet<GridPosition>();
			for (int ix = -state.quadHalfCount.x; ix <= state.quadHalfCount.x; ix++) {
				for (int iy = -state.quadHalfCount.y; iy <= state.quadHalfCount.y; iy++) {
					if (IsOwnedQuad(ix, iy)) {
						ownedQuads.Add(new GridPosition(ix, iy));
					}
				}
			}

			// Tiers are looked up by a counter: expandedAmount for reach, purchasedQuadCount for
			// price.
			expansionCosts = new RangeDefintions<ConfigEntity>(GameConfig.Config.GetChild("city.expansion-costs.tiers"));
		}


		/// <summary>
		/// Returns null for coordinates outside the grid, so callers must pass valid quads.
		/// </summary>
		public IEnumerable<GridPosition> GetTilesInQuad(int quadX, int quadY) {
			if (quadX < -state.quadHalfCount.x || quadX > state.quadHalfCount.x || quadY < -state.quadHalfCount.y || quadY > state.quadHalfCount.y) {
				return null;
			}
			return quadToTiles[quadX + centerQuadIndex.x, quadY + centerQuadIndex.y];
		}

		/// <summary>
		/// Scans a square of half-width distance around the source and keeps quads inside the grid
		/// whose Manhattan offset is at most steps; the source itself is included. With distance 1
		/// and steps 1 this yields the source and its four edge neighbours, since diagonals have
		/// offset 2.
		/// </summary>
		public IEnumerable<GridPosition> GetQuadsWithDistance(int sourceQuadX, int sourceQuadY, int distance, int steps) {
			List<GridPosition> positions = new List<GridPosition>();
			for (int x = -distance; x <= distance; x++) {
				for (int y = -distance; y <= distance; y++) {
					int quadX = sourceQuadX + x;
					int quadY = sourceQuadY + y;
					if (Mathf.Abs(quadX) <= state.quadHalfCount.x && Mathf.Abs(quadY) <= state.quadHalfCount.y && Mathf.Abs(x) + Mathf.Abs(y) <= steps) {
						positions.Add(new GridPosition(quadX, quadY));
					}
				}
			}

			return positions;
		}

		public WorldPosition GetQuadCenter(int quadX, int quadY) {
			// Quad centres are spaced one quadSize apart from centerWorld, the world centre of
			// quad (0,0).
			return centerWorld + new WorldPosition(quadX * state.quadSize.x, quadY * state.quadSize.y);
		}

		/// <summary>
		/// Turns every tile of an unowned quad into a city tile and marks the quad owned; for an
		/// already owned quad it does nothing. expanded and purchased only decide which counters
		/// advance.
		/// </summary>
		public void AddCityQuadrant(MapInstance map, GridPosition quad, bool expanded = false, bool purchased = false) {
			if (state.ownedQuads[quad.x + centerQuadIndex.x, quad.y + centerQuadIndex.y]) {
				return;
			}
			MapObjectType cityTileType = TypesManager.GetByKeyWithNull<MapObjectType>("citytile");
			HashSet<MapObject> rebuildBlockAround = new HashSet<MapObject>();
			foreach (GridPosition tile in GetTilesInQuad(quad.x, quad.y)) {
				// Tiles already carrying a city tile are left untouched, so a partly built quad is
				// only filled in.
				bool alreadyHasCityTile = !map.ObjectsManager.GetObjectsInTile(tile).Where(x => x.Type == cityTileType).IsEmpty();
				if (alreadyHasCityTile) {
					continue;
				}

				HashSet<MapObject> objToDestroy = new HashSet<MapObject>();
				foreach (MapObject mapObject in map.ObjectsManager.GetObjectsInTile(tile)) {
					IEnumerable<MapObjectComponentDestroyOnBuild> components = mapObject.Type.TypeComponents.GetComponentsOfType<MapObjectComponentDestroyOnBuild>();
					if (!components.IsEmpty()) {
						objToDestroy.Add(mapObject);
					} else if ((mapObject.Type.TypeComponents.GetComponentOfType<MapObjTypeComponentBlockAround>() as IHasTags)?.HasTag("block-obj") ?? false) {
						rebuildBlockAround.Add(mapObject);
					}
				}

				foreach (MapObject o in objToDestroy) {
					map.ObjectsManager.RemoveObject(o);
				}

				int variant = RandomGenerator.StaticInt(0, 4);
				map.AddMapObject(cityTileType.CreateObjectState(tile.ToWorldCenter(), variant));
				// Sent once for each tile that receives a city tile.
				PubsubManager.Instance.DispatchBalanceDirty();
			}

			SetOwnedQuad(quad.x, quad.y, true);

			if (expanded) {
				state.expandedAmount++;
				// The key is built from the new count, e.g. the third expansion reads
				// city.expansion-achievements.3; an empty value means no achievement.
				string expandAchievement = GameConfig.Config.GetValueOrDefault<string>("city.expansion-achievements." + state.expandedAmount);
				if (!string.IsNullOrEmpty(expandAchievement)) {
					SystemsManager.Instance.AchievementsManager.SetAchievement(expandAchievement);
				}
			}
			if (purchased) {
				state.purchasedQuadCount++;
			}

			foreach (MapObject building in rebuildBlockAround) {
				// Objects no longer found on the map by id are not redisplayed.
				if (map.ObjectsManager.GetObjectById(building.EntityId) != null) {
					MapScript.DisplayedMapInstance.ReDisplayObject(building);
				}
			}
		}

		public GridPosition GetTileQuadrant(int x, int y) {
			// Null for tiles outside every quad.
			return state.tileToQuad[x, y];
		}

		public void SetOwnedQuad(int quadX, int quadY, bool owned) {
			state.ownedQuads[quadX + centerQuadIndex.x, quadY + centerQuadIndex.y] = owned;
			if (owned) {
				ownedQuads.Add(new GridPosition(quadX, quadY));
			} else {
				ownedQuads.Remove(new GridPosition(quadX, quadY));
			}
		}

		public bool IsOwnedQuad(int quadX, int quadY) {
			return state.ownedQuads[quadX + centerQuadIndex.x, quadY + centerQuadIndex.y];
		}

		/// <summary>
		/// Lists unowned quads that share an edge with an owned quad and lie within the current
		/// tier's max-distance (default 999) along each axis. Example: with only (0,0) owned, the
		/// result is (1,0), (-1,0), (0,1) and (0,-1).
		/// </summary>
		public HashSet<GridPosition> GetPossibleExpansionQuads() {
			HashSet<GridPosition> possibleQuads = new HashSet<GridPosition>();
			int maxDistance = expansionCosts.GetValue(state.expandedAmount).GetValueOrDefault("max-distance", 999);
			int halfXCount = Mathf.Min(state.quadHalfCount.x, maxDistance);
			int halfYCount = Mathf.Min(state.quadHalfCount.y, maxDistance);

			for (int ix = -halfXCount; ix <= halfXCount; ix++) {
				for (int iy = -halfYCount; iy <= halfYCount; iy++) {
					if (state.ownedQuads[ix + centerQuadIndex.x, iy + centerQuadIndex.y]) { //already owned
						continue;
					}

					IEnumerable<GridPosition> surroundingChecks = GetQuadsWithDistance(ix, iy, 1, 1);
					foreach (GridPosition t in surroundingChecks) {
						if (state.ownedQuads[t.x + centerQuadIndex.x, t.y + centerQuadIndex.y]) {
							possibleQuads.Add(new GridPosition(ix, iy));
							break;
						}
					}
				}
			}
			return possibleQuads;
		}

		/// <summary>
		/// The price is taken from how many quads have been bought so far.
		/// </summary>
		public Inventory GetExpansionCosts(GridPosition quad) {
			GetDistanceFromCenter(quad, out int distance, out int steps);
			return GetExpansionCosts(state.purchasedQuadCount);
		}

		/// <summary>
		/// Scales the tier's base costs by growth-val raised to the count above the tier's
		/// count-start, then by build-cost modifiers for city tiles, with a floor of 0.3. Example:
		/// growth-val 1.5, count-start 2 and a count of 4 give 1.5^2 = 2.25 before modifiers.
		/// </summary>
		public Inventory GetExpansionCosts(int quadCount) {
			ConfigEntity expansionCostsConfig = expansionCosts.GetValue(quadCount);
			Inventory costs = GameUtils.ParseInventory(expansionCostsConfig, ConfigConstants.PropertyCosts);
			int index = quadCount;
			index -= expansionCostsConfig.GetValueOrDefault("count-start", 0);
			float multiplier = Mathf.Pow(expansionCostsConfig.GetValue<float>("growth-val"), index);

			MapObjectType type = TypesManager.GetByKeyWithNull<MapObjectType>(ConfigConstants.ObjectCityTile);
			// Without a StatModifiersManager instance the growth multiplier is used unmodified.
			multiplier = Mathf.Max(0.3f, StatModifiersManager.Instance == null ? multiplier : StatModifiersManager.Instance.ApplyModifiers(multiplier, null, "build-costs", type.ModifierSpecifiers));

			costs.Multiply(multiplier);

			return costs;
		}

		/// <summary>
		/// Draws candidate expansion quads at random through GetMultiNonRecurringRandom with amount
		/// and returns the union of their tiles.
		/// </summary>
		public IEnumerable<GridPosition> GetExpansionTilesToKeepFree(int amount) {
			HashSet<GridPosition> tilesToKeep = new HashSet<GridPosition>();
			foreach (GridPosition quad in Utils.GetMultiNonRecurringRandom(GetPossibleExpansionQuads(), amount)) {
				foreach (GridPosition tile in GetTilesInQuad(quad.x, quad.y)) {
					tilesToKeep.Add(tile);
				}
			}

			return tilesToKeep;
		}

		/// <summary>
		/// Builds four normalised noise maps, one per parity pair of quad coordinates, so quads
		/// sharing an edge always sample different maps. It then assigns each tile of each original
		/// rectangle once, since rectangles do not overlap.
		/// </summary>
		protected void GenerateQuadTiles(GridPosition mapSize) {
			state.tileToQuad = new GridPosition[mapSize.x, mapSize.y];

			PerlinContainer[,] perlinMaps = new PerlinContainer[2, 2];

			for (int i = 0; i < 2; i++) {
				for (int j = 0; j < 2; j++) {
					perlinMaps[i, j] = new PerlinContainer {
						map = PerlinGenerator.GeneratePerlinMap(mapSize.x, mapSize.y, 9f)
					};
					perlinMaps[i, j].map = PerlinGenerator.NormalizeMap(mapSize.x, mapSize.y, perlinMaps[i, j].map);
				}
			}

			for (int ix = 0; ix < quadCount.x; ix++) {
				for (int iy = 0; iy < quadCount.y; iy++) {
					OrigQuad quad = origQuads[ix, iy];
					for (int tx = quad.botLeft.x; tx <= quad.topRight.x; tx++) {
						for (int ty = quad.botLeft.y; ty <= quad.topRight.y; ty++) {
							CalcAndDesignateTile(tx, ty, quad, perlinMaps);
						}
					}
				}
			}
		}

		/// <summary>
		/// Lists the quads that may claim the tile: only its own quad for interior tiles, plus the
		/// neighbour across each rectangle edge it sits on and the diagonal neighbour at corners.
		/// Order matters because earlier entries are tested first: upper row right to left, then
		/// right, own, left, then lower row right to left. Edges on the grid border get no
		/// neighbours.
		/// </summary>
		protected void CalcAndDesignateTile(int x, int y, OrigQuad quad, PerlinContainer[,] perlinMaps) {
			List<OrigQuad> competingQuads = new List<OrigQuad>();

			int quadX = quad.coords.x + centerQuadIndex.x;
			int quadY = quad.coords.y + centerQuadIndex.y;

			bool left = x == quad.botLeft.x && quadX > 0;
			bool right = x == quad.topRight.x && quadX < quadCount.x - 1;
			bool down = y == quad.botLeft.y && quadY > 0;

			if (y == quad.topRight.y && quadY < quadCount.y - 1) {
				if (right) {
					competingQuads.Add(origQuads[quadX + 1, quadY + 1]);
				}

				competingQuads.Add(origQuads[quadX, quadY + 1]);

				if (left) {
					competingQuads.Add(origQuads[quadX - 1, quadY + 1]);
				}
			}

			if (right) {
				competingQuads.Add(origQuads[quadX + 1, quadY]);
			}

			competingQuads.Add(quad);

			if (left) {
				competingQuads.Add(origQuads[quadX - 1, quadY]);
			}

			if (down) {
				if (right) {
					competingQuads.Add(origQuads[quadX + 1, quadY - 1]);
				}

				competingQuads.Add(origQuads[quadX, quadY - 1]);

				if (left) {
					competingQuads.Add(origQuads[quadX - 1, quadY - 1]);
				}
			}

			CalcAndDesignateTile(x, y, quad, competingQuads, perlinMaps);
		}

		/// <summary>
		/// Gives the tile to the first candidate whose noise plus a bias reaches 0.5; the own quad
		/// gets +0.14 and neighbours -0.14, so the own quad wins from noise 0.36 and a neighbour
		/// from 0.64. If none passes, the last candidate wins. An interior tile thus always stays
		/// home, while a bottom-edge tile listing [own, below] goes below whenever its own noise is
		/// under 0.36.
		/// </summary>
		protected void CalcAndDesignateTile(int x, int y, OrigQuad origQuad, List<OrigQuad> competingQuads, PerlinContainer[,] perlinMaps) {
			OrigQuad defaultWinner = null;
			foreach (OrigQuad quad in competingQuads) {
				if (perlinMaps[Mathf.Abs(quad.coords.x) % 2, Mathf.Abs(quad.coords.y) % 2].map[x, y] + (quad.coords == origQuad.coords ? 0.14f : -0.14f) >= 0.5f) {
					DesignateTileToQuad(x, y, quad);
					return;
				}
				defaultWinner = quad;
			}

			DesignateTileToQuad(x, y, defaultWinner);
		}

		protected void DesignateTileToQuad(int x, int y, OrigQuad quadToDesignate) {
			state.tileToQuad[x, y] = quadToDesignate.coords;
		}

		/// <summary>
		/// Example: quad (2,-3) gives distance 3 (largest axis) and steps 5 (sum of axes).
		/// </summary>
		protected void GetDistanceFromCenter(GridPosition quad, out int distance, out int steps) {
			int qx = Mathf.Abs(quad.x);
			int qy = Mathf.Abs(quad.y);
			distance = Mathf.Max(qx, qy);
			steps = qx + qy;
		}

		protected class PerlinContainer {
			public float[,] map;
		}
	}
}

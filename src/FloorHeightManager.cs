/*
 * Keeps per-tile floor heights and extra heights, filled and cleared by handlers registered with
 * the map's object manager. Floor components set the base height on their tiles, and type
 * components with additional height set the extra amount on every tile of their object; lookups
 * return the base alone or with the extra.
 */
using System.Collections.Generic;
using Infrastructure;

namespace RalsaNo {
	public class FloorHeightManager {
		public Dictionary<GridPosition, float> heights = new Dictionary<GridPosition, float>();
		public Dictionary<GridPosition, float> additionalHeights = new Dictionary<GridPosition, float>();

		public FloorHeightManager(MapInstance map) {
			map.ObjectsManager.RegisterComponentHandler<MapObjectComponentFloor>(AddFloor, RemoveFloor);
			map.ObjectsManager.RegisterTypeComponentHandler<MapObjTypeComponentAdditionalHeight>(AddFloor, RemoveFloor);
		}

		public float GetHeight(GridPosition pos) {
			// Tiles without an entry return GetOrDefault's default.
			return heights.GetOrDefault(pos);
		}

		public float GetHeightWithExtras(GridPosition pos) {
			return heights.GetOrDefault(pos) + additionalHeights.GetOrDefault(pos);
		}

		void AddFloor(MapObjectComponentFloor floor) {
			foreach (GridPosition pos in floor.GridPositions) {
				// A later floor on the same tile overwrites the earlier value, and removing either
				// floor drops the tile's entry.
				heights[pos] = floor.FloorHeight;
			}
		}

		void RemoveFloor(MapObjectComponentFloor floor) {
			foreach (GridPosition pos in floor.GridPositions) {
				heights.Remove(pos);
			}
		}

		void AddFloor(MapObject obj, MapObjTypeComponentAdditionalHeight additionalHeight) {
			foreach (GridPosition pos in obj.Positions) {
				additionalHeights[pos] = additionalHeight.ExtraHeight;
			}
		}

		void RemoveFloor(MapObject obj, MapObjTypeComponentAdditionalHeight additionalHeight) {
			foreach (GridPosition pos in obj.Positions) {
				additionalHeights.Remove(pos);
			}
		}
	}
}

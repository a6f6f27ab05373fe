/*
 * Manages enemy markers on the minimap. Upcoming spawn markers are prefab instances kept one per
 * grid position and moved to that cell's world centre on every Simulate call. Units of raids that
 * have arrived are handed to an ActiveRaidIndicatorManager, which Simulate ticks afterwards.
 */
using System.Collections.Generic;
using Infrastructure;
using UnityEngine;

namespace RalsaNo
{
    public class RaidMarkerManager
    {
        private ActiveRaidIndicatorManager activeRaidIndicators;
        public bool HasUpcomingMarkers { get { return upcomingSpawnMarkers.Count > 0; } }

        private Dictionary<GridPosition, GameObject> upcomingSpawnMarkers = new Dictionary<GridPosition, GameObject>();

        public RaidMarkerManager(MapInstance map)
        {
            activeRaidIndicators = new ActiveRaidIndicatorManager(map);
        }

        public void CreateActiveRaidMarker(ActiveRaid activeRaid)
        {
            // Each unit of the raid is registered separately with the indicator manager.
            foreach (Unit unit in activeRaid.Units)
            {
                activeRaidIndicators.AddUnit(unit);
            }
        }

        public void Simulate(float deltaTime, float unscaledTime)
        {
            UpdateUpcomingMarkers();
            activeRaidIndicators.Simulate(deltaTime, unscaledTime);
        }

        public void UpdateUpcomingMarkers()
        {
            foreach (KeyValuePair<GridPosition, GameObject> spawnMarker in upcomingSpawnMarkers)
            {
                GameObject markerObject = spawnMarker.Value;
                GridPosition spawnGrid = spawnMarker.Key;
                MinimapPanelScript.Instance.IconManager.AddOrUpdateObjectToMinimap(markerObject.transform as RectTransform, spawnGrid.ToWorldCenter(), 0.05f);
            }
        }

        public void AddUpcomingMarker(GridPosition plannedPos)
        {
            // A position that is already marked is ignored, so repeated calls never create a
            // second marker object for it.
            if (upcomingSpawnMarkers.ContainsKey(plannedPos))
            {
                return;
            }

            upcomingSpawnMarkers[plannedPos] = CreateMinimapMarker(plannedPos);
        }

        public void RemoveUpcomingMarker(GridPosition plannedPos)
        {
            if (upcomingSpawnMarkers.ContainsKey(plannedPos))
            {
                // The marker is destroyed before its key is removed; removing the key alone would
                // leave the marker object in the scene.
                Object.Destroy(upcomingSpawnMarkers[plannedPos]);
                upcomingSpawnMarkers.Remove(plannedPos);
            }
        }

        public void ClearUpcomingMarkers()
        {
            foreach (GameObject spawnMarker in upcomingSpawnMarkers.Values)
            {
                Object.Destroy(spawnMarker);
            }

            // Every marker is destroyed first, because clearing the dictionary alone would leave
            // them on screen.
            upcomingSpawnMarkers.Clear();
        }

        private GameObject CreateMinimapMarker(GridPosition spawnGrid)
        {
            RectTransform minimapMarker = Object.Instantiate(ResourceLoader<RectTransform>.GetResource("Prefabs/Markers", "EnemyDirectionMinimapMarkerPrefab", false));
            // The marker is placed at creation so it shows before the next Simulate moves it
            // again.
            MinimapPanelScript.Instance.IconManager.AddOrUpdateObjectToMinimap(minimapMarker, spawnGrid.ToWorldCenter(), 0.05f);
            return minimapMarker.gameObject;
        }
    }
}

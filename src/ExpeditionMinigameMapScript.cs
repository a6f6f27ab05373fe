/*
 * Builds one room slab per map cell under a grid layout and keeps the slabs in step with the
 * model. When a room's visibility changes, that slab and its connected neighbours redraw, because
 * a connector depends on both rooms being visible. Clicks on slabs are routed to the manager's
 * RoomClicked.
 */
using Infrastructure;
using UnityEngine;
using UnityEngine.UI;

namespace RalsaNo {
    public class ExpeditionMinigameMapScript : MonoBehaviour {
        [SerializeField] private ExpeditionMinigameRoomSlabScript expeditionRoomPrefab;
        [SerializeField] private GridLayoutGroup mapGrid;
        
        private ExpeditionMinigameRoomSlabScript[,] roomScripts;
        private ExpeditionMinigameMap map;
        private ExpeditionMinigameManager expeditionManager;

        private void OnDestroy() {
            map.onRoomVisibilityChanged -= OnRoomVisibilityChanged;
        }

        /// <summary>
        /// Unsubscribes from any earlier map first, so a reinitialised view stops handling that
        /// map's events, and destroys old children before the new slabs are added.
        /// </summary>
        public void Initialize(ExpeditionMinigameMap map, ExpeditionMinigameManager expeditionManager) {
            if(this.map != null) {
                this.map.onRoomVisibilityChanged -= OnRoomVisibilityChanged;
            }

            this.map = map;
            this.expeditionManager = expeditionManager;
            
            roomScripts = new ExpeditionMinigameRoomSlabScript[map.Size.x, map.Size.y];
            mapGrid.transform.DestroyChildren();
            // Rows run in the outer loop, so children are added row by row with x varying fastest.
            for(int y = 0; y < map.Size.y; y++) {
                for(int x = 0; x < map.Size.x; x++) {
                    roomScripts[x, y] = CreateRoomScript(map.GetRoom(new GridPosition(x, y)));
                }
            }
            
            map.onRoomVisibilityChanged += OnRoomVisibilityChanged;
        }
        
        public void OnRoomVisibilityChanged(GridPosition pos, bool val) {
            roomScripts[pos.x, pos.y].SetVisible(val);
            roomScripts[pos.x, pos.y].RefreshDisplay();

            foreach(var neighbor in map.GetNeighbors(pos)) {
                roomScripts[neighbor.x, neighbor.y].RefreshDisplay();
            }
        }

        private ExpeditionMinigameRoomSlabScript CreateRoomScript(ExpeditionMinigameRoom room) {
            var visual = Utils.InstantiateChild(expeditionRoomPrefab, mapGrid.transform);
            visual.Initialize(room, map, expeditionManager.RoomClicked);
            return visual;
        }
    }
}

/*
 * Draws one room cell: it fades the cell in or out with its visibility, shows the up and right
 * connectors only when this room and that neighbour are both visible and connected, and marks the
 * party's current cell. Pointer clicks report the room's position through the callback given to
 * Initialize, which has to run before any click or refresh.
 */
using System;
using Infrastructure;
using UnityEngine;
using UnityEngine.EventSystems;

namespace RalsaNo {
    public class ExpeditionMinigameRoomSlabScript : MonoBehaviour, IPointerClickHandler {
        [SerializeField] private GameObject connectorUp;
        [SerializeField] private GameObject connectorRight;
        [SerializeField] private GameObject currentPositionIcon;
        
        private ExpeditionMinigameRoom room;
        private ExpeditionMinigameMap map;
        private Action<GridPosition> onClick;

        public void OnPointerClick(PointerEventData eventData) {
            onClick?.Invoke(room.Position);
        }

        public void Initialize(ExpeditionMinigameRoom room, ExpeditionMinigameMap map, Action<GridPosition> onClick) {
            this.room = room;
            this.map = map;
            this.onClick = onClick;
            RefreshDisplay();
        }

        public void SetVisible(bool val) {
            gameObject.SetAlpha(val ? 1f : 0);
        }

        public void SetConnectionRight(bool val) {
            connectorRight.SetActive(val);
        }

        public void SetConnectionUp(bool val) {
            connectorUp.SetActive(val);
        }

        /// <summary>
        /// Connectors also require this room to be visible, so a hidden room never draws a line
        /// toward a revealed neighbour; links to the left and below are drawn by the neighbouring
        /// slabs.
        /// </summary>
        public void RefreshDisplay() {
            SetVisible(room.IsVisible);
            SetConnectionUp(room.IsVisible && IsConnectionUpVisible());
            SetConnectionRight(room.IsVisible && IsConnectionRightVisible());
            MarkCurrentPosition(map.CurrentPosition == room.Position);
        }

        private bool IsConnectionUpVisible() {
            // GetRoom returns null past the grid edge, so rooms on the top row never show an up
            // connector.
            var up = map.GetRoom(room.Position + GridPosition.Up);
            return up != null && up.IsVisible && map.IsConnected(room.Position, up.Position);
        }

        private bool IsConnectionRightVisible() {
            var right = map.GetRoom(room.Position + GridPosition.Right);
            return right != null && right.IsVisible && map.IsConnected(room.Position, right.Position);
        }

        private void MarkCurrentPosition(bool val) {
            currentPositionIcon.SetActive(val);
        }
    }
}

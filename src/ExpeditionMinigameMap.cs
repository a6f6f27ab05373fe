/*
 * Holds a grid of rooms plus one integer bitmask per cell recording whether that cell links to the
 * room on its right and to the room above. Each link is stored only on the cell with the lower
 * coordinate, so IsConnected first finds that owner cell through GetRoomDirection and then tests
 * one bit. Visibility changes go through SetRoomVisible, which updates the room and raises
 * onRoomVisibilityChanged for listeners such as the map view.
 */
using System;
using System.Collections.Generic;
using Infrastructure;

namespace RalsaNo {
    public class ExpeditionMinigameMap {
        private State state;
        private ExpeditionMinigameRoom[,] rooms;
        public GridPosition Size { get; private set; }
        
        public event Action<GridPosition, bool> onRoomVisibilityChanged;
        
        public GridPosition CurrentPosition => state.currentPosition;

        /// <summary>
        /// Each room wraps the matching State entry, so visibility set on a room is stored in this
        /// map's state as well.
        /// </summary>
        public ExpeditionMinigameMap(State state) {
            this.state = state;
            Size = state.rooms.GetSize();
            rooms = new ExpeditionMinigameRoom[Size.x, Size.y];
            for(int i = 0; i < Size.x; i++) {
                for(int j = 0; j < Size.y; j++) {
                    rooms[i, j] = new ExpeditionMinigameRoom(state.rooms[i, j]);
                }
            }
        }
        
        /// <summary>
        /// Reads only this cell's own bits, the links to its right and upper neighbours; links to
        /// the left and below are stored on those neighbouring cells.
        /// </summary>
        public void GetDisplayConnections(GridPosition room, out bool right, out bool up) {
            var connections = state.roomConnections[room.x, room.y];
            right = (connections & 0b01) > 0;
            up = (connections & 0b10) > 0;
        }

        /// <summary>
        /// Scans all eight surrounding cells, but IsConnected rejects diagonals, so at most four
        /// orthogonal, in-bounds, connected cells come back. In the test map, (2,2) yields (1,2),
        /// (2,1), (2,3) and (3,2).
        /// </summary>
        public List<GridPosition> GetNeighbors(GridPosition room) {
            var list = new List<GridPosition>();
            for(int i = -1; i <= 1; i++) {
                for(int j = -1; j <= 1; j++) {
                    if(i == 0 && j == 0)
                        continue;
                    var pos = new GridPosition(room.x + i, room.y + j);
                    if(!MapUtils.IsInBounds(pos, Size))
                        continue;
                    if(IsConnected(room, pos)) {
                        list.Add(pos);
                    }
                }
            }
            
            return list;
        }

        /// <summary>
        /// The argument order does not matter; non-adjacent and diagonal pairs return false because
        /// GetRoomDirection then gives no owner cell.
        /// </summary>
        public bool IsConnected(GridPosition room, GridPosition neighbor) {
            var connectionDirection = GetRoomDirection(room, neighbor, out var parentRoom);
            if(parentRoom == null)
                return false;

            var connections = state.roomConnections[parentRoom.x, parentRoom.y];
            return (connections & connectionDirection) > 0;
        }
        
        public ExpeditionMinigameRoom GetRoom(GridPosition pos) {
            if(!MapUtils.IsInBounds(pos, Size))
                return null;
            return rooms[pos.x, pos.y];
        }
        
        /// <summary>
        /// Expects an in-bounds position, since no bounds check is made here.
        /// </summary>
        public void SetRoomVisible(GridPosition pos, bool val) {
            rooms[pos.x, pos.y].SetVisible(val);
            onRoomVisibilityChanged?.Invoke(pos, val);
        }

        public void SetPosition(GridPosition pos) {
            state.currentPosition = pos;
        }

        /// <summary>
        /// Example: room (2,2) with neighbour (1,2) gives diff (-1,0), so the owner is (1,2) and
        /// its right bit 0b01 is tested; with neighbour (2,3) the diff is (0,1), so the owner is
        /// (2,2) and its up bit 0b10 is tested.
        /// </summary>
        private int GetRoomDirection(GridPosition room, GridPosition neighbor, out GridPosition parentRoom) {
            var diff = neighbor - room;
            if(!IsNeighbor(room, neighbor)) {
                parentRoom = null;
                return 0;
            }

            if(diff.x < 0 || diff.y < 0) {
                parentRoom = neighbor;
            } else {
                parentRoom = room;
            }

            if(diff.x != 0)
                return 0b01;
            return 0b10;
        }

        private bool IsNeighbor(GridPosition room, GridPosition neighbor) {
            var diff = neighbor-room;
            var xDis = UnityEngine.Mathf.Abs(diff.x);
            var yDis = UnityEngine.Mathf.Abs(diff.y);

            // The XOR requires exactly one axis at distance one, which excludes the cell itself
            // (0,0) and diagonals (1,1).
            return xDis <= 1 && yDis <= 1 && ((xDis == 1) ^ (yDis == 1));
        }
        
        [Serializable]
        public class State {
            /// <summary>
            /// When a connection is present, it has a >0 value. 0b01 means right, 0b10 means up.
            /// If both are true, its value is 0b11
            /// </summary>
            public int[,] roomConnections;
            public ExpeditionMinigameRoom.State[,] rooms;
            public GridPosition currentPosition;

            /// <summary>
            /// Builds a 5 by 5 grid of hidden rooms with the start at (2,2): each cell in columns 0
            /// to 3 links right, making every row a corridor, and column 2 links up below its top
            /// row, forming a single vertical spine.
            /// </summary>
            public static State CreateTest() {
                var state = new State();
                state.rooms = new ExpeditionMinigameRoom.State[5, 5];
                state.roomConnections = new int[5, 5];
                for(int i = 0; i < 5; i++) {
                    for(int j = 0; j < 5; j++) {
                        state.rooms[i, j] = new ExpeditionMinigameRoom.State(new GridPosition(i, j));

                        int c = 0;
                        if(i == 2 && j < 4)
                            c += 0b10;
                        if(i < 4)
                            c += 0b01;

                        state.roomConnections[i, j] = c;
                    }
                }
                state.currentPosition = new GridPosition(2, 2);
                return state;
            }
        }
    }
}

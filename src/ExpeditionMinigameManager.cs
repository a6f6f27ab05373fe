/*
 * Runs one expedition: it holds the map and the party data, moves the party when a connected room
 * is clicked, reveals the reached room and its connected neighbours, charges food for each move
 * and ends the expedition once workers, food or morale reach zero. The constructor publishes the
 * manager through the static Instance, which CloseExpedition clears after raising
 * onExpeditionEnded.
 */
using System;
using Infrastructure;

namespace RalsaNo {
    public class ExpeditionMinigameManager {
        public static ExpeditionMinigameManager Instance { get; private set; }

        public ExpeditionMinigameMap Map { get; private set; }
        public ExpeditionMinigameData ExpeditionData { get; private set; }
        
        public GridPosition CurrentPosition => Map.CurrentPosition;

        public event Action onExpeditionEnded;
        
        public ExpeditionMinigameManager(ExpeditionMinigameMap map, ExpeditionMinigameData data) {
            Map = map;
            ExpeditionData = data;
            
            Instance = this;
        }

        /// <summary>
        /// Only a room linked to the current room by a connection is accepted; any other click is
        /// ignored.
        /// </summary>
        public void RoomClicked(GridPosition pos) {
            if(!Map.IsConnected(pos, CurrentPosition))
                return;

            MoveToPosition(pos);
        }

        public static void LaunchTestExpedition() {
            var expeditionMap = new ExpeditionMinigameMap(ExpeditionMinigameMap.State.CreateTest());
            var expeditionData = new ExpeditionMinigameData(new ExpeditionMinigameData.State {
                combatStrengthPerWorker = 5,
                combatStrengthExtra = 15,
                workers = 10,
                engineering = 10,
                food = 25,
                morale = 100,
                tech = 30,
                weapons = 25
            });
            
            var expeditionManager = new ExpeditionMinigameManager(expeditionMap, expeditionData);
            // Entering the starting room reveals it and its neighbours before the window opens,
            // and it also charges the first food cost.
            expeditionManager.MoveToPosition(expeditionMap.CurrentPosition);
            
            PanelManagerScript.OpenExpeditionWindow(expeditionManager);
        }

        private void MoveToPosition(GridPosition pos) {
            Map.GetRoom(pos);
            Map.SetRoomVisible(pos, true);
            Map.SetPosition(pos);
            foreach(var neighbor in Map.GetNeighbors(pos)) {
                Map.SetRoomVisible(neighbor, true);
            }

            // Food cost scales with party size: each move removes Workers times the configured
            // per-worker amount.
            ExpeditionData.Food -= ExpeditionData.Workers * GameConfig.Config.GetValue<float>("config.expeditions.food-per-worker");
            CheckExpeditionState();
        }

        /// <summary>
        /// Runs after each move; for workers, food and morale alike, zero counts as exhausted.
        /// </summary>
        private void CheckExpeditionState() {
            if(ExpeditionData.Workers <= 0)
                EndExpeditionFailure();
            if(ExpeditionData.Food <= 0 || ExpeditionData.Morale <= 0)
                EndExpeditionPenalty();
        }

        private void EndExpeditionPenalty() {
            UnityEngine.Debug.Log("Expedition ended - penalty");
            CloseExpedition();
        }
        
        private void EndExpeditionFailure() {
            UnityEngine.Debug.Log("Expedition ended - failure");
            CloseExpedition();
        }
        
        private void EndExpeditionSuccess() {
            UnityEngine.Debug.Log("Expedition ended - success");
            CloseExpedition();
        }

        /// <summary>
        /// Handlers invoked here still see Instance set, because it is cleared only after the event
        /// returns.
        /// </summary>
        private void CloseExpedition() {
            onExpeditionEnded?.Invoke();
            Instance = null;
        }
    }
}

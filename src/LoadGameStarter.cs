/*
 * Starts a loaded game. It applies the saved game modes, creates the global systems, initializes
 * all systems from the saved state, dispatches the game-loaded event, displays the city map and
 * centers the camera on the first command center found. Later steps read systems that earlier
 * steps set up, so the order matters.
 */
using System.Linq;
using RalsaNo.State;
using Infrastructure;
using TMPro;
using UnityEngine;

namespace RalsaNo
{
    public class LoadGameStarter
    {
        public void StartLoadGame(SystemsManager systemsManager, GameState gameState)
        {
            // Saves with no game modes are treated as an empty set of modes.
            GameConfig.SetGameModes(gameState.gameModes ?? new string[0]);
            GlobalSystemsManager.CreateNew(gameState);

            systemsManager.InitializeSystems(gameState);
            PubsubManager.Instance.DispatchOnGameLoaded();

            var map = systemsManager.MapManager.CityMap;
            systemsManager.MapManager.DisplayMap(map);
            var commandCenterType = TypesManager.Instance.GetByKey<MapObjectType>(ConfigConstants.ObjectCommandCenter);
            // First() throws if there is none, so the loaded city map must contain a command
            // center.
            var commandCenter = map.ObjectsManager.GetObjectsOfType(commandCenterType).First();
            systemsManager.CameraScript.PositionCamera(commandCenter.CenterPosition, false);

            Resources.UnloadUnusedAssets();
        }
    }
}

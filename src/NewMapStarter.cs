/*
 * Replaces the contents of the existing city map with a newly generated one. LoadNewMap clears the
 * display, resets map time and swaps trait modifiers from the old params to the new ones. It then
 * regenerates the map in place through GenerateMap, raises world difficulty if needed, and returns
 * the player and camera to the command center. GenerateMap uses a fresh random seed and the
 * biome's travel generator config, and reuses the city map object instead of creating one.
 */
using Infrastructure;
using RalsaNo.State;
using System.Collections.Generic;
using System.Linq;

namespace RalsaNo
{
    public class NewMapStarter
    {
        public MapGenSerializeData genSerializeData;
        public static int useSeed;

        public void LoadNewMap(SystemsManager systemsManager, GameState gameState, MapGenParams genParams)
        {
            Utils.StartProfiler("Destroying map display");
            // Destroy map display - Destroy old things
            systemsManager.MapManager.DisplayMap(null);
            Utils.EndProfiler("Destroying map display");

            systemsManager.TimeManager.ResetTimeInMap();

            Utils.StartProfiler("Generating new map");

            // Old trait modifiers are removed with the player unit as entity and both flags on, so
            // global ones leave the global store and non-global ones leave the player unit; the
            // new params' modifiers are then set globally only.
            foreach (var item in MapInstance.CurrentMap.GenParams.mapTraits)
            {
                if (item.Modifiers != null)
                    ModifiersManager.Instance.RemoveModifiers(PlayerCharacter.Instance.PlayerUnit, item.Modifiers, true, true);
            }

            foreach (var item in genParams.mapTraits)
            {
                if (item.Modifiers != null)
                    ModifiersManager.Instance.SetModifiers(null, item.Modifiers, true, false);
            }

            var map = GenerateMap(genParams, systemsManager);
            map.traitModifiersApplied = true;
            Utils.EndProfiler("Generating new map");

            map.MapSwitched();

            // World difficulty only rises: at 3, a map of difficulty 5 sets it to 5, while one of
            // difficulty 2 leaves it at 3.
            if (genParams.mapDifficulty > systemsManager.MapManager.WorldDifficulty)
                systemsManager.MapManager.SetWorldDifficulty(genParams.mapDifficulty, true);

            PlayerCharacter.Instance.MoveBackToStartPoint();

            var commandCenterType = TypesManager.Instance.GetByKey<MapObjectType>(ConfigConstants.ObjectCommandCenter);
            var commandCenterInstance = map.ObjectsManager.GetObjectsOfType(commandCenterType).FirstOrDefault();

            systemsManager.CameraScript.ClearSeen();
            systemsManager.CameraScript.PositionCamera(commandCenterInstance?.CenterPosition ??
                new WorldPosition(0f, 0f), false);
        }

        protected MapInstance GenerateMap(MapGenParams genParams, SystemsManager systemsManager)
        {
            // A new random seed is drawn on each call, independent of the launch seed, and is
            // stored on the map through SetGenParams.
            int seed = UnityEngine.Random.Range(int.MinValue, int.MaxValue);
            useSeed = 0;
            Utils.SetRandomSeed(seed);
            UnityEngine.Debug.Log("Mapgen Seed:" + seed);

            var mapGenSteps = new List<System.Type>();
            mapGenSteps.Add(typeof(MapGenTerrainsFromIds));

            var map = systemsManager.MapManager.CityMap;
            var mapSize = UnityEngine.Mathf.RoundToInt(StatModifiersManager.Instance.ApplyModifiers(0f, null,
                "df-map-size"));

            if (genSerializeData != null)
            {
                // Serialized params win, but they keep the caller's map number.
                var mapNum = genParams.mapNum;
                genParams = MapGenParams.GenerateParams(genSerializeData.genParamsState);
                genParams.mapNum = mapNum;
            }
            var mapGen = new TileBasedMapGenerator(GameConfig.Config.GetChild("mapgen." + genParams.biome.GenName + "-travel",
                false), mapSize, mapGenSteps, TypesManager.Instance);

            if (genSerializeData != null)
            {
                mapGen.SetData("~saved-islands-data~", genSerializeData.islandsState);
                mapGen.SetData("~saved-designation-data~", genSerializeData.designationState);
            }

            // The city map is handed to the generator under the same ~~mapresult~~ key
            // NewGameStarter reads its result from; here the GenerateMap return value is ignored
            // and this map is returned.
            mapGen.SetData("~~mapresult~~", map);
            mapGen.SetData("dist-config", genParams);

            // Tiles kept free for city expansion are the union of the area manager's tiles and,
            // when city.min-free-expansions is above 0, the tiles the quad manager picks; the set
            // removes duplicates.
            var tilesToKeepFree = new HashSet<GridPosition>(map.CityAreaManager.GetExpansionTilesToKeepFree());

            var minFreeExpansions = GameConfig.Config.GetValue<int>("city.min-free-expansions");
            if (minFreeExpansions > 0)
            {
                foreach (var item in map.CityManager.CityQuadManager.GetExpansionTilesToKeepFree(minFreeExpansions))
                {
                    tilesToKeepFree.Add(item);
                }
            }

            mapGen.SetData("~~city-positions~~", tilesToKeepFree);
            map.SetGenParams(genParams, seed);
            mapGen.GenerateMap(0);
            map.ResetExpeditionOptions(genParams);

            return map;
        }
    }
}

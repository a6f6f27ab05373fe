/*
 * A script action that spawns the configured unit types at configured map points, optionally as
 * raiders. The constructor parses "spawns" into a map from unit-type key to point array.
 * Performing the action starts a coroutine that expands each point into randomized spawn entries,
 * sorts them by random delay and releases them as simulation time advances. DoSpawn adds each unit
 * to the city map, replaces its AI with raid AI when isRaid is set, and plays the type's appear
 * effect.
 */
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using Infrastructure;
using RalsaNo.State;
using UnityEngine;
using Random = UnityEngine.Random;

namespace RalsaNo {
  public class ScriptActionSpawnUnit : IScriptPlayAction {
    public Dictionary<string, Vector3[]> spawns;
    public bool isRaid;
    public float timeSpread;
    public float distanceSpread;

    public ScriptActionSpawnUnit(ConfigEntity config) {
      var spawnsConfig = config.GetChild("spawns", false);

      spawns = new Dictionary<string, Vector3[]>();
      foreach (var key in spawnsConfig.ChildNames) {
        // Each entry is a Vector3: x and y give the map position and z is a repeat count.
        spawns[key] = spawnsConfig.GetValue<List<object>>(key)
          .Select(x => ConfigUtils.ParseConfigValue<Vector3>(x))
          .ToArray();
      }

      // By default the units are raiders, there is no time spread (everything spawns at once), and
      // offsets fall within a circle of radius 1.
      isRaid = config.GetValueOrDefault<bool>("raid", true);
      timeSpread = config.GetValueOrDefault<float>("time-spread", 0);
      distanceSpread = config.GetValueOrDefault<float>("distance-spread", 1);
    }

    public void PerformAction(SystemsManager systemsManager) {
      CoroutineRunner.Instance.StartCoroutine(SpreadCoroutine());
    }

    protected IEnumerator SpreadCoroutine() {
      var spawnByTime = new List<KeyValuePair<float, KeyValuePair<UnitType, WorldPosition>>>();
      var map = SystemsManager.Instance.MapManager.CityMap;
      foreach (var kv in spawns) {
        var unitType = TypesManager.GetByKeyWithNull<UnitType>(kv.Key);
        foreach (var spawn in kv.Value) {
          // z is rounded to a count of at least 1: z = 0 spawns one unit and z = 3.4 spawns three.
          var repeats = Mathf.Max(1, Mathf.RoundToInt(spawn.z));
          WorldPosition.FromVector2(spawn).ToGridPosition();
          for (int i = 0; i < repeats; ++i) {
            // Each copy gets its own offset scaled by distanceSpread and its own delay scaled by
            // timeSpread.
            var randomOffset = (Random.insideUnitCircle * distanceSpread);
            var actualPos = WorldPosition.FromVector2((Vector2)spawn + randomOffset);
            spawnByTime.Add(new KeyValuePair<float, KeyValuePair<UnitType, WorldPosition>>(RandomGenerator.StaticRandomValue() * timeSpread, new KeyValuePair<UnitType, WorldPosition>(unitType, actualPos)));
          }
        }
      }

      // Because the list is sorted by delay, the loop below only ever needs to release entries
      // from the front.
      spawnByTime.Sort((x, y) => x.Key.CompareTo(y.Key));

      float time = 0;
      bool playedAudio = false;
      while (spawnByTime.Count > 0) {
        // Releases every entry whose delay has passed, then waits a frame and advances by the
        // simulation frame time. With timeSpread 0, every entry is released before the first
        // yield.
        while (spawnByTime.Count > 0 && spawnByTime[0].Key <= time) {
          DoSpawn(map, spawnByTime[0].Value);
          spawnByTime.RemoveAt(0);
          if (!playedAudio) {
            playedAudio = true;
          }
        }
        yield return null;
        time += SystemsManager.Instance.TimeManager.simulationFrameTime;
      }
    }

    protected void DoSpawn(MapInstance map, KeyValuePair<UnitType, WorldPosition> spawn) {
      var pos = spawn.Value;
      var unitType = spawn.Key;
      var state = unitType.CreateUnitState(pos);
      var unit = map.UnitsManager.AddObject(state);
      // If the map does not accept the unit, the AI swap and the effect are both skipped.
      if (unit == null) {
        return;
      }

      if (isRaid) {
        // The AI components are copied to an array first, so removing them does not alter the
        // sequence being iterated.
        unit.GetComponentsOfType<UnitComponentAiBase>().ToArray().Iterate(x => unit.RemoveComponent(x.ThisComponent));
        unit.AddComponent(new UnitComponentRaidAiState());
      }

      var appearPrefab = string.IsNullOrEmpty(unitType.AppearPrefab) ? null : ResourceLoader<GameObject>.GetResource("Prefabs/Effects", unitType.AppearPrefab);
      if (appearPrefab != null) {
        GameObject.Instantiate(appearPrefab, unit.CenterPosition.ToVector3(unit.MapInstance.FloorHeightManager.GetHeight(unit.CenterPosition.ToGridPosition())), Quaternion.identity);
      }
    }
  }
}

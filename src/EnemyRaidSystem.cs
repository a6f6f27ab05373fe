/*
 * Runs enemy raids on one map. Three RaidTimeManagers count down to the next raid warning, the
 * next mini raid and the next threat increase. A raid warning creates a PlannedRaid with timed
 * waves at a spawner; CheckAndSpawnRaids turns each due wave into an ActiveRaid, and UnitRemoved
 * drops raids whose units are all gone, counting a defeat once none are active or planned. State
 * holds the counters and raw raid states, while visibleRaids and activeRaidWaves are runtime
 * wrappers rebuilt from it on the first Simulate. Simulate also switches raid music and sends raid
 * started and ended events.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using Infrastructure;
using UnityEngine;

namespace RalsaNo {
public class EnemyRaidSystem {
  private EnemyRaidSystem.State state;
  private MapInstance map;
  private TimeManager timeManager;
  private RangeValue incomingAttackWarningRange;
  private RangeDefintions<RangeValue> cyclesPerThreatIncrease;
  private RaidSpawner raidSpawner;
  private RaidMarkerManager markerManager;
  private RaidTimeManager raidTimeManager;
  private RaidTimeManager miniRaidTimeManager;
  private RaidTimeManager threatTimeManager;
  /// <summary>
  /// Wrappers for saved raids are built on the first Simulate, not in the constructor.
  /// </summary>
  private bool firstRun = true;
  /// <summary>
  /// Mirrors state.visibleRaids, as activeRaidWaves mirrors state.activeRaids; every add or remove
  /// must update both sides.
  /// </summary>
  private HashSet<PlannedRaid> visibleRaids = new HashSet<PlannedRaid>();
  private HashSet<ActiveRaid> activeRaidWaves = new HashSet<ActiveRaid>();
  private bool raidMusicActive;
  private bool miniRaidsActive = true;
  private bool miniRaidsTutorialShown;

  public int CurrentActiveWaves => this.activeRaidWaves.Count;

  public bool HasRaidWarning => this.markerManager.HasUpcomingMarkers;

  public bool HasActiveRaidOrWarning => this.CurrentActiveWaves > 0 || this.markerManager.HasUpcomingMarkers;

  /// <summary>
  /// The threat level is the map's starting threat plus the increases since.
  /// </summary>
  public int CurrentThreatLevel => this.state.startingThreatLevel + this.state.extraThreatLevel;

  public IEnumerable<GridPosition> SpawnerPositions => this.raidSpawner.SpawnerPositions;

  public EnemyRaidSystem(EnemyRaidSystem.State state, MapInstance map, TimeManager timeManager, BlockedTilesManager blockManager) {
    this.state = state;
    this.map = map;
    this.timeManager = timeManager;
    // Only raidTimeManager is checked; when it is missing, all three timer states are created
    // fresh.
    if (state.raidTimeManager == null) {
      this.state.raidTimeManager = new RaidTimeManager.State();
      this.state.miniRaidTimeManager = new RaidTimeManager.State();
      this.state.threatTimeManager = new RaidTimeManager.State();
    }
    this.incomingAttackWarningRange = GameConfig.Config.GetValue<RangeValue>("config.incoming-attack-warn-time");
    this.cyclesPerThreatIncrease = new RangeDefintions<RangeValue>(
        GameConfig.Config.GetChild("difficulty.cycles-per-threat-increase", false));
    this.raidSpawner = new RaidSpawner(map, blockManager);
    this.markerManager = new RaidMarkerManager(map);
    this.raidTimeManager = new RaidTimeManager(state.raidTimeManager, 
        GameConfig.Config.GetValue<RangeValue>("difficulty.cycles-between-raids"),
        map.GenParams.biome.CyclesBeforeRaidTimer, "Raid");
    this.miniRaidTimeManager = new RaidTimeManager(state.miniRaidTimeManager, 
        GameConfig.Config.GetValue<RangeValue>("difficulty.cycles-between-mini-raids"),
        map.GenParams.biome.CyclesBeforeMiniRaidTimer, "MiniRaid");
    // The threat period is read through a lambda, so it follows the current extraThreatLevel as
    // threat rises.
    this.threatTimeManager = new RaidTimeManager(state.threatTimeManager, 
    () => this.cyclesPerThreatIncrease.GetValue(this.state.extraThreatLevel),
        map.GenParams.biome.CyclesBeforeThreatTimer, "Threat");
    map.UnitsManager.onObjectRemoved += this.UnitRemoved;
    // Mini raids are on only when the "df-mini-raids" modifier applied to 0 gives a positive
    // value.
    this.miniRaidsActive = StatModifiersManager.Instance.ApplyModifiers(0, null, "df-mini-raids") > 0;
    UnityEngine.Debug.Log("miniRaidsActive: " + miniRaidsActive);
  }

  public void Simulate(float deltaTime, float unscaledTime) {
    if (DebugSettings.Instance.enableDebugTools && UnityEngine.Input.GetKeyDown(UnityEngine.KeyCode.Alpha0)) {
      this.raidSpawner.TogglePossibleSpawnPointDisplay();
    }
    this.FirstRunInit();

    // With no threat time, the system still runs while waves are active, so music and raid events
    // can finish.
    if (timeManager.NoThreat && this.activeRaidWaves.Count == 0) {
      return;
    }

    float timeInMap = this.timeManager.TimeInMap;
    float threatDeltaTime = this.timeManager.ThreatDeltaTime;
    // The threat timer uses ThreatDeltaTime, while the raid and mini-raid timers use plain
    // deltaTime.
    this.threatTimeManager.AdvanceTime(threatDeltaTime);
    if (this.threatTimeManager.IsTimerComplete()) {
      this.SetThreatLevel(this.CurrentThreatLevel + 1);
      UnityEngine.Debug.Log("Threat increased to " + this.CurrentThreatLevel);
      // Show warning
      string level = this.CurrentThreatLevel.ToString();
      SplashMessageSystem.Instance.ShowWarningSplash(
          TextUtils.GetText("hud.warnings.risk-increase.title"),
          TextUtils.GetText("hud.warnings.risk-increase.text", level),
          "risk-increased", SplashMessageSystem.PriorityDefaultWarning);
    }

    // Music starts with the first active wave and stops, followed by a stinger, once no wave is
    // active and none is planned.
    if (this.raidMusicActive) {
      if (this.activeRaidWaves.Count == 0 && this.visibleRaids.Count == 0) {
        AudioManager.Instance.MusicManager.StopMusic("raid-music");
        this.raidMusicActive = false;
        AudioManager.Instance.MusicManager.PlayOnce("raid-end-stinger");
      }
    } 
    else if (this.activeRaidWaves.Count > 0) {
      AudioManager.Instance.MusicManager.PlayLoop("raid-music");
      this.raidMusicActive = true;
    }

    // isRaidActive is persisted so the started and ended events fire once per raid, even across
    // saves.
    if (this.state.isRaidActive) {
      if (this.activeRaidWaves.Count == 0 && this.visibleRaids.Count == 0) {
        PubsubManager.Instance.DispatchRaidEnded();
        this.state.isRaidActive = false;
      }
    }
    else if (this.activeRaidWaves.Count > 0) {
      PubsubManager.Instance.DispatchRaidStarted();
      this.state.isRaidActive = true;
    }

    // While the city is airborne, music and events still update, but markers, warnings and spawns
    // pause.
    if (TakeoffManager.IsCityInAir) {
      return;
    }

    this.markerManager.Simulate(threatDeltaTime, unscaledTime);
    if (!DebugSettings.Instance.pauseThreatTime && !SystemsManager.Instance.PauseThreatAndRaidTime) {
      this.CheckForRaidWarning(deltaTime, timeInMap);
      this.CheckAndSpawnRaids(timeInMap);
      this.CheckForMiniRaids(deltaTime, timeInMap);
    }
  }

  /// <summary>
  /// Spawns one wave now. With no spawn point given it picks a random spawner, and it logs a
  /// warning and spawns nothing if none is found.
  /// </summary>
  public void SpawnEnemyRaid(int threatLevel, float extraValueMul = 1f, 
      GridPosition spawnPoint = null, bool showWarning = false) {
    if (spawnPoint == null) {
      spawnPoint = this.raidSpawner.GetRandomSpawnerPosition();
      if (spawnPoint == null) {
        UnityEngine.Debug.LogWarning("SpawnEnemyRaid - Couldn't find spawner point");
        return;
      }
    }
    if (showWarning) {
      SplashMessageSystem.Instance.ShowWarningSplash(
          TextUtils.GetText("hud.warnings.raid-incoming.title"),
          TextUtils.GetText("hud.warnings.raid-incoming.text"),
          "raid-incoming", SplashMessageSystem.PriorityDefaultWarning);
    }
    var raidState = this.raidSpawner.SpawnEnemyRaid(threatLevel, extraValueMul, spawnPoint);
    this.AddActiveRaid(raidState);
  }

  public void InitNewMap(MapGenParams genParams) {
    // Computed before the reset below because it reads the previous map's defeatedRaids.
    bool firstRaidInstead = GameConfig.Config.GetValue<bool>("difficulty.raid-on-land-if-zero-before") 
        && state.defeatedRaids == 0
        && genParams.mapNum > 1;
    this.state.startingThreatLevel = EnemySpawnUtils.GetStartingThreat(
         genParams.mapDifficulty);
    this.state.extraThreatLevel = 0;
    this.state.activeRaids.Clear();
    this.state.visibleRaids.Clear();
    this.state.defeatedRaids = 0;
    this.raidTimeManager.ResetNewMap(genParams.biome.CyclesBeforeRaidTimer);
    this.miniRaidTimeManager.ResetNewMap(genParams.biome.CyclesBeforeMiniRaidTimer);
    this.threatTimeManager.ResetNewMap(genParams.biome.CyclesBeforeThreatTimer);

    this.visibleRaids.Clear();
    this.activeRaidWaves.Clear();
    this.markerManager.ClearUpcomingMarkers();

    // In that case the raid timer's next time is set to 10 and defeatedRaids starts at 1 instead
    // of 0.
    if (firstRaidInstead) {
      this.raidTimeManager.SetNextTime(10f);
      this.state.defeatedRaids = 1;
    }
  }

  /// <summary>
  /// Threat is stored as an offset from the starting threat; for example, level 7 with start 3
  /// stores 4. The threat timer also restarts.
  /// </summary>
  public void SetThreatLevel(int threatLevel) {
    this.state.extraThreatLevel = threatLevel - this.state.startingThreatLevel;
    this.threatTimeManager.ResetTimer();
    if (ShouldShowFlyAwayTutorial()) {
      GameUtils.ActivateTutorial("taking-off");
    }
  }

  public void SpawnMiniRaid() {
    UnityEngine.Debug.Log("Spawning mini raid");
    this.raidSpawner.SpawnMiniRaid();
  }

  public void CreateIncomingRaidNow() {
    CreateRaidAndShowWarning(this.timeManager.TimeInMap);
    this.raidTimeManager.ResetTimer();
  }

  private void FirstRunInit() {
    if (this.firstRun) {
      this.firstRun = false;
      foreach (var raidState in this.state.activeRaids) {
        this.CacheActiveRaid(raidState);
      }
      foreach (var plannedState in this.state.visibleRaids) {
        this.CachePlannedRaid(plannedState);
      }
      this.raidSpawner.FirstRunInit();
    }
  }

  /// <summary>
  /// The attack comes at timeInMap plus a random warning time, and the raid number is defeatedRaids
  /// + 1. If no spawner is found nothing is planned, but callers still reset the raid timer.
  /// </summary>
  protected void CreateRaidAndShowWarning(float timeInMap) {
    float timeOfAttack = timeInMap + this.incomingAttackWarningRange.GetRandomFloat();
    List<PlannedWave.State> waves = new List<PlannedWave.State>();
    int randomWaveCount = GameConfig.Config.GetValue<RangeValue>(
        "difficulty.wave-count").GetRandomInt();
    // First raid needs to be more gradual (it's more complicated to defend first raid)
    if (this.state.defeatedRaids <= 1) {
      randomWaveCount = Mathf.FloorToInt(GameConfig.Config.GetValue<RangeValue>(
          "difficulty.wave-count").min);
    }

    // Wave 1 is at offset 0 and each later wave comes after a random gap; for example, 3 waves
    // with gaps of 20 and 30 give offsets 0, 20 and 50.
    float time = 0f;
    for (int waveNum = 0; waveNum < randomWaveCount; ++waveNum) {
      var wave = new PlannedWave.State(waveNum + 1, time);
      waves.Add(wave);
      time += GameConfig.Config.GetValue<RangeValue>(
          "difficulty.time-between-waves").GetRandomFloat();
    }
    GridPosition spawner = this.raidSpawner.GetRandomSpawnerPosition();
    if (spawner == null) {
      UnityEngine.Debug.LogWarning("CreateRaidAndShowWarning - Couldn't find spawner point");
      return;
    }
    var raidState = new PlannedRaid.State(this.state.defeatedRaids + 1, timeOfAttack, waves, spawner);
    this.state.visibleRaids.Add(raidState);
    this.CachePlannedRaid(raidState);

    GameUtils.ActivateTutorial("attack-warning");
    SplashMessageSystem.Instance.ShowWarningSplash(
        TextUtils.GetText("hud.warnings.raid-preparing.title"),
        TextUtils.GetText("hud.warnings.raid-preparing.text"),
        "raid-preparing", SplashMessageSystem.PriorityDefaultWarning);
  }

  /// <summary>
  /// Removes the raid's marker, its wrapper and its saved state together.
  /// </summary>
  protected void RemoveVisibleRaid(PlannedRaid plannedRaid) {
    this.markerManager.RemoveUpcomingMarker(plannedRaid.SpawnPos);
    this.visibleRaids.Remove(plannedRaid);
    this.state.visibleRaids.Remove(plannedRaid.GetState());
  }

  protected PlannedRaid CachePlannedRaid(PlannedRaid.State plannedState) {
    var plannedRaid = new PlannedRaid(plannedState);
    this.markerManager.AddUpcomingMarker(plannedRaid.SpawnPos);
    this.visibleRaids.Add(plannedRaid);
    return plannedRaid;
  }

  protected void AddActiveRaid(ActiveRaid.State raidState) {
    this.state.activeRaids.Add(raidState);
    this.CacheActiveRaid(raidState);
  }

  private void CacheActiveRaid(ActiveRaid.State raidState) {
    var activeRaid = new ActiveRaid(raidState, this.map);
    this.activeRaidWaves.Add(activeRaid);
    this.markerManager.CreateActiveRaidMarker(activeRaid);
  }


  private void CheckForRaidWarning(float deltaTime, float timeInMap) {
    this.raidTimeManager.AdvanceTime(deltaTime);
    if (this.raidTimeManager.IsTimerComplete()) {
      this.CreateRaidAndShowWarning(timeInMap);
      this.raidTimeManager.ResetTimer();
    }
  }

  private void CheckForMiniRaids(float deltaTime, float timeInMap) {
    if (!this.miniRaidsActive) {
      return;
    }
    this.miniRaidTimeManager.AdvanceTime(deltaTime);
    // The mini-raid tutorial is shown once per instance, when at most 8 cycles remain.
    if (!this.miniRaidsTutorialShown && this.miniRaidTimeManager.TimeRemaining
        <= GameConfig.CycleTimeInSeconds * 8) {
      this.miniRaidsTutorialShown = true;
      GameUtils.ActivateTutorial("mini-raids");
    }
    if (this.miniRaidTimeManager.IsTimerComplete()) {
        this.SpawnMiniRaid();
        this.miniRaidTimeManager.ResetTimer();
      }
  }

  /// <summary>
  /// Iterates over a copy because RemoveVisibleRaid changes the set. The inner loop spawns every
  /// due wave, so several overdue waves can spawn in one tick. After any first wave an autosave
  /// runs once.
  /// </summary>
  private void CheckAndSpawnRaids(float threatTime) {
    bool shouldSave = false;
    foreach (PlannedRaid plannedRaid in this.visibleRaids.ToArray<PlannedRaid>()) {
      PlannedWave wave = plannedRaid.GetNextWaveIfTime(threatTime);
      while (wave != null) {
        int threatLevel = this.CurrentThreatLevel;
        // The very first raid on map 0 uses threat level 0.
        if (state.defeatedRaids == 0 && map.GenParams.mapNum == 0) {
          UnityEngine.Debug.Log("First raid ever, using threat level 0");
          threatLevel = 0;
        }
        this.SpawnEnemyRaid(threatLevel, wave.EnemyStrength, plannedRaid.SpawnPos,
            showWarning: wave.WaveNum == 1);
        plannedRaid.RemoveNextWave();
        if (wave.WaveNum == 1) {
          shouldSave = true;
        }
        AnalyticsManager.LogGenericEvent("Milestone:SpawnEnemyWave:Wave" + plannedRaid.RaidNum + "-" + wave.WaveNum);
        wave = plannedRaid.GetNextWaveIfTime(threatTime);
      }
      if (plannedRaid.RemainingWaves == 0) {
        this.RemoveVisibleRaid(plannedRaid);
      }
    }

    if (shouldSave) {
      SystemsManager.Instance.SaveSystem.AutoSave(true);
    }
  }

  /// <summary>
  /// The unit is removed from every active raid, iterating over a copy because emptied raids are
  /// removed. When that leaves no raid active or planned, the score is updated and defeatedRaids is
  /// raised; a threat of 30 or more also unlocks a tribe.
  /// </summary>
  protected void UnitRemoved(Unit unit) {
    foreach (var activeRaid in this.activeRaidWaves.ToArray()) {
      activeRaid.RemoveUnit(unit);
      if (activeRaid.Units.Count == 0) {
        activeRaid.RemoveStateFromSet(this.state.activeRaids);
        this.activeRaidWaves.Remove(activeRaid);
        if (this.activeRaidWaves.Count == 0 && this.visibleRaids.Count == 0) {
          // Last raid was defeated
          ScoreManager.Instance.RaidDefeated(activeRaid.Value);
          if (CurrentThreatLevel >= 30) {
            // Enable new tribe
            TypesManager.GetByKeyWithNull<TribeType>("doomed").UnlockTribe();
          }
          this.state.defeatedRaids++;
        }
      }
    }
  }

  protected bool ShouldShowFlyAwayTutorial() {
    // Skip for the early raids.
    return this.CurrentThreatLevel >= 4;
  }


  [Serializable]
  public class State {
    /// <summary>
    /// The map's base threat, set in InitNewMap.
    /// </summary>
    public int startingThreatLevel;
    /// <summary>
    /// Threat gained on this map; added to startingThreatLevel to give CurrentThreatLevel.
    /// </summary>
    public int extraThreatLevel;
    /// <summary>
    /// Counts raids cleared on this map; it sets the first-raid wave count and the next raid
    /// number.
    /// </summary>
    public int defeatedRaids;
    public HashSet<ActiveRaid.State> activeRaids = new HashSet<ActiveRaid.State>();
    public HashSet<PlannedRaid.State> visibleRaids = new HashSet<PlannedRaid.State>();
    public RaidTimeManager.State raidTimeManager;
    public RaidTimeManager.State miniRaidTimeManager;
    public RaidTimeManager.State threatTimeManager;
    public bool isRaidActive;

    [NonSerialized]
    public float nextWarnTime;
  }
}}

/*
 * Builds every gameplay system from a saved GameState and then drives them each frame as the
 * scene's single SystemsManager. InitializeSystems must run once before Update does anything. It
 * creates the managers in dependency order and shares the ModifiersManager, InputManager and
 * MapManager among them. Update handles Esc through windows, panels and then the game menu,
 * toggles the hidden debug tools, and calls SimulateSystems, which ticks each system with the
 * simulation and unscaled frame times from TimeManager. Focus-loss pausing, the win and lose
 * panels, saving before quit, and a coroutine that unlocks tribes once thresholds are reached are
 * handled here too.
 */
using UnityEngine;
using UnityEngine.SceneManagement;
using System.Linq;
using System.Collections.Generic;
using RalsaNo.State;
using Infrastructure;
using UnityEngine.Profiling;
using System.Collections;
using UnityEngine.UI;
using System;
using System.Text;

//REFERENCIAS:
//SystemsManager es llamado desde la GameScene
//Hace puente entre las escenas e inicializa los sistemas principales
// Y tmb setea los booleanos de input segun el input mode en el que estamos
namespace RalsaNo
{
	public class SystemsManager : MonoBehaviour
	{
		#region Public Serialized Properties

		[Header("Scene Camera")]
		[SerializeField] private CameraScript cameraScript;
		[Header("HUD panels")]
		[SerializeField] private HudScript hudScript;
		[SerializeField] private Transform windowsParent;
		[SerializeField] private Transform messagesParent;
		[SerializeField] private GameObject loadingPanel;
		[SerializeField] public GameObject gameoverPanel;
		[SerializeField] public GameObject winPanel;
		[SerializeField] public GameObject winTextPanel;
		[SerializeField] public ScorePanelScript scorePanel;

		[SerializeField] public GameObject savingMessagePanel;
		/// <summary>
		/// Passed straight into the MapManager constructor during InitializeSystems.
		/// </summary>
		[SerializeField] private UnityEngine.Camera[] visionCameras = new UnityEngine.Camera[0];
		/// <summary>
		/// ToggleUI sets GameObject entries active or inactive and enables or disables Behaviour
		/// entries; any other object type in this array is skipped.
		/// </summary>
		[SerializeField] private UnityEngine.Object[] uiObjects = new UnityEngine.Object[0];

		[SerializeField] public Button gameoverButton;
		[SerializeField] public Button winButton;
		[SerializeField] public MinimapCameraScript minimapCameraScript;
		[SerializeField] public GameObject pauseFrame;

		#endregion

		/// <summary>
		/// Set in Awake and again in InitializeSystems; OnDestroy clears it only while it still
		/// points at this instance, so a rejected duplicate cannot null out the live one.
		/// </summary>
		public static SystemsManager Instance => _instance;

		public RalsaNo.State.GameState GameState { get; protected set; }

		public PubsubManager PubsubManager => pubsubManager;
		public InputManager InputManager => inputManager;
		public SaveGameSystem SaveSystem => saveSystem;

		public ObjectIdsManager ObjectIdsManager => objectIdsManager;
		public ObjectIdsManager UnitIdsManager => unitIdsManager;
		public TimeManager TimeManager => timeManager;
		public ModifiersManager ModifiersManager { get; protected set; }
		public PermanentModifiersManager PermanentModifiersManager { get; protected set; }
		public CouncilManager CouncilManager { get; protected set; }
		public DifficultyManager DifficultyManager { get; protected set; }
		public StatusEffectsSystem StatusEffectsSystem { get; protected set; }
		public EconomyManager EconomyManager => economyManager;
		public MapManager MapManager => mapManager;
		public BuildManager BuildManager => buildManager;
		public CameraScript CameraScript => cameraScript;
		public SelectionManager SelectionManager { get; private set; }
		public ActiveAbilitiesManager ActiveAbilitiesManager { get; private set; }
		public AchievementsManager AchievementsManager { get; private set; }
		public GlobalStorageSystem GlobalStorageSystem => globalStorageSystem;
		public AmmoManager AmmoManager { get; private set; }
		public TotalInventorySystem TotalInventory => totalInventory;
		public EconomyBalanceSystem EconomyBalanceSystem { get; private set; }
		public ResearchManager ResearchManager { get; private set; }
		public ArcheologyManager ArcheologyManager { get; private set; }
		public PassiveIncomeSystem PassiveIncomeSystem { get; private set; }
		public ScrapManager ScrapManager { get; private set; }
		public CraftingManager CraftingManager { get; private set; }
		public CitySizeManager CitySizeManager { get; private set; }
		public AttackEffectsManager AttackEffectsManager { get; private set; }
		public ScoreManager ScoreManager { get; private set; }
		public ManagementModeSystem ManagementModeSystem { get; protected set; }

		public BuildingAttackedWarningManager BuildingAttackedWarningManager { get; protected set; }

		public PanelManagerScript PanelManager { get; private set; }
		// HELP: Use only for data purposes to get messages from config. Best way to show messages is to use pubsub messages
		public MessageSystem MessageSystem { get; private set; }
		public CursorManager CursorManager { get; private set; }
		public MissionSystem MissionSystem { get; private set; }
		public PopupMessageSystem PopupMessageSystem { get; private set; }

		public InputModeSystem ActiveInputMode => activeInputMode;
		public HudScript Hud => hudScript;
		/// <summary>
		/// Looks up the component on every access, and Update reads it each frame.
		/// </summary>
		public LoadingScreenScript LoadingScreen => loadingPanel.GetComponent<LoadingScreenScript>();
		public bool WasDefaultInputAtStart { get; protected set; }
		/// <summary>
		/// Resolved from GameState.tribeKey on every access.
		/// </summary>
		public TribeType Tribe => TypesManager.GetByKeyWithNull<TribeType>(GameState.tribeKey);

		public ScriptPlayManager scriptPlayer;

		public bool pauseTransport = false;

		public bool WasPlayerDisabled { get; set; }
		public bool WasCartPicked { get; set; }

		/// <summary>
		/// Update sets this to true on Cancel before any system is simulated. A window or panel
		/// that consumes Esc clears it. If it is still true one frame later, HandleEscNextFrame
		/// opens the game menu.
		/// </summary>
		public bool EscClickedAndNotHandled { get; set; }
		/// <summary>
		/// Recomputed each SimulateSystems call: true only while the tutorial is unfinished and the
		/// city size index is 0 or below.
		/// </summary>
		public bool PauseThreatAndRaidTime { get; private set; }

		public string startConfig;

		public int currentLaunchSeed;

		public static MapCreationData createData;

		public bool isGameOver;

		/// <summary>
		/// Real-time seconds since startup, stamped one frame after initialization; WantsToQuit
		/// compares it against GameConfig.QuitAutosaveCooldown.
		/// </summary>
		public float lastGameTimeOnSave;

		private static SystemsManager _instance;
		/// <summary>
		/// Stays false until InitializeSystems completes; until then Update returns early, and
		/// afterwards a second InitializeSystems call is rejected.
		/// </summary>
		private bool initialized;

		private PubsubManager pubsubManager;
		private InputManager inputManager;
		private TimeManager timeManager;
		private EconomyManager economyManager;
		private ObjectIdsManager objectIdsManager;
		private ObjectIdsManager unitIdsManager;
		private MapManager mapManager;
		private InputModeSystem activeInputMode;
		/// <summary>
		/// SetActiveInputMode gives this mode no deactivate callback, while every other mode gets
		/// ResumeDefaultInputMode as its callback.
		/// </summary>
		private InputModeSystem defaultInputMode = null!;
		private SaveGameSystem saveSystem = null!;
		private PlayerCharacter playerCharacter;
		public GlobalStorageSystem globalStorageSystem = null!;
		private TotalInventorySystem totalInventory;
		public WarningsSystem warningsSystem;
		private BuildManager buildManager;

		protected bool uiEnabled = true;

		// DEBUG -- Shift + ~ (x3) para abrir/cerrar ventana

		public DebugTools debugTools = new DebugTools();

		/// <summary>
		/// Counts Shift+tilde presses. Three presses, each less than a second apart, toggle the
		/// debug tools.
		/// </summary>
		private int debugKey = 0;
		/// <summary>
		/// Unscaled-time countdown reset to 1 on each counted press; once it drops below zero, the
		/// next frame resets debugKey.
		/// </summary>
		private float debugCd = 0f;
		/// <summary>
		/// True only when losing focus caused the system pause, so regaining focus never lifts a
		/// pause that was already active.
		/// </summary>
		private bool unfocusPaused = false;
		/// <summary>
		/// Set by QuitAfterSave so that the quit request issued after saving passes through
		/// WantsToQuit.
		/// </summary>
		private bool savedBeforeQuit = false;
		/// <summary>
		/// Lets SimulateSystems deactivate management mode on the first simulated frame only.
		/// </summary>
		private bool setDefaultManagementMode = false;

		#region MonoBehaviour Events

		/// <summary>
		/// Rejects a second SystemsManager before it can touch the FPS settings or the static
		/// instance.
		/// </summary>
		private void Awake()
		{
			if(_instance != null && _instance != this)
			{
				Debug.LogException(new LoggedException($"Duplicate SystemsManager"));
				Destroy(gameObject);
				return;
			}

			SetFpsLimit();

			SettingsWindowScript.InitGameSettings();
			Debug.Log($"Start aa: {QualitySettings.antiAliasing}");

			_instance = this;
		}

		private void Update()
		{
			if(!initialized)
				return;

			if(isGameOver)
				return;

			if(LoadingScreen.IsLoading)
				return;

			// The flag is raised before SimulateSystems so that systems ticked this frame, and the
			// close logic further down, get a chance to clear it before the deferred game-menu
			// check.
			if(inputManager.IsKeyDown(KeyId.Cancel))
			{
				EscClickedAndNotHandled = true;

				StartCoroutine(HandleEscNextFrame());
			}

			// Taken before simulation, so it reflects the input mode at the start of this frame.
			WasDefaultInputAtStart = ActiveInputMode is DefaultInputMode && !HudConstructionMenusScript.Instance.IsOpen;

			SimulateSystems();

			// Expires the press sequence: if more than a second of unscaled time passes without a
			// press, the count returns to 0.
			if(debugCd < 0) debugKey = 0;
			else debugCd -= Time.unscaledDeltaTime;

			if(Input.GetKey(KeyCode.LeftShift))
			{
				if(Input.GetKeyDown(KeyCode.Tilde) || Input.GetKeyDown(KeyCode.BackQuote))
				{
					debugKey++;
					debugCd = 1;
				}
			}

			// Runs on the same key press as the block above, so the press that raises debugKey to
			// 3 toggles the tools at once. Trace: press 1 gives 1, press 2 gives 2, press 3 gives
			// 3, which toggles and resets debugKey to 0.
			if(Input.GetKey(KeyCode.LeftShift))
			{
				if(Input.GetKeyDown(KeyCode.Tilde) || Input.GetKeyDown(KeyCode.BackQuote))
				{
					if(debugKey >= 3)
					{
						debugKey = 0;
						debugCd = 0;
						DebugSettings.Instance.enableDebugTools = !DebugSettings.Instance.enableDebugTools;
						if(DebugSettings.Instance.enableDebugTools)
							DebugToolsWindowScript.Instance?.Open();
						else
							DebugToolsWindowScript.Instance?.Close();
						Debug.Log($"Toggled debug tools: {DebugSettings.Instance.enableDebugTools}");
					}
				}
			}

			if(DebugSettings.Instance.enableDebugTools)
				debugTools.SimulateDebugTools();

			// Esc is resolved in order: first the topmost window if it can close. If nothing
			// handled it, an open panel is closed when allowed. The flag is cleared whenever a
			// panel is open, even one that refuses to close, so that Esc never falls through to
			// the game menu.
			if(inputManager.IsKeyDown(KeyId.Cancel))
			{
				var topWindow = OpenWindowsManager.Instance.GetLastOpenedWindow();
				if(topWindow != null)
				{
					if(topWindow.CanClose)
					{
						topWindow.Close();
						EscClickedAndNotHandled = false;
					}
				}

				if(EscClickedAndNotHandled && PanelManager.IsPanelOpen)
				{
					if(PanelManager.CurrentOpenPanel.CanClose)
						PanelManager.ClosePanel();

					EscClickedAndNotHandled = false;
				}
			}
		}

		void OnApplicationFocus(bool focusStatus)
		{
			// Runs before the TimeManager check, so mouse confinement is reapplied even before the
			// systems exist.
			SettingsWindowScript.SetMouseConfinement();

			if(this.TimeManager == null)
				return;

			if(SettingsWindowScript.IsPauseOnLoseFocus)
			{
				if(!focusStatus) // el jugador desenfoco el juego
				{
					if(!this.TimeManager.IsSystemPaused)
					{
						this.TimeManager.SystemPause();
						unfocusPaused = true;
					}
				}
				else if(unfocusPaused)
				{
					this.TimeManager.SystemUnpause();
				}
			}

			// Any focus gain clears the flag, so a later unfocus is evaluated fresh.
			if(focusStatus) unfocusPaused = false;
		}

		private void OnDestroy()
		{
			if(_instance == this)
			{
				_instance = null;
			}

			// Stops the city map and releases the InputManager created in InitializeSystems.
			MapManager?.CityMap?.Stop();
			InputManager.ClearInstance();
		}

		protected IEnumerator HandleEscNextFrame()
		{
			// The one-frame wait lets everything else that runs on the same frame as the Esc press
			// clear the flag first.
			yield return null;

			if(EscClickedAndNotHandled)
				PanelManager.OpenGameMenu();
		}

		#endregion

		/// <summary>
		/// Builds all systems from gameState in dependency order: managers that take
		/// ModifiersManager come after it, the player character after the city map,
		/// SelectionManager after PanelManager, and the default input mode after SelectionManager.
		/// Reordering these steps can hand a constructor a system that does not exist yet.
		/// </summary>
		public void InitializeSystems(GameState gameState, Action createMap = null)
		{
			if(initialized)
			{
				Debug.LogException(new LoggedException($"Trying to intialize systems manager twice"));
				return;
			}

			if(_instance != null && _instance != this)
			{
				Debug.LogException(new LoggedException($"Duplicate SystemsManager"));
				Destroy(gameObject);
				return;
			}

			_instance = this;

			GameState = gameState;

			pubsubManager = PubsubManager.Instance;
			inputManager = InputManager.CreateInstance();

			// Objects and units get separate id managers, each restored from its own saved state.
			objectIdsManager = new ObjectIdsManager(gameState.objectIdsManagerState);
			unitIdsManager = new ObjectIdsManager(gameState.unitIdsManagerState);
			ModifiersManager = new ModifiersManager(gameState.modifiersManagerState);
			PermanentModifiersManager = new PermanentModifiersManager(gameState.permanentModifiersState, ModifiersManager);
			CouncilManager = new CouncilManager(gameState.councilManagerState, ModifiersManager);
			DifficultyManager = new DifficultyManager(gameState.difficultyManagerState, ModifiersManager);
			AchievementsManager = new AchievementsManager(gameState.achievements);
			TribeType tribe = TypesManager.GetByKeyWithNull<TribeType>(GameState.tribeKey);
			// Tribe modifiers are set after the permanent, council and difficulty managers are
			// built, but before their ApplyActiveModifiers calls further down.
			ModifiersManager.SetModifiers(null, tribe.Modifiers, true, true);
			timeManager = new TimeManager(gameState.timeManagerState);
			economyManager = new EconomyManager(timeManager);
			ResearchManager = ResearchManager.Instance = new ResearchManager(gameState.researchManagerState, this);
			ArcheologyManager = new ArcheologyManager(gameState.archeologyManagerState);
			PassiveIncomeSystem = new PassiveIncomeSystem(gameState.passiveIncomeState);
			ScrapManager = new ScrapManager();
			CraftingManager = new CraftingManager(gameState.craftingManagerState, this);
			ScoreManager = new ScoreManager(gameState.scoreManagerState);
			globalStorageSystem = new GlobalStorageSystem(gameState.globalStorageSystemState);
			AmmoManager = new AmmoManager();
			MessageSystem = new MessageSystem(messagesParent);
			PopupMessageSystem = new PopupMessageSystem();
			MissionSystem = new MissionSystem(gameState.missionSystemState);
			StatusEffectsSystem = new StatusEffectsSystem(gameState.statusEffectsState, ModifiersManager);
			MapInstance.SystemReferences mapSystemReferences = GetMapSystemReferences();
			// The references are created from this instance at this point, after the managers
			// above have been assigned.
			mapManager = new MapManager(gameState.mapManagerState, mapSystemReferences, visionCameras);

			// When the saved map state yields no CityMap, the caller's createMap must build one,
			// because every later step reads mapManager.CityMap.
			if(mapManager.CityMap == null)
				createMap();

			cameraScript.Initialize(inputManager, pubsubManager);

			minimapCameraScript.Initialize();

			saveSystem = new SaveGameSystem(gameState, inputManager);
			ActiveAbilitiesManager = new ActiveAbilitiesManager(gameState.activeAbilitiesManagerState);
			// The player character needs the city map, so it is created only after map creation.
			playerCharacter = new PlayerCharacter(gameState.playerCharacterState, inputManager, mapManager.CityMap);
			PubsubManager.DispatchPlayerCharacterSet(playerCharacter);

			// These post-initialization passes run once the map and all modifier-related managers
			// exist.
			mapManager.CityMap.ApplyTraitModifiers();
			ResearchManager.InitAfterCaching();
			ArcheologyManager.InitAfterCaching();
			DifficultyManager.ActivateDifficultyPostInitialization();
			PermanentModifiersManager.ApplyActiveModifiers();
			CouncilManager.ApplyActiveModifiers();
			ManagementModeSystem = new ManagementModeSystem();
			
			// The panel manager is created at runtime as a child of this object rather than
			// assigned in the inspector.
			var panelManagerObj = new GameObject("PanelManager");
			PanelManager = panelManagerObj.AddComponent<PanelManagerScript>();
			panelManagerObj.transform.SetParent(this.transform);

			PanelManager.Initialize(playerCharacter, windowsParent);

			SelectionManager = new SelectionManager(PanelManager);

			CursorManager = new CursorManager();

			buildManager = new BuildManager(gameState.buildManagerState, inputManager, mapManager);

			defaultInputMode = new DefaultInputMode(inputManager, SelectionManager);
			// activeInputMode is still null here, so this always switches to the default mode.
			ResumeDefaultInputMode();

			EconomyBalanceSystem = new EconomyBalanceSystem(mapManager);
			totalInventory = new TotalInventorySystem(globalStorageSystem, EconomyBalanceSystem, mapManager, pubsubManager);
			CitySizeManager = new CitySizeManager();
			AttackEffectsManager = new AttackEffectsManager();
			warningsSystem = new WarningsSystem(this);
			BuildingAttackedWarningManager = new BuildingAttackedWarningManager();

			hudScript.Initialize(this);

			// Set only after the HUD is initialized; Update starts simulating from the next frame.
			initialized = true;
			Debug.Log($"Systems Initialized");

			WasPlayerDisabled = false;

			WasCartPicked = false;

			// Deferred by one frame, so the quit-autosave cooldown is measured from when the first
			// frame has run.
			Utils.RunNextFrame(() => lastGameTimeOnSave = Time.realtimeSinceStartup);

			// This coroutine loops for as long as this component runs it.
			StartCoroutine(CheckTribeUnlocksCoroutine());
		}

		/// <summary>
		/// The current mode is deactivated only if it reports itself active. A non-default mode
		/// receives ResumeDefaultInputMode as its callback, so ending it returns control to the
		/// default mode. The default mode receives null, so it never re-enters itself.
		/// </summary>
		public void SetActiveInputMode(InputModeSystem inputMode)
		{
			if((activeInputMode != null) && (activeInputMode.IsActive))
			{
				activeInputMode.DeactivateMode();
			}

			activeInputMode = inputMode;

			var deactivateCallback = (inputMode == defaultInputMode) ? null : (Action)ResumeDefaultInputMode;
			inputMode.ActivateMode(deactivateCallback);
		}

		/// <summary>
		/// Resets the config to the given data paths, then reloads GameScene so that a fresh
		/// SystemsManager initializes against it.
		/// </summary>
		public static void RestartWithDataset(IEnumerable<string> dataPaths)
		{
			GameConfig.ResetConfig(dataPaths);
			SceneManager.LoadScene("GameScene");
		}

		public MapInstance.SystemReferences GetMapSystemReferences()
			=> new MapInstance.SystemReferences(this);

		public void ToggleUI()
		{
			// Flips the last state that was applied.
			ToggleUI(!uiEnabled);
		}

		public void ToggleUI(bool val)
		{
			foreach(var ob in uiObjects)
			{
				if(ob is GameObject go)
				{
					go.SetActive(val);
				}
				else if(ob is Behaviour behav)
				{
					behav.enabled = val;
				}
			}

			uiEnabled = val;
		}


		/// <summary>
		/// Ends the run: the ironman save is deleted, time is paused, the score panel is shown, and
		/// the button returns to the title screen without saving.
		/// </summary>
		public void SetGameOver()
		{
			AnalyticsManager.LogGenericEvent("Milestone:GameOver");

			AudioManager.Instance.MusicManager.PlayOnce("lose-music");
			AudioManager.Instance.MusicManager.DisableDefaultPlayer();

			if(GameUtils.IsIronmanMode)
			{
				saveSystem.DeleteIronman();
			}

			isGameOver = true;
			gameoverPanel.SetActive(true);

			gameoverButton.SetOnClick(() =>
			{
				GameMenuWindowScript.BackToTitleScreenNoSave();
			});

			timeManager.SystemPause();

			ActivateScore();
		}

		/// <summary>
		/// The win button advances in three clicks. The first shows the win text. The second hides
		/// the text and shows the score. The third hides the win panel and score and unpauses; on
		/// static maps it then goes to the title screen, and otherwise it asks whether to continue.
		/// gameWon is recorded only when maps are not static.
		/// </summary>
		public void SetGameWon()
		{
			AnalyticsManager.LogGenericEvent("Milestone:GameWon");

			ScoreManager.Instance.GameWon();
			AudioManager.Instance.MusicManager.PlayOnce("win-music");
			AudioManager.Instance.MusicManager.DisableDefaultPlayer();
			isGameOver = true;

			AchievementsManager.SetAchievement("won-game");
			AchievementsManager.SetAchievement("won-game-challenging");
			AchievementsManager.SetAchievement("won-game-economy");

			if(!GameUtils.HasStaticMaps())
				GameState.gameWon = true;

			winPanel.SetActive(true);

			// Each stage calls SetOnClick with the handler for the next stage.
			winButton.SetOnClick(() =>
			{
				winButton.SetOnClick(() =>
				{
					winButton.SetOnClick(() =>
					{
						winPanel.SetActive(false);
						scorePanel.gameObject.SetActive(false);
						timeManager.SystemUnpause();

						if(GameUtils.HasStaticMaps())
						{
							GameMenuWindowScript.BackToTitleScreenNoSave();
						}
						else
						{
							PanelManagerScript.OpenYesNoWindow("continue-after-winning", (cont) =>
							{
								if(cont)
								{
									timeManager.SystemUnpause();
									// Continuing clears isGameOver, so Update resumes simulating.
									isGameOver = false;
								}
								else
								{
									if(GameUtils.IsIronmanMode)
									{
										// Ironman runs save before leaving; other modes leave
										// without saving.
										saveSystem.IronmanSave(() =>
										{
											GameMenuWindowScript.BackToTitleScreenNoSave();
										});
									}
									else
									{
										GameMenuWindowScript.BackToTitleScreenNoSave();
									}
								}
							});
						}
					});
					winTextPanel.SetActive(false);
					ActivateScore();
				});
				winTextPanel.SetActive(true);
			});

			timeManager.SystemPause();
		}

		public void ResumeDefaultInputMode()
		{
			// Skips the switch when the default mode is already active, so it does not deactivate
			// and reactivate itself.
			if(activeInputMode == defaultInputMode)
				return;

			SetActiveInputMode(defaultInputMode);
		}

		/// <summary>
		/// Returns false to hold a quit while saving. QuitAfterSave marks savedBeforeQuit and calls
		/// Application.Quit one frame later, so the second call skips saving, stops the city map
		/// and returns true. Example: with a hypothetical cooldown of 60 s and a last save at 500
		/// s, a quit at 540 s skips the autosave and quits next frame.
		/// </summary>
		public bool WantsToQuit()
		{
			Debug.Log($"WantsToQuit. savedBeforeQuit: {savedBeforeQuit}");
			if(!savedBeforeQuit && saveSystem != null && saveSystem.CanSave)
			{
				try
				{
					if(GameUtils.IsIronmanMode)
					{
						Debug.Log($"IronmanSave");
						saveSystem.IronmanSave(QuitAfterSave);
					}
					else
					{
						if(Time.realtimeSinceStartup >= lastGameTimeOnSave + GameConfig.QuitAutosaveCooldown)
						{
							Debug.Log($"AutoSave");
							saveSystem.AutoSave(true, QuitAfterSave);
						}
						else
						{
							Debug.Log($"Last save was recent. No autosave");
							QuitAfterSave();
							// Even without saving, the quit is deferred to the next frame through
							// QuitAfterSave.
							return false;
						}
					}
				}
				catch(Exception e)
				{
					// If saving throws, the quit still goes ahead through QuitAfterSave.
					Debug.LogException(e);
					QuitAfterSave();
					return false;
				}
				Debug.Log($"Not quitting");
				// The save's callback will request the quit again once it finishes.
				return false;
			}
			MapManager?.CityMap?.Stop();
			return true;

			void QuitAfterSave()
			{
				Debug.Log($"QuitAfterSave");
				savedBeforeQuit = true;
				Utils.RunNextFrame(() =>
				{
					Debug.Log($"Application.Quit");
					Application.Quit();
				});
			}
		}

		public static void SetFpsLimit()
		{
			// The FPS preference is stored as a string and parsed into an int, defaulting to "30";
			// int.Parse throws a FormatException if the stored text is not a number. The vsync
			// preference defaults to 1.
			int fpsLimit = int.Parse(PlayerPrefs.GetString("~PREF~fps-limit", "30"));
			int vsync = PlayerPrefs.GetInt("~PREF~vsync", 1);
			Application.targetFrameRate = fpsLimit;
			QualitySettings.vSyncCount = vsync;
			Debug.Log($"Setting target FPS to: {fpsLimit}, vsync: {vsync}");
		}

		private void ActivateScore()
		{
			// Binds the panel to the current city map and score before showing it.
			scorePanel.Initialize(MapManager.CityMap, ScoreManager);
			scorePanel.gameObject.SetActive(true);
		}

		#region Updates

		/// <summary>
		/// TimeManager is simulated first so the frame times read below are current, and input is
		/// simulated next. The remaining systems share the same simDeltaTime and unscaledDeltaTime.
		/// Time-passed and cycle-changed events are dispatched after the active input mode runs,
		/// and save, HUD and audio run last.
		/// </summary>
		private void SimulateSystems()
		{
			timeManager.Simulate();

			inputManager.Simulate();  // Especially needed to get unscaled deltatime for hud

			// Example: with the tutorial unfinished and CurrentSizeIndex 0 this is true; reaching
			// index 1 or finishing the tutorial makes it false.
			PauseThreatAndRaidTime = !GameState.tutorialFinished && CitySizeManager.CurrentSizeIndex < 1;

			float simDeltaTime = timeManager.simulationFrameTime;
			float unscaledDeltaTime = timeManager.unscaledFrameTime;

			// Time in game is accumulated only while the game menu is closed.
			if(!PanelManager.IsGameMenuOpen)
				QuitFeedbackPopup.IncreaseTimeInGame(unscaledDeltaTime);

			AnalyticsManager.OnGameUpdate(simDeltaTime, unscaledDeltaTime);

			ModifiersManager.Simulate(simDeltaTime, unscaledDeltaTime);
			economyManager.Simulate(simDeltaTime);
			mapManager.Simulate(simDeltaTime, unscaledDeltaTime);
			globalStorageSystem.Simulate(simDeltaTime);
			CraftingManager.Simulate(simDeltaTime, unscaledDeltaTime);
			ArcheologyManager.Simulate(simDeltaTime, unscaledDeltaTime);
			PassiveIncomeSystem.Simulate(simDeltaTime, unscaledDeltaTime);
			EconomyBalanceSystem.Simulate(simDeltaTime, unscaledDeltaTime);
			ManagementModeSystem.Simulate(simDeltaTime, unscaledDeltaTime);
			StatusEffectsSystem.Simulate(simDeltaTime, unscaledDeltaTime);
			ActiveAbilitiesManager.Simulate(simDeltaTime, unscaledDeltaTime);
			playerCharacter.Simulate(simDeltaTime, unscaledDeltaTime);
			cameraScript.Simulate(simDeltaTime, unscaledDeltaTime);
			MessageSystem.Simulate(unscaledDeltaTime);

			activeInputMode.Simulate(simDeltaTime, unscaledDeltaTime);

			pubsubManager.DispatchTimePassed(simDeltaTime, unscaledDeltaTime);

			// The cycle-changed event fires only on frames where TimeManager reports that a cycle
			// passed.
			if(timeManager.cyclePassed)
				pubsubManager.DispatchCycleChanged(timeManager.CycleNumber);

			totalInventory.Simulate(simDeltaTime);
			CitySizeManager.Simulate(simDeltaTime, unscaledDeltaTime);
			CouncilManager.Simulate(simDeltaTime, unscaledDeltaTime);
			AttackEffectsManager.Simulate(simDeltaTime, unscaledDeltaTime);

			scriptPlayer?.Simulate(simDeltaTime, unscaledDeltaTime);

			MissionSystem.Simulate(simDeltaTime, unscaledDeltaTime);

			PopupMessageSystem.Simulate(simDeltaTime, unscaledDeltaTime);

			warningsSystem.Simulate(simDeltaTime, unscaledDeltaTime);
			BuildingAttackedWarningManager.Simulate(simDeltaTime, unscaledDeltaTime);
			saveSystem.Simulate(simDeltaTime, unscaledDeltaTime);
			Hud.Simulate(simDeltaTime, unscaledDeltaTime);
			AudioManager.Instance.Simulate(simDeltaTime, unscaledDeltaTime);

			// Runs once, after the first full tick, so the game starts with management mode
			// deactivated.
			if(!setDefaultManagementMode)
			{
				ManagementModeSystem.DeactivateMode();
				setDefaultManagementMode = true;
			}
		}

		#endregion

		/// <summary>
		/// Checks three unlock conditions every real-time second, which Time.timeScale does not
		/// affect. Each check is skipped once its tribe is unlocked. Thresholds: 3000 funds in
		/// global inventory, where 2999 does not unlock; power produced strictly above 600, where
		/// exactly 600 does not unlock; and an expanded amount of at least 5.
		/// </summary>
		private IEnumerator CheckTribeUnlocksCoroutine()
		{
			var dreamWeaversTribe = TypesManager.GetByKeyWithNull<TribeType>("dreamweavers");
			var fluxType = TypesManager.GetByKeyWithNull<ItemType>("funds");
			var teslacratTribe = TypesManager.GetByKeyWithNull<TribeType>("electric");
			var powerType = TypesManager.GetByKeyWithNull<ItemType>("power");
			var buildersTribe = TypesManager.GetByKeyWithNull<TribeType>("builders");
			while(true)
			{
				yield return new WaitForSecondsRealtime(1f);

				if(!dreamWeaversTribe.IsUnlocked)
				{
					if(globalStorageSystem.GlobalInventory.GetItemCount(fluxType) >= 3000)
					{
						dreamWeaversTribe.UnlockTribe();
					}
				}

				if(!teslacratTribe.IsUnlocked)
				{
					if(this.EconomyBalanceSystem.Produced.values.GetOrDefault(powerType, 0) > 600f)
					{
						teslacratTribe.UnlockTribe();
					}
				}
				if (!buildersTribe.IsUnlocked) {
					if (this.MapManager.CityMap.CityManager.CityQuadManager.ExpandedAmout >= 5f) {
						buildersTribe.UnlockTribe();
					}
				}
			}
		}

	}
}

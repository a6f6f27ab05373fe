/*
 * Collects developer cheats and shortcuts: giving and removing items, placing objects and units,
 * resetting tutorials, spawning raids, and changing camera, time, difficulty and threat settings.
 * The public methods can be called directly, for example from a debug window, and
 * SimulateDebugTools also polls hotkeys every frame and sends them to the same methods. The
 * debugObjects dictionary is the only state kept between frames. It tracks world objects spawned
 * by a hotkey, so the next press of that hotkey can destroy them.
 */
using System.Linq;
using Infrastructure;
using GameAnalyticsSDK;
using UnityEngine;
using UnityEngine.Events;
using RalsaNo.State;
using System.Collections;
using System.Collections.Generic;

#pragma warning disable 0162


namespace RalsaNo{
	public class DebugTools{

		/// <summary>
		/// Groups spawned debug objects under a string key. For the Ctrl+M island overlay, the
		/// presence of the "mapdebug" key is also its on/off state.
		/// </summary>
		private Dictionary<string, HashSet<GameObject>> debugObjects = new Dictionary<string, HashSet<GameObject>>();

		private int raidNum = 0;
		/// <summary>
		/// Adds 1000 of every item type except research points; RemoveAllItems below takes away
		/// 9999 of each in the same way.
		/// </summary>
		public void GiveAllItems()
		{
			foreach(ItemType itemType in Infrastructure.TypesManager.Instance.GetAllEntities<ItemType>())
			{
				if (itemType.Key != "research-points")
					GameUtils.GivePlayerItems(itemType, 1000);
			}
		}
		public void RemoveAllItems()
		{
			foreach (ItemType itemType in Infrastructure.TypesManager.Instance.GetAllEntities<ItemType>())
			{
				if (itemType.Key != "research-points")
					GameUtils.RemoveSharedCosts(itemType, 9999);
			}
		}

		public void GiveSpecificItem()
		{
            var panelManager = SystemsManager.Instance.PanelManager;
			MyContainer<ItemInstance> containerGiven = new MyContainer<ItemInstance>();
			HashSet<ItemType> inputItemTypes = new HashSet<ItemType>();
			// Collects every item type that some crafting recipe produces. Below, a crafted type
			// is listed only if ShowInGamepedia is true, while uncrafted types are always listed.
			foreach (CraftingType otherCraftingType in TypesManager.Instance.GetAllEntities<CraftingType>())
			{
				inputItemTypes.Add(((IHasItemType)otherCraftingType.CraftedItem).ItemType);
			}
			foreach(ItemType itemType in Infrastructure.TypesManager.Instance.GetAllEntities<ItemType>())
			{
				if (itemType.Key != "research-points" && (itemType.ShowInGamepedia || !inputItemTypes.Contains(itemType)))
					containerGiven.Add(new ItemInstance(new ItemInstanceState(itemType.Id, GameUtils.GetPlayerItemAmount(itemType))));
			}
			var window = panelManager.ShowItemListMiniWindow("Select Item", Utils.MakeArray<ItemListWindowScript.Element>(new ItemListWindowScript.ItemsElement(){contents = containerGiven}), (x) => {
				ItemInstance itemInstance = (ItemInstance)x;
				ItemType scopedItemType = itemInstance.ItemType;
				return new UnityActions(){onClick = () => {
					// GetTransferAmount receives 1000 as its base. The entry's amount is raised by
					// the same value, so the open list stays in step with the player's stock
					// without being rebuilt.
					int transferAmount = GameUtils.GetTransferAmount(1000);
					GameUtils.GivePlayerItems(scopedItemType, transferAmount);
					itemInstance.SetAmount(itemInstance.Amount + transferAmount);
				}};}
			);

			window.SetLarge();
			CoroutineRunner.Instance.StartCoroutine(PinWindowAnchor());
			// Each frame while the window is open, this resets anchors and pivot to (1, 0) and the
			// offset to zero. That pins the window's bottom-right corner to the bottom-right of
			// its parent, even if other code moves it.
			IEnumerator PinWindowAnchor()
            {
				// Patch for GIVE item window - reset Anchor to BottomRight
				while (window.IsOpen)
				{
					RectTransform windowRect = window.transform as RectTransform;
					var pivot = new Vector2(1f, 0f);
					windowRect.anchorMax = pivot;
					windowRect.anchorMin = windowRect.pivot = pivot;
					windowRect.anchoredPosition = Vector2.zero;
					yield return null;
				}
			}
		}

		public void ActivateTutorialMission()
		{
			PanelManagerScript.OpenStringInput("Mission ID", "Enter mission ID", "", (missionId) => {
				MissionSystem.Instance.ForceActivateMission(missionId);
			});
			
		}
		public void ResetTutorialsSituational()
		{
			// The two tutorial resets differ only in the flag passed to ResetTutorial. Both clear
			// tutorialsDisabled so tutorials can show again.
			MissionSystem.Instance.ResetTutorial(true);
			SystemsManager.Instance.GameState.tutorialsDisabled = false;
		}
		public void ResetTutorialsAll()
		{
			MissionSystem.Instance.ResetTutorial(false);
			SystemsManager.Instance.GameState.tutorialsDisabled = false;
		}

		public void DebugEquipment(){
			GameUtils.GivePlayerItems(TypesManager.GetByKeyWithNull<ItemType>("debugranged"), 1);
			// The item is given before it is equipped, so the player owns the debug weapon and
			// armor that the Equip calls refer to.
			PlayerCharacter.Instance.PlayerEquipment.EquipWeapon(TypesManager.GetByKeyWithNull<ItemType>("debugranged"), 1, true);
			GameUtils.GivePlayerItems(TypesManager.GetByKeyWithNull<ItemType>("debugarmor"), 1);
			PlayerCharacter.Instance.PlayerEquipment.EquipItem(TypesManager.GetByKeyWithNull<ItemType>("debugarmor"), "armor", 0);
		}

		public void AddObject()
		{
			InputManager inputManager = InputManager.Instance;
			SystemsManager systemsManager = SystemsManager.Instance;
			MapManager mapManager = systemsManager.MapManager;
			PanelManagerScript panelManager = systemsManager.PanelManager;
			// Declared before assignment so the click lambda can capture the variable and close
			// its own panel. The panel is assigned by the time any click can occur.
			TextButtonListPanelScript placePanel = null;
			placePanel = panelManager.ShowTextButtonListPanel(TextUtils.GetText("windows.placeobj.title"), new MyContainer<ITextSlabContent>(TypesManager.Instance.GetAllEntities<MapObjectType>().Cast<ITextSlabContent>()), (x) => {
				return new UnityActions(){onClick = () => {
					// Picking an entry hands placement to an input mode on the displayed map, then
					// closes the list.
					systemsManager.SetActiveInputMode(new PlaceObjectInputMode(inputManager, (MapObjectType)x,
						mapManager.DisplayedMap, mapManager.DisplayedMapScript));
					placePanel.Close();
				}};}
			);

		}
		public void AddUnit()
		{
			InputManager inputManager = InputManager.Instance;
			SystemsManager systemsManager = SystemsManager.Instance;
			MapManager mapManager = systemsManager.MapManager;
			PanelManagerScript panelManager = systemsManager.PanelManager;
			TextButtonListPanelScript placePanel = null;
			placePanel = panelManager.ShowTextButtonListPanel(TextUtils.GetText("windows.placeobj.title"), new MyContainer<ITextSlabContent>(TypesManager.Instance.GetAllEntities<UnitType>().Cast<ITextSlabContent>()), (x) => {
				return new UnityActions(){onClick = () => {
					systemsManager.SetActiveInputMode(new PlaceUnitInputMode(inputManager, (UnitType)x,
						mapManager.DisplayedMap));
					placePanel.Close();
				}};}
			);
		}
		public void ForceDelete()
		{
			InputManager inputManager = InputManager.Instance;
			SystemsManager systemsManager = SystemsManager.Instance;
			systemsManager.SetActiveInputMode(new DeleteObjInputMode(inputManager));
		}

		public void DeleteAllPlayerPrefs()
		{
			PlayerPrefs.DeleteAll();
			Debug.Log("Deleted all player prefs");
		}
		public void ResetDontShowAgain()
		{
			var gameState = SystemsManager.Instance.GameState;
			// copy the list of keys
			var keys = gameState.customVals.Keys.ToArray();
			// do a for-each loop over it
			foreach (var key in keys)
			{
				// The prefix match is case-sensitive. Removing keys is allowed here because the
				// loop walks the copied array, not the live key collection.
				if (key.StartsWith("DontShowAgain_"))
				{
                    gameState.customVals.Remove(key);
                }
			}
		}

		// Tribe/Deputy
		public void LockAllTribes()
		{
			foreach (var tribe in TypesManager.Instance.GetAllEntities<TribeType>())
            {
				tribe.ReLockTribe();
            }
        }
		public void UnlockAllTribes()
		{
			foreach (var tribe in TypesManager.Instance.GetAllEntities<TribeType>())
			{
				tribe.UnlockTribe();
			}
		}

		// Combat
		public void RemoveAllEnemies()
		{
			// Enemies are cleared from the city map, whatever map is displayed.
			var currentMap = SystemsManager.Instance.MapManager.CityMap;
			// so we don't modify while enumerate
			var units = currentMap.UnitsManager.Objects.ToArray();
			foreach (var unit in units)
            {
				if (unit.Type.IsEnemy)
				{
					currentMap.UnitsManager.RemoveObject(unit);
                }
			}
        }

		public void SetFreeCamera( bool val)
		{
			// The flag is written to both DebugSettings and the camera, because the Ctrl+D toggle
			// reads the current state back from DebugSettings.
			DebugSettings.Instance.freeCamera = val;
			CameraScript.Instance.CurrentlyFreeCamera = val;
		}

		public void SetRemoveFogOfWar(bool val)
		{
			DebugSettings.Instance.removeFogOfWar = val;
			CameraScript.Instance.RemoveFogOfWar = val;
		}
		
		public void SpawnRaid()
		{
			var mapManager = SystemsManager.Instance.MapManager;
            // The raid uses the current threat level; SpawnRaidWarning instead creates the
            // incoming-raid event.
            mapManager.CityMap.EnemyRaidSystem.SpawnEnemyRaid(mapManager.CityMap.EnemyRaidSystem.CurrentThreatLevel, 1f);
        }

        public void SpawnRaidWarning()
        {
            var mapManager = SystemsManager.Instance.MapManager;
            mapManager.CityMap.EnemyRaidSystem.CreateIncomingRaidNow();
        }

		public void SpawnMiniRaid()
		{
			var mapManager = SystemsManager.Instance.MapManager;
			mapManager.CityMap.EnemyRaidSystem.SpawnMiniRaid();
		}
		
		// called every frame by update in systems manager
		public void SimulateDebugTools(){
			
			// Each hotkey block below is checked independently, so one frame can fire several of
			// them. For example, Ctrl+Period runs the UI probe here and also raises the threat
			// level in the last block.
			InputManager inputManager = InputManager.Instance;
			SystemsManager systemsManager = SystemsManager.Instance;
			MapManager mapManager = systemsManager.MapManager;
			PanelManagerScript panelManager = systemsManager.PanelManager;
			if (Input.GetKey(KeyCode.LeftControl) && inputManager.IsUnityKeyDown(KeyCode.Period))
			{
				Utils.DebugUiUnderMouse();
			}

			if (Input.GetKey(KeyCode.LeftControl) && inputManager.IsUnityKeyDown(KeyCode.A))
			{
				SpawnMiniRaid();
			}

			// Plain M opens the terrain picker; Ctrl+M is handled separately by the island overlay
			// toggle further down.
			if (!Input.GetKey(KeyCode.LeftControl) && inputManager.IsUnityKeyDown(KeyCode.M))
			{
				TextButtonListPanelScript placePanel = null;
				placePanel = panelManager.ShowTextButtonListPanel(TextUtils.GetText("windows.placeobj.title"), new MyContainer<ITextSlabContent>(TypesManager.Instance.GetAllEntities<TerrainType>().Cast<ITextSlabContent>()), (x) => {
					return new UnityActions(){onClick = () => {
						systemsManager.SetActiveInputMode(new TerrainSetInputMode(inputManager, (TerrainType)x));
						placePanel.Close();
					}};}
				);
			}

			// O and U check no modifier keys, so they also fire while Ctrl or Shift is held.
			if (inputManager.IsUnityKeyDown(KeyCode.O)) {
				AddObject();
			}
			if (inputManager.IsUnityKeyDown(KeyCode.U))
			{
				AddUnit();
			}
			if (Input.GetKey(KeyCode.LeftControl) && inputManager.IsUnityKeyDown(KeyCode.X))
			{
				ForceDelete();
			}

			// With G pressed, Shift gives every item and Ctrl opens the item picker. If both are
			// held, both run; if neither is held, nothing happens.
			if (inputManager.IsUnityKeyDown(KeyCode.G))
			{
				if (inputManager.IsUnityKeyHeld(KeyCode.LeftShift))
					GiveAllItems();
				if (inputManager.IsUnityKeyHeld(KeyCode.LeftControl))
					GiveSpecificItem();
			}

			if (Input.GetKey(KeyCode.LeftControl) && inputManager.IsUnityKeyDown(KeyCode.H) )
			{
				DebugToolsWindowScript.Instance.ToggleOpenClose();
			}

			// Toggle UI (without modifying game state)
			if (inputManager.IsUnityKeyDown(KeyCode.F3) )
			{
				systemsManager.ToggleUI();
			}
			// Script player
			if (inputManager.IsUnityKeyDown(KeyCode.F4) )
			{
				if (Input.GetKey(KeyCode.LeftControl))
				{
					PanelManagerScript.OpenStringInput("Enter script name", "Enter script name", DebugSettings.Instance.scriptPlayerName, (newScriptName) => {
						DebugSettings.Instance.scriptPlayerName = newScriptName;
					});
					Debug.Log("Set script");
					// Returning here skips every later hotkey check for this frame.
					return;
				}
				else
                {
					// The script is looked up in the config under "script-player." plus the stored
					// name. A found script replaces any ScriptPlayManager already set and starts
					// from the current game time.
					var scriptName = "script-player." + DebugSettings.Instance.scriptPlayerName;
					Debug.Log("Playing script: " + DebugSettings.Instance.scriptPlayerName);
					if (GameConfig.Config.HasChild(scriptName))
					{
						systemsManager.scriptPlayer = new ScriptPlayManager(GameConfig.Config.GetChild(scriptName, false), systemsManager, systemsManager.TimeManager.GameTime);
						AudioManager.Instance.MusicManager.PlayOnce("start-music");
					}
                    else
                    {
						Debug.LogError("No script found: " + scriptName);
                    }
				}
			}
			
			// Land Flight
			if (inputManager.IsUnityKeyDown(KeyCode.F8) )
			{
				MapInstance.CurrentMap.TakeoffManager.DoLanding();
			}
			if (Input.GetKey(KeyCode.LeftControl) && inputManager.IsUnityKeyDown(KeyCode.F2) )
			{
				PanelManagerScript.OpenStringInput("Map file name", "Enter map file name", "IslandsMap.data", (mapName)=> {
					// A null or empty name falls back to the same default file name the prompt
					// shows.
					if (string.IsNullOrEmpty(mapName))
						mapName = "IslandsMap.data";
					MapGenSerializeData.SaveToFile(MapInstance.CurrentMap.GenParams, TileMapGenVoronoiIslandsMap.savedIslandMap, MapGenIslandDistributorNew.savedDesignation, mapName);
					// The current build number is saved in PlayerPrefs along with the map file.
					PlayerPrefs.SetInt("~QUCIK-GEN-VER", GameSpecificConnector.GameConfig.VersionBuildNumberInstance);
				});
			}
			if (Input.GetKey(KeyCode.LeftControl) && Input.GetKeyDown(KeyCode.N)){
				DestinationSelectWindowScript.StartFlightProcedure();
			}
			// Shift+V completes every non-hidden research. Ctrl+V completes only the current
			// research, and only when one is active.
			if (Input.GetKey(KeyCode.LeftShift) && Input.GetKeyDown(KeyCode.V) )
			{
				foreach (var researchType in ResearchType.AllNonHidden)
				{
					ResearchManager.Instance.CompleteResearch(researchType);
				}
			}
			if (Input.GetKey(KeyCode.LeftControl) && Input.GetKeyDown(KeyCode.V) && ResearchManager.Instance.CurrentResearch != null)
			{
				ResearchManager.Instance.CompleteResearch(ResearchManager.Instance.CurrentResearch);
			}
			if (Input.GetKey(KeyCode.LeftControl) && Input.GetKeyDown(KeyCode.M))
			{
				// A second Ctrl+M destroys the labels and removes the key, so the next press
				// builds them again.
				if (debugObjects.ContainsKey("mapdebug"))
				{
					foreach (var go in debugObjects["mapdebug"])
					{
						GameObject.Destroy(go);
					}
					debugObjects.Remove("mapdebug");
				}
				else
				{
					var map = mapManager.CityMap.IslandsMap;
					if (map != null)
					{
						var objs = new HashSet<GameObject>();
						var textPrefab = ResourceLoader<DebugWorldTextScript>.GetResource("Prefabs", "DebugWorldTextPrefab");
						// distances is indexed in parallel with islandConnectionPoints. Null
						// points are skipped but i still advances, so each label shows the point's
						// real array index. For example, point 3 shows "3" and then "d = " with
						// distances[3].
						var distances = map.GetDistances(1);
						for (int i = 0; i < map.islandConnectionPoints.Length; i++)
						{
							var cp = map.islandConnectionPoints[i];
							if (cp == null)
								continue;
							var go = GameObject.Instantiate(textPrefab);
							go.transform.position = cp.ToWorldCenter().ToVector3(0);
							// Labels are placed at height 0 and scaled to five times the prefab
							// size.
							go.transform.localScale  = textPrefab.transform.localScale * 5;
							go.SetText(i + "\nd = " + distances[i]);
							objs.Add(go.gameObject);
						}
						debugObjects["mapdebug"] = objs;
					}
				}
			}



			if ((Input.GetKey(KeyCode.LeftControl) && Input.GetKeyDown(KeyCode.Q)))
			{
				var gridPos = inputManager.GetMapMousePosition().ToGridPosition();
				// The tile under the mouse picks a quadrant, which is added to the city only if it
				// is one of the possible expansion quads; otherwise an error message is shown.
				var quad = mapManager.CityMap.QuadManager.GetTileQuadrant(gridPos.x, gridPos.y);
				if (!mapManager.CityMap.QuadManager.GetPossibleExpansionQuads().Contains(quad))
				{
					GameUtils.ShowErrorMessageWithSound("Not near an owned quad", "error");
                }
                else
                {
					mapManager.CityMap.QuadManager.AddCityQuadrant(mapManager.CityMap, quad);
                }
				
			}
			// P has no modifier and logs the grid position under the mouse.
			if (Input.GetKeyDown(KeyCode.P))
			{
				var gridPos = inputManager.GetMapMousePosition().ToGridPosition();
				Debug.Log("MapMousePosition: " + gridPos);
			}
			
			// Camera
			if (Input.GetKey(KeyCode.LeftControl) && Input.GetKeyDown(KeyCode.D)){
				// Ctrl+D and Ctrl+F flip the stored DebugSettings value and pass it to the setter,
				// which updates the camera too. Ctrl+R only flips revealMap.
				SetFreeCamera(!DebugSettings.Instance.freeCamera);
			}
			if (Input.GetKey(KeyCode.LeftControl) && Input.GetKeyDown(KeyCode.F) ){
				SetRemoveFogOfWar(!DebugSettings.Instance.removeFogOfWar);
			}

			if (Input.GetKey(KeyCode.LeftControl) && Input.GetKeyDown(KeyCode.R) ){
				DebugSettings.Instance.revealMap = !DebugSettings.Instance.revealMap;
			}

			if (Input.GetKey(KeyCode.LeftControl) && Input.GetKeyDown(KeyCode.T) )
			{
				// Ctrl+T reloads the game config and then the audio definitions.
				GameConfig.ResetConfig();
				AudioManager.Instance.ResetDefs();
			}

			if (Input.GetKey(KeyCode.LeftControl) && Input.GetKeyDown(KeyCode.C) ){
				mapManager.DisplayedMap.CitizenDisplayManager.ToggleAvailableTilesHighlight();
			}
			if (Input.GetKey(KeyCode.LeftControl) && Input.GetKeyDown(KeyCode.L) ){
				mapManager.CityMap.TakeoffManager.ForceImmediateLaunch();
			}
			if (Input.GetKey(KeyCode.LeftControl) && Input.GetKeyDown(KeyCode.W) ){
				MapInstance.CurrentMap.WeatherEffectsManager.ToggleEffectNow();
			}

			// time management
			if (Input.GetKeyDown( KeyCode.Pause))
			{
				// The Pause key calls SystemUnpause, and Equals and Minus step the debug game
				// speed up and down.
				systemsManager.TimeManager.SystemUnpause();
			}
			if (Input.GetKeyDown(KeyCode.Equals))
			{
				// activate built in speed up
				SystemsManager.Instance.TimeManager.GameSpeedManager.IncreaseDebugSpeed();
			}
			if (Input.GetKeyDown(KeyCode.Minus))
			{
				SystemsManager.Instance.TimeManager.GameSpeedManager.DecreaseDebugSpeed();
			}
			//  Difficulty Management
			if (Input.GetKey(KeyCode.LeftControl) )
			{
				if ((inputManager.IsUnityKeyDown(KeyCode.LeftBracket) || inputManager.IsUnityKeyDown(KeyCode.RightBracket)) )
				{
					// Ctrl+[ gives -1 and Ctrl+] gives +1, so difficulty 3 becomes 2 or 4. If both
					// go down in the same frame, the left bracket wins and the change is -1.
					var amount = inputManager.IsUnityKeyDown(KeyCode.LeftBracket)  ? -1 : 1;
					mapManager.SetWorldDifficulty(mapManager.WorldDifficulty + amount);
				}
			}
			if (Input.GetKey(KeyCode.LeftControl) )
			{
				if ((inputManager.IsUnityKeyDown(KeyCode.Comma) || inputManager.IsUnityKeyDown(KeyCode.Period)) )
				{
					// Ctrl+Comma lowers the raid threat level by one and Ctrl+Period raises it by
					// one. The left-bracket check above settles a same-frame tie for difficulty,
					// and the comma check settles it here.
					var amount = inputManager.IsUnityKeyDown(KeyCode.Comma)  ? -1 : 1;
					mapManager.CityMap.EnemyRaidSystem.SetThreatLevel(mapManager.CityMap.EnemyRaidSystem.CurrentThreatLevel + amount);
				}
			}
		}
	}
}

using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using Infrastructure;
using RalsaNo.State;
using UnityEngine;
using Object = UnityEngine.Object;

namespace RalsaNo
{
	public static class GameUtils
	{						
		static public WorldPosition BadgeDefaultOffset = new WorldPosition(-6, -6);
		static public WorldPosition BadgeDefaultSize = new WorldPosition(28, 28);

		/// <summary>
		/// A reference to the current game state.
		/// </summary>
		public static GameState GameState => SystemsManager.Instance?.GameState;

		/// <summary>
		/// Returns the name of the current city.
		/// </summary>
		public static string CityName => SystemsManager.Instance != null ? SystemsManager.Instance.GameState.cityName : "Unknown City";

		/// <summary>
		/// Returns the name of the current tribe.
		/// </summary>
		public static string TribeName => SystemsManager.Instance != null ? TypesManager.GetByKeyWithNull<TribeType>(SystemsManager.Instance.GameState?.tribeKey).Name : "Unknown Tribe";

		/// <summary>
		/// If we are in ironman mode (no saving allowed, autosaving only).
		/// </summary>
		public static bool IsIronmanMode => !DebugSettings.Instance.enableDebugTools && (StatModifiersManager.Instance?.ApplyModifiers(0, null, "df-ironman") ?? 0) > 0;
		
		/// <summary>
		/// In the main menu and other places you can fetch find the current map by typing: MapScript.DisplayedMapInstance;
		/// </summary>
		public static MapObject CityCore => MapInstance.CurrentMap.ObjectsManager.GetObjectsOfType(TypesManager.GetByKeyWithNull<MapObjectType>(ConfigConstants.ObjectCommandCenter)).FirstOrDefault();

		/// <summary>
		/// If the overseer mode / controlling individual units is allowed
		/// </summary>
		public static bool AllowOverseerMode => DebugSettings.Instance.enableDebugTools || (StatModifiersManager.Instance?.ApplyModifiers(0, null, "df-overseer-mode") ?? 0) > 0;		

		/// <summary>
		/// If the All-Import feature should be enabled
		/// </summary>
		public static bool ShouldEnableAllImport => TypesManager.GetByKeyWithNull<ConstructionType>("exporter")?.IsUnlocked ?? false;

		/// <summary>
		/// Creates a blank game object with a mesh filter, mesh renderer and material.
		/// </summary>
		public static GameObject CreateObjectFromMesh(Mesh mesh, string name, Material mat, Vector3 pos, int orderInLayer = 0, Transform parent = null)
		{
			var obj = new GameObject(name);

			var meshFilter = obj.AddComponent<MeshFilter>();
			meshFilter.mesh = mesh;

			var meshRenderer = obj.AddComponent<MeshRenderer>();
			meshRenderer.shadowCastingMode = UnityEngine.Rendering.ShadowCastingMode.Off;
			meshRenderer.material = mat;
			meshRenderer.sortingOrder = orderInLayer;

			obj.transform.position = pos;

			if (parent != null)
				obj.transform.SetParent(parent, true);

			return obj;
		}

		/// <summary>
		/// Creates a blank game object with a mesh filter, mesh renderer and material.
		/// Will be on the minimap layer, if the ground mesh is created.
		/// </summary>
		public static GameObject CreateTerrainObjectFromMesh(Mesh mesh, string name, Material mat, Vector3 pos, int orderInLayer, Transform parent = null)
		{
			// Lowered by 0.0005 units so terrain sits just below other meshes at the same height.
			var obj = CreateObjectFromMesh(mesh, name, mat, pos + Vector3.up * -0.0005f, orderInLayer, parent);
			bool minimapMode = TerrainCreatorTwoTextureBlend.creatingMinimapTexture;
			obj.layer = minimapMode ? LayerMask.NameToLayer("Minimap") : LayerMask.NameToLayer("Terrain");
			return obj;
		}

		public static int GetItemAmount(ItemType item, IReadOnlyInventory supplier)
		{
			if (item.IsGlobal)
				return SystemsManager.Instance.GlobalStorageSystem.GlobalInventory.GetItemCount(item);

			return supplier?.GetItemCount(item) ?? 0;
		}

		public static bool HasCosts(IReadOnlyInventory supplier, IReadOnlyInventory costs)
		{
			return GetMissingCosts(supplier, costs).IsEmpty;
		}

		public static bool HasCosts(IReadOnlyInventory supplier, ItemType item, int amount)
		{
			return GetItemAmount(item, supplier) >= amount;
		}

		public static Inventory GetMissingCosts(IReadOnlyInventory supplier, IReadOnlyInventory costs)
		{
			// Works on a copy, so the caller's costs are left unchanged. The shortfall is taken
			// first from the supplier and then from the global inventory, which covers global
			// items whatever supplier is passed. Example: costs of 10 wood, supplier 6, global 0
			// leaves 4 wood missing.
			var missingCosts = costs.MakeCopy();
			if (supplier != null)
				missingCosts.RemoveInventory(supplier);
			missingCosts.RemoveInventory(SystemsManager.Instance.GlobalStorageSystem.GlobalInventory);
			return missingCosts;
		}

		public static bool RemoveCosts(Inventory supplier, IReadOnlyInventory costs, bool allowPartial = false)
		{
			if (!allowPartial && !HasCosts(supplier, costs))
				return false;

			// When allowPartial is false every line was checked above, so each item removal below
			// should succeed. When it is true, lines that are short are taken as far as the
			// per-item overload allows, and true is still returned.
			foreach (var inv in costs.Items)
				RemoveCosts(supplier, inv.ItemType, inv.Amount, allowPartial);

			return true;
		}

		public static IReadOnlyInventory SharedInventory => SystemsManager.Instance.MapManager.CityMap.ConstructionStorage.ConstructionInventory;

		public static IReadOnlyInventory GlobalInventory => SystemsManager.Instance.GlobalStorageSystem.GlobalInventory;

		public static bool HasSharedCosts(this IReadOnlyInventory costs)
		{
			return HasCosts(SharedInventory, costs);
		}

		public static bool HasSharedCosts(ItemType item, int amount)
		{
			return HasCosts(SharedInventory, item, amount);
		}

		public static int GetSharedItemCount(ItemType item)
		{
			return GetItemAmount(item, SharedInventory);
		}

		public static int GetSharedItemCount(string item)
		{
			return GetSharedItemCount(TypesManager.GetByKeyWithNull<ItemType>(item));
		}

		public static bool RemoveSharedCosts(IReadOnlyInventory costs, bool allowPartial = false)
		{
			if (!allowPartial && !HasSharedCosts(costs))
				return false;

			SystemsManager.Instance.MapManager.CityMap.ConstructionStorage.RemoveCosts(costs);

			return true;
		}

		public static bool RemoveSharedCosts(ItemType item, int amount, bool allowPartial = false)
		{
			if (!allowPartial && !HasSharedCosts(item, amount))
				return false;

			SystemsManager.Instance.MapManager.CityMap.ConstructionStorage.RemoveCosts(item, amount);

			return true;
		}
		public static int GetPlayerItemAmount(ItemType item)
		{
			return GetItemAmount(item, PlayerCharacter.Instance.Inventory);
		}

		public static bool HasPlayerCosts(IReadOnlyInventory costs)
		{
			return HasCosts(PlayerCharacter.Instance.Inventory, costs);
		}

		public static bool HasPlayerCosts(ItemType item, int amount)
		{
			return HasCosts(PlayerCharacter.Instance.Inventory, item, amount);
		}
		
		public static bool RemovePlayerCosts(IReadOnlyInventory costs, bool allowPartial = false)
		{
			return RemoveCosts(PlayerCharacter.Instance.Inventory, costs, allowPartial);
		}

		public static bool RemovePlayerCosts(ItemType item, int amount, bool allowPartial = false)
		{
			return RemoveCosts(PlayerCharacter.Instance.Inventory, item, amount, allowPartial);
		}

		public static Inventory GivePlayerItems(IReadOnlyInventory giveItems, bool showNotification = true, WorldPosition worldPos = null)
		{
			var added = GiveItems(PlayerCharacter.Instance.Inventory, giveItems);
			if (showNotification)
			{
				foreach (var item in added)
					HudCollectedItemsScript.Instance?.ItemsCollected(item.ItemType, item.Amount, worldPos);
			}
			return added;
		}

		/// <summary>
		/// Returns how many of the items are allowed since they are removed automatically by "auto-use" (health).
		/// </summary>
		public static int GivePlayerItemsWithAutoUse(ItemType item, int amount, bool showNotification = true, WorldPosition worldPos = null)
		{
			// From here on amount is what was actually added, not what was asked for, so auto-use
			// runs only as many times as items landed.
			amount = GivePlayerItems(item, amount, showNotification, worldPos);

			var consumables = item.TypeComponents.GetComponentsOfType<ItemComponentConsumable>();
			if (!consumables.IsEmpty())
			{
				foreach (var consumable in consumables)
				{
					if (consumable.IsAutoUse)
					{
						// Each pass right-clicks the item in the player inventory, which uses one
						// unit. Every auto-use consumable component on the item repeats the whole
						// loop.
						for (int i = 0; i < amount; i++)
							SystemsManager.Instance.PanelManager.ItemRightClicked(PlayerCharacter.Instance.Inventory.GetItem(item));
					}
				}
			}
			return amount;
		}

		public static int GivePlayerItems(ItemType item, int amount, bool showNotification = true, WorldPosition worldPos = null)
		{
			amount = GiveItems(PlayerCharacter.Instance.Inventory, item, amount);
			if (showNotification)
				HudCollectedItemsScript.Instance?.ItemsCollected(item, amount, worldPos);
			return amount;
		}

		/// <summary>
		/// If supplier is not given, then it is only removed from map.
		/// Returns the amount successfully removed.
		/// </summary>
		public static int RemoveCostsPartial(Inventory supplier, ItemType item, int amount)
		{
			if (item.IsGlobal)
				return SystemsManager.Instance.GlobalStorageSystem.RemoveItem(item, amount);
			// Returns how much was actually removed; with no supplier nothing is removed and 0
			// comes back.
			return supplier?.RemoveItem(item, amount) ?? 0;
		}

		/// <summary>
		/// If supplier is not given, then it is only removed from map.
		/// Returns success or fails if there is not enough items.
		/// </summary>
		public static bool RemoveCosts(Inventory supplier, ItemType item, int amount, bool allowPartial = false)
		{
			// Global items always come from global storage and ignore the supplier; success means
			// the full amount came out.
			if (item.IsGlobal)
				return SystemsManager.Instance.GlobalStorageSystem.RemoveItem(item, amount) >= amount;

			// it is normal to allow partial removal where the supplier is null (when calculating planned costs)
			if (supplier == null)
			{
				if (!allowPartial)
					Debug.LogException(new LoggedException($"Trying to remove non global costs without providing a supplier: {item.Name}"));

				return false;
			}

			// Hotfix for loading a map within a building
			// which wasn't properly set up, this resulted in error spam
			if (!allowPartial && supplier.GetItemCount(item) < amount)
				return false;

			return supplier.RemoveItem(item, amount) >= amount;
		}

		/// <summary>
		/// Returns the successfully added inventory amounts
		/// </summary>
		public static Inventory GiveItems(Inventory inventory, IReadOnlyInventory giveItems)
		{
			// A fresh inventory collects the amounts actually added; global storage may accept
			// less than was offered, and those lower figures are what gets recorded.
			var added = new Inventory(new InventoryState());
			foreach (var item in giveItems.Items)
				added.AddItem(item.ItemType, GiveItems(inventory, item.ItemType, item.Amount));
			return added;
		}

		/// <summary>
		/// Returns the successfully added amount
		/// </summary>
		public static int GiveItems(Inventory inventory, ItemType item, int amount)
		{
			if (item.IsGlobal)
			{
				// Global storage reports what it accepted, which can be less than amount. The
				// local inventory branch below always reports the full amount.
				amount = SystemsManager.Instance.GlobalStorageSystem.AddItem(item, amount);
				return amount;
			}
			inventory.AddItem(item, amount);
			return amount;
		}

		public static uint GetNewObjectId()
		{
			return SystemsManager.Instance.ObjectIdsManager.GetNextId();
		}

		public static uint GetNewUnitId()
		{
			return SystemsManager.Instance.UnitIdsManager.GetNextId();
		}

		public static Inventory ParseInventory(ConfigEntity config)
		{
			return ParseInventory(ConfigUtils.ParseDictionary<int>(config));
		}

		public static Inventory ParseInventory(ConfigEntity config, string dictName)
		{
			return ParseInventory(ConfigUtils.ParseDictionary<int>(config, dictName));
		}

		public static Inventory ParseInventory(this Dictionary<string, int> dict)
		{
			// Very simple function which parses a dictionary of <ProductKey, Amount> and returns an inventory object
			var typesManager = TypesManager.Instance;

			var inv = new Inventory(new InventoryState());

			foreach (var pair in dict)
				inv.AddItem(typesManager.GetByKey<ItemType>(pair.Key), pair.Value);

			return inv;
		}

		public static MapEntityClassEnum GetMapEntityClassFromObj(MapEntity ent)
		{
			if (ent is MapObject)
				return MapEntityClassEnum.MapObject;
			else if (ent is Unit)
				return MapEntityClassEnum.Unit;
			else
				return MapEntityClassEnum.Unknown;
		}

		/// <summary>
		/// missingCosts - list of costs for which there is not enough resources
		/// warningsHolder - list of warnings - so they don't obstruct each other
		/// obj - map object the warnings belong to, so not all of them are visible on the map.
		/// hover - hover description popup
		/// </summary>
		public static void AddMissingItemsWarnings(Inventory missingCosts, WarningComponentHolder<ItemType> warningsHolder, MapObject obj, string hover)
		{
			// Add any missing costs (display with a ! to the player map)
			foreach (var item in missingCosts)
			{
				if (!warningsHolder.HasWarning(obj, item.ItemType))
					warningsHolder.AddWarning(obj, item.ItemType, new MapObjectWarningData("mu-" + item.ItemType.Id, item.ItemType.Icon, () => hover));
			}

			// Remove unneeded icons
			var warningKeys = warningsHolder.GetWarningKeys(obj);
			if (warningKeys != null)
			{
				// Keys are gathered into a list first and removed afterwards, so the collection
				// from GetWarningKeys is not changed while it is being enumerated.
				var keysToRemove = new List<ItemType>();
				foreach (var itemType in warningKeys)
				{
					// A warning stays only while its item is still missing. Once the item count is
					// zero the warning is dropped.
					if (missingCosts.GetItemCount(itemType) == 0)
						keysToRemove.Add(itemType);
				}
				foreach (var itemType in keysToRemove)
					warningsHolder.RemoveWarning(obj, itemType);
			}
		}

		/// <summary>
		/// Use this function to take a screenshot when loading the game to show the player.
		/// </summary>
		public static byte[] TakeSavePreviewScreenshot()
		{
			return TakeScreenshotNoUi(400, 225);
		}

		/// <summary>
		/// Screenshot of sth like resolution 3840, 2160, ... jpg
		/// </summary>
		public static void TakeScreenshotNoUiAndSave()
		{
			var screenshot = TakeScreenshotNoUi(3840, 2160);
			var fileId = GetNextFreeScreenshotFile("Screenshot", "jpg");
			System.IO.File.WriteAllBytes(fileId, screenshot);
			Debug.Log($"Took screenshot to: {fileId}");
		}

		/// <summary>
		/// Screenshot of sth like resolution 1920, 1080, ... jpg
		/// </summary>
		public static void TakeScreenshotWithUiAndSave()
		{
			CoroutineRunner.Instance.StartCoroutine(TakeScreenShotOverlayEnumerator());
		}

		static IEnumerator TakeScreenShotOverlayEnumerator()
		{
			// Waiting for the end of the frame makes the capture include the UI once it has drawn.
			yield return new WaitForEndOfFrame();

			var screenshot = ScreenCapture.CaptureScreenshotAsTexture();
			var bytes = ImageConversion.EncodeToJPG(screenshot, 100);
			Object.Destroy(screenshot);
			var fileId = GetNextFreeScreenshotFile("Screenshot-Ui", "jpg");
			System.IO.File.WriteAllBytes(fileId, bytes);
			Debug.Log($"Took screenshot to: {fileId}");
		}

		static private string GetNextFreeScreenshotFile(string prefix, string extension)
		{
			if (!System.IO.Directory.Exists("Screenshots"))
				System.IO.Directory.CreateDirectory("Screenshots");
			int ind = 1;
			// Counts up from 1 to the first number not yet used, for example Screenshot3.jpg when
			// 1 and 2 already exist.
			while (System.IO.File.Exists("Screenshots\\" + prefix + ind + "." + extension))
				ind++;
			return "Screenshots\\" + prefix + ind + "." + extension;
		}

		/// <summary>
		/// Rendering at 4K: byte[] screenshot = GameUtils.TakeScreenshotNoUi(3840, 2160); System.IO.File.WriteAllBytes("Screenshots\\Screenshot1.jpg", screenshot);
		/// Even though rendering is done at a higher resolution, the actual in-game UI will not be visible.
		/// If you need the UI, you should take a different type of screenshot: TakeScreenshotWithUiAndSave
		/// </summary>
		public static byte[] TakeScreenshotNoUi(int resWidth, int resHeight, bool origCamera = false)
		{
			var cam = Camera.main;
			if (!origCamera)
			{
				// The copy is made a child of the main camera and given its pose, so rendering
				// into a texture never changes the target of the live camera.
				var copy = Object.Instantiate(cam.gameObject, cam.transform);
				copy.transform.position = cam.transform.position;
				copy.transform.rotation = cam.transform.rotation;
				cam = copy.GetComponent<Camera>();
			}
			// The active render texture and the camera's target are saved here and put back below,
			// so later rendering still goes to the screen.
			var currentRT = RenderTexture.active;

			var renderTexture = new RenderTexture(resWidth, resHeight, 24);
			var camRenderTexture = cam.targetTexture;
			cam.targetTexture = renderTexture;
			cam.Render();
			RenderTexture.active = renderTexture;

			var screenshot = new Texture2D(resWidth, resHeight, TextureFormat.RGB24, false);
			// ReadPixels reads from RenderTexture.active, so the line above that sets it has to
			// come first.
			screenshot.ReadPixels(new Rect(0, 0, resWidth, resHeight), 0, 0);

			cam.targetTexture = camRenderTexture;
			RenderTexture.active = currentRT;
			if (!origCamera)
				Object.Destroy(cam.gameObject);

			// The temporary render texture is destroyed on every call, so repeated screenshots do
			// not keep GPU memory.
			Object.Destroy(renderTexture);

			var bytes = screenshot.EncodeToJPG(80);
			Object.Destroy(screenshot);
			return bytes;
		}

		public static bool RemoveCostsOrShowError(IReadOnlyInventory costs, bool showError = true)
		{
			if (!RemoveSharedCosts(costs, false))
			{
				if (showError)
					ShowErrorMessageWithSound("messages.build.cantbuild.nocosts".Loc());

				return false;
			}

			return true;
		}

		public static string GetPerCycleAmountText(float balance)
		{
			// Zero is shown with a plus sign, as "+0".
			string startsWith = balance >= 0 ? "+" : "";
			return startsWith + balance.ToString("0.#");
		}

		public static int GetMaxInputAmount(float usedPerCycle)
		{
			// With absolute input the capacity is a flat ProductionInputCapacity; otherwise it
			// scales with use and is rounded up. Example: 2.5 used per cycle times a capacity of 3
			// gives 7.5, which becomes 8.
			return Mathf.CeilToInt((GameConfig.ProductionInputAbsolute ? 1f : usedPerCycle) * GameConfig.ProductionInputCapacity);
		}

		public static Inventory GenerateInventory(this Dictionary<ItemType, RangeValue> dict)
		{
			var inv = new Inventory();
			foreach (var pair in dict)
				inv.AddItem(pair.Key, pair.Value.GetRandomInt());
			return inv;
		}

		public static void ShowErrorMessageWithSound(string msg = null, string sound = "error")
		{
			if (!string.IsNullOrEmpty(msg))
				SystemsManager.Instance.MessageSystem.ShowMessage(msg, Color.red);

			AudioManager.PlayClipAtCamera(sound);
		}

		public static void GiveLootOnKill(MapEntity killedEntity, float dropChanceMul = 1f)
		{
			if (killedEntity is TypedMapEntity ent)
			{
				// Give loots based off type
				var loots = ent.MapEntityType.TypeComponents.GetComponentsOfType<ILootGiver>();
				foreach (var loot in loots)
				{
					if (loot.DropChance > 0 && loot.DoesDropLoot(dropChanceMul))
						loot.GiveLoot(killedEntity);
				}
			}

			// Give loots separately by prefab attached components
			var entityLootGivers = killedEntity.GetComponentsOfType<ILootGiver>();
			foreach (var loot in entityLootGivers)
			{
				if (loot.DropChance > 0 && loot.DoesDropLoot(dropChanceMul))
					loot.GiveLoot(killedEntity);
			}
		}

		/// <summary>
		/// Gets the absolute position of a tile adjacent to the building in the given direction.
		/// Safe to not use if diagonal building.
		/// Direction = 1,0 (right), -1,0 (left), 0,1 (top), 0,-1 (bottom)
		/// </summary>
		public static GridPosition GetBuildingNeighborTileInDirection(MapObject obj, GridPosition direction)
		{
			// Each axis is reduced to -1, 0 or 1, so only the sign of the direction counts.
			int flipY = direction.y > 0 ? 1 : direction.y < 0 ? -1 : 0;
			int flipX = direction.x > 0 ? 1 : direction.x < 0 ? -1 : 0;
			int rot = obj.Rotation;
			var topRight = obj.PositionCalculator.topRight;
			var botLeft = obj.PositionCalculator.botLeft;
			var centerGridPos = obj.CenterPosition.ToGridPosition();
			// Odd rotations turn the direction a quarter turn; rotations 2 and 3 then flip it.
			// Together they map the world direction into the building's unrotated frame.
			if (rot % 2 == 1)
			{
				// Rotated to the left (UI Rot = -1)
				int old = flipY;
				flipY = -flipX;
				flipX = old;
			}
			if (rot >= 2)
			{
				// Rotated to the right (UI Rot = 1)
				flipY = -flipY;
				flipX = -flipX;
			}
			// A zero axis uses the centre tile, and a non-zero axis uses the edge tile. The step
			// of flip below then moves one tile outside the footprint.
			int xOffset = flipX > 0 ? topRight.x : flipX < 0 ? botLeft.x : centerGridPos.x;
			int yOffset = flipY > 0 ? topRight.y : flipY < 0 ? botLeft.y : centerGridPos.y;
			return new GridPosition(xOffset + flipX, yOffset + flipY);
		}

		public static string GetHaveMaxTextWithColor(int have, int max)
		{
			// Colours are the reverse of the have/need texts: reaching max shows red because the
			// limit is full.
			string colorCode = have >= max ? "#E27D7F" : "#7DE286";
			return GetTextWithColor($"{have} / {max}", colorCode);
		}

		public static string GetHaveNeedTextWithColor(int have, int need, bool reverse = false)
		{
			string colorCode = have >= need ? "#7DE286" : "#E27D7F";
			return GetTextWithColor(reverse ? $"{need} / {have}" : $"{have} / {need}", colorCode);
		}

		public static string GetHaveNeedTextWithColorLimitedDigits3(int have, int need, bool reverse = false)
		{
			string colorCode = have >= need ? "#7DE286" : "#E27D7F";
			return GetTextWithColor((reverse ? $"{TextUtils.GetNumberLimitedDigits3(need)} / {TextUtils.GetNumberLimitedDigits3(have)}" : $"{TextUtils.GetNumberLimitedDigits3(have)} / {TextUtils.GetNumberLimitedDigits3(need)}"), colorCode);
		}

		public static string GetHaveNeedTextWithColor(float have, float need)
		{
			string colorCode = have >= need ? "#7DE286" : "#E27D7F";
			return GetTextWithColor(have.ToString("0.##") + " / " + need.ToString("0.##"), colorCode);
		}
		
		public static string GetPlusMinusText(int amount, bool withColor = true)
		{
			return GetPlusMinusText(amount, withColor, "0");
		}

		public static string GetPlusMinusText(float amount, bool withColor = true, string format = "0.##", int useLimitDigits = 0)
		{
			string colorCode = null;
			if (withColor)
				colorCode = amount > 0 ? "#7DE286" : amount < 0 ? "#E27D7F" : "";
			return GetTextWithColor((amount >= 0 ? "+" : "") + amount.ToString(format), colorCode);
		}

		public static string GetPlusMinusTextLimitedDigits3(float amount, bool withColor = true)
		{
			string colorCode = null;
			if (withColor)
				colorCode = amount > 0 ? "#7DE286" : amount < 0 ? "#E27D7F" : "";
			return GetTextWithColor((amount >= 0 ? "+" : "") + amount.GetNumberLimitedDigits3(), colorCode);
		}

		public static string GetPlusMinusTextPercent(float amount, bool withColor = true)
		{
			string colorCode = null;
			if (withColor)
				colorCode = amount > 0 ? "#7DE286" : amount < 0 ? "#E27D7F" : "";
			return GetTextWithColor((amount >= 0 ? "+" : "") + amount.GetPercentValueText(), colorCode);
		}

		public static string GetTextRedIfNotENough(int have, int need)
		{
			if (have >= need)
				return have.ToString();
			else
				return GetTextWithColor(have.ToString(), "#E27D7F");
		}

		public static string GetTextRedIfNotENough(float have, float need, string format = "0.#")
		{
			if (have >= need)
				return have.ToString(format);
			else
				return GetTextWithColor(have.ToString(format), "#E27D7F");
		}

		public static string GetTextWithColor(string text, string colorCode)
		{
			if (string.IsNullOrEmpty(colorCode))
				return text;
			return $"<color={colorCode}>{text}</color>";
		}

		public static int GetTransferAmount(int maxAmount)
		{
			// TransferAll wins over Transfer10, and the result is capped at maxAmount. Example:
			// Transfer10 held with maxAmount 4 gives 4.
			return Mathf.Min(InputManager.Instance.IsKeyHeld(KeyId.TransferAll, true) ? int.MaxValue : InputManager.Instance.IsKeyHeld(KeyId.Transfer10, true) ? 10 : 1, maxAmount);
		}

		/// <summary>
		/// Base damage is the middle avg damage after performing too.
		/// Variation is the +- percentage angle
		/// </summary>
		public static void GetDamageMinMax(float baseDmg, float variation, out float min, out float max)
		{
			// Variation is a fraction of the base. Example: base 20 with variation 0.1 gives a
			// range of 18 to 22.
			var variant = variation * baseDmg;
			min = baseDmg - variant;
			max = baseDmg + variant;
		}

		public static float GetRandomDamage(float baseDmg, float variation)
		{
			GetDamageMinMax(baseDmg, variation, out var min, out var max);
			return RandomGenerator.StaticFloat(min, max);
		}

		/// <summary>
		/// Returns null if the level is out of range
		/// </summary>
		public static Sprite GetLevelSprite(int level, int minLevel = 2)
		{
			// Only levels from minLevel up to 6 have sprites. The name is "icon-level-0" followed
			// by the level, so it relies on the level being a single digit.
			if (level < minLevel || level > 6)
				return null;
			return Infrastructure.Utils.GetSprite("Sprites/Items", "icon-level-0" + level);
		}

		//
		// Map entity
		//

		public static IMapEntityScript GetMapEntityScript(IDisplayedEntity entity)
		{
			// This is in case the main menu no longer has a map (as it is destroyed when the map ends)
			if (MapScript.DisplayedMapInstance?.EntityScriptManager == null)
				return null;
			return MapScript.DisplayedMapInstance.EntityScriptManager.GetMapEntityScript(entity);
		}

		public static GameObject GetMapEntityGameobj(IDisplayedEntity entity)
		{
			return GetMapEntityScript(entity)?.MonoBehaviour?.gameObject;
		}

		//
		// Vanilla extensions
		//

		public static IconTextSlabData CreateIconTextSlabDataFromItem(ItemType item, string text = null)
		{
			var slab = new IconTextSlabData(item.Icon, item.Key, text, item.Hover);
			slab.SetLevelIcon(item.LevelIcon);
			return slab;
		}

		public static Sprite TryGetSmallIcon(Sprite orig)
		{
			if (orig == null)
				return null;
			return Infrastructure.Utils.GetSprite("Sprites/Small", orig.name + "_small", true) ?? orig;
		}

		public static Sprite TryGetSmallIcon(string orig, string dir)
		{
			if (string.IsNullOrEmpty(orig))
				return null;
			return Infrastructure.Utils.GetSprite("Sprites/Small", orig + "_small", true) ?? Infrastructure.Utils.GetSprite(dir, orig);
		}

		/// <summary>
		/// Returns null if no change, old one if it wasn't the first blocked tile before all the corrections.
		/// </summary>
		public static WorldPosition CheckAndUnblockPosition(MapInstance map, WorldPosition worldPos, EntityFilterType blockedTilesFilter)
		{
			var gridPos = worldPos.ToGridPosition();
			bool[,] blocked = map.BlockedTilesManager.GetOrCreateBlockerMap(blockedTilesFilter).blockedTiles;
			// Positions out of bounds are checked first, so the blocked array is indexed only for
			// tiles on the map.
			if (!map.IsInBounds(gridPos) || blocked[gridPos.x, gridPos.y])
			{
				return new MapSearcher(map.Size)
					.SetAllowDiagonal(false)
					.SetValidFunc((x, y) => !blocked[x, y])
					.GetClosestValidNeighbor(gridPos)
					.GetClosestWorldPosition(worldPos, true);
			}
			return null;
		}

		/// <summary>
		/// Unblocks a `unit's world position, and returns true if the position has been successfully changed.
		/// </summary>
		public static bool CheckUnblockUnit(MapInstance map, MapEntity mapEntity, EntityFilterType blockedTilesFilter)
		{
			var newCenterPos = CheckAndUnblockPosition(map, mapEntity.CenterPosition, blockedTilesFilter);
			if (newCenterPos != null)
			{
				mapEntity.SetPosition(newCenterPos);
				return true;
			}
			return false;
		}

		public static int GetFreeBuildingsAmount(ConstructionType construction)
		{
			return SystemsManager.Instance?.globalStorageSystem?.GetFreeBuildingsAmount(construction) ?? 0;
		}

		public static void ReduceFreeBuilding(ConstructionType construction)
		{
			SystemsManager.Instance.globalStorageSystem.PopFreeBuilding(construction);
		}

		public static void AddFreeBuilding(ConstructionType construction, int amount)
		{
			SystemsManager.Instance.globalStorageSystem.AddFreeBuilding(construction, amount);
		}

		public static bool IsRaidActiveOrUpcoming
		{
			get
			{
				return SystemsManager.Instance?.MapManager?.CityMap?.EnemyRaidSystem?.HasActiveRaidOrWarning == true;
			}
		}

		public static bool IsRaidActive
		{
			get
			{
				return (SystemsManager.Instance?.MapManager?.CityMap?.EnemyRaidSystem?.CurrentActiveWaves ?? 0) > 0;
			}
		}

		public static void SetItemSlabHighlight(this GameObject itemSlab, bool needsHighlight)
		{
			// Assumes the slab has at least one child. A highlight is recognised only when it is
			// the first child, which is where SetAsFirstSibling puts it below.
			var existingHighlight = itemSlab.transform.GetChild(0);
			var existingHighlightObj = existingHighlight.name == "Highlight-Item" ? existingHighlight.gameObject : null;
			bool hasHighlight = existingHighlightObj != null;
			// Does nothing when the current state already matches, so no highlight is ever
			// duplicated.
			if (needsHighlight == hasHighlight)
				return;
			if (needsHighlight)
			{
				// Create highlight
				existingHighlightObj = Infrastructure.Utils.InstantiateChild(ResourceLoader<GameObject>.GetResource("Prefabs/UiWidgets", "ItemHighlightWidgetPrefab"), itemSlab.transform);
				existingHighlightObj.name = "Highlight-Item";
				var existingHighlightRect = existingHighlightObj.transform as RectTransform;
				existingHighlightRect.SetAsFirstSibling();
				existingHighlightRect.anchorMin = Vector2.zero;
				existingHighlightRect.anchorMax = Vector2.one;
				existingHighlightRect.offsetMin = Vector2.zero;
				existingHighlightRect.offsetMax = Vector2.zero;
			}
			else
			{
				Object.Destroy(existingHighlightObj);
			}
		}

		/// <summary>
		/// Map is never > 0
		/// </summary>
		public static bool HasStaticMaps(int index = 0)
		{
			return GameConfig.StaticMaps != null && GameConfig.StaticMaps.Count > index;
		}

		public static MapGenSerializeData GetStaticMapData(int index)
		{
			// Checked before the list is indexed, so a null StaticMaps returns null instead of
			// throwing.
			if (!HasStaticMaps(0))
				return null;

			if (GameConfig.StaticMaps.Count <= index)
				return null;

			var path = GameConfig.StaticMaps[index];
			if (!System.IO.File.Exists(path))
			{
				Debug.LogWarning("Static map file not found: " + path);
				return null;
			}

			var data = MapGenSerializeData.LoadFromFile(path);
			Debug.Log("Loading static map: " + path + " of type " + data.genParamsState.biomeId);
			return data;
		}

		public static string GetTextWithSpecifier(string specifier, string text)
		{
			string extra = string.IsNullOrEmpty(specifier) ? "" : "modifiers.specifier-format".TextLoc(GetSpecifierText(specifier));
			return extra + text;
		}

		public static string GetSpecifierText(this string specifier, bool includeSpecifics = true)
		{
			// Direct key, this can be used to override defaults
			string keyBase = "modifiers.specifier." + specifier;
			if (keyBase.HasTextKey())
				return keyBase.Loc();

			if (includeSpecifics)
			{
				if (specifier.StartsWith("objtype-"))
				{
					return GetSpecTypeByPrefix<MapObjectType>(specifier, "objtype");
				}
				else if (specifier.StartsWith("prodrecipe-"))
				{
					return GetSpecTypeByPrefix<ProductionType>(specifier, "prodrecipe");
				}
			}
			
			return null;
		}

		public static string GetSpecTypeByPrefix<T>(string specifier, string prefix) where T : TypeBase, new()
		{
			// Cuts off the prefix and the dash after it. Example: "objtype-farm" with prefix
			// "objtype" gives "farm".
			var type = TypesManager.GetByKeyWithNull<T>(specifier.Substring(prefix.Length + 1));
			return ("modifiers.spec-prefix." + prefix).TextLoc(type.Name);
		}

		/// <summary>
		/// Creates or modifies a badge by the given string -> if not given, doesn't create one.
		/// </summary>
		public static WidgetBadgeScript AddOrModifyBadge(Transform parent, string text, WidgetBadgeScript existingBadge = null, WorldPosition offset = null, WorldPosition size = null)
		{
			if (existingBadge == null)
			{
				// When no badge is passed in, one already under the parent is reused, so each
				// parent gets at most one badge.
				existingBadge = parent.GetComponentInChildren<WidgetBadgeScript>();
				if (existingBadge == null)
				{
					// An empty text never creates a badge, but an existing badge is still
					// initialised with it below.
					if (string.IsNullOrEmpty(text))
						return null;

					if (offset == null)
						offset = BadgeDefaultOffset;
					if (size == null)
						size = BadgeDefaultSize;

					existingBadge = Infrastructure.Utils.InstantiateChild<WidgetBadgeScript>(ResourceLoader<WidgetBadgeScript>.GetResource("Prefabs/UiWidgets", "WidgetBadgePrefab"), parent);
					var badgeBg = existingBadge.transform as RectTransform;
					if (badgeBg == null)
					{
						Infrastructure.Utils.LogException("Badge widget prefab is not rect transform");
						existingBadge.gameObject.SetActive(false);
						return existingBadge;
					}
					// The badge is anchored to the parent's top-right corner. With the default
					// offset of -6, -6 it sits 6 units inside that corner and is 28 by 28.
					badgeBg.anchorMin = badgeBg.anchorMax = new Vector2(1, 1);
					badgeBg.anchoredPosition = offset.ToVector2();
					badgeBg.sizeDelta = size.ToVector2();
				}
			}

			existingBadge.Initialize(text);
			return existingBadge;
		}

		public static void LaunchItemSelect(Func<ItemType, bool> filter, Action<IReadOnlyItemInstance> onSelect, bool allowRemove)
		{
			var availItems = PlayerCharacter.Instance.Inventory.Items.Where(x => filter(x.ItemType));
			var conts = new MyContainer<IIconTextSlabData>();
			if (allowRemove)
				conts.Add(new IconTextSlabData(Infrastructure.Utils.GetSprite("Sprites/Items", "item_none"), "~remove~", "", "general.none".Loc()));
			foreach (var item in availItems)
				conts.Add(item);

			LaunchItemSelect(new[] { new ItemListWindowScript.ItemsElement() { contents = conts } }, x => onSelect(x as IReadOnlyItemInstance));
		}

		public static void LaunchItemSelect(ItemListWindowScript.Element[] elements, Action<IIconTextSlabData> onSelect)
		{
			PanelBaseScript panel = null;
			// The panel variable is filled in by the assignment before any click can run, so the
			// callback closes the window that was opened.
			panel = SystemsManager.Instance.PanelManager.ShowItemListMiniWindow("general.selectitem".Loc(), elements, x => new UnityActions() { onClick = ()=> { onSelect(x); /*Close now*/ panel.Close(); } });
		}

		/// <summary>
		/// Tries activates the given tutorial key if it exists, ex: "tutorial-bunnydamage"
		/// </summary>
		public static void ActivateTutorial(string key)
		{
			MissionSystem.Instance.ActivateMission(key);
		}

		/// <summary>
		/// Makes sure the mission is showed when the UI isn't busy
		/// </summary>
		public static void ActivateTutorial(MissionType mission)
		{
			MissionSystem.Instance.ActivateMission(mission, false);
		}

		public static void ActivateTutorial(IEnumerable<MissionType> missions)
		{
			foreach (var mission in missions)
				MissionSystem.Instance.ActivateMission(mission, false);
		}

		public static void ActivateTutorial(IEnumerable<string> missions)
		{
			foreach (var mission in missions)
				MissionSystem.Instance.ActivateMission(mission);
		}

		/// <summary>
		/// Gets some value from the game state that is persistent for saving and loading, and easy accessible.
		/// </summary>
		public static T GetStateVal<T>(string key, T defaultVal)
		{
			var state = SystemsManager.Instance?.GameState;
			if (state == null)
			{
				Infrastructure.Utils.LogException("State is null");
				return defaultVal;
			}
			// If we want to read a json int, it is the long type, so any int conversation will fail, we need to convert it to int in the getter
			var val = state.customVals.GetOrDefault(key, defaultVal);
			return (T)val;
		}

		/// <summary>
		/// Saves some value to the game state that you want to be persistent for saving and loading, and easy accessible.
		/// </summary>
		public static void SetStateVal<T>(string key, T val)
		{
			var state = SystemsManager.Instance?.GameState;
			if (state == null)
			{
				Infrastructure.Utils.LogException("State is null");
				return;
			}
			state.customVals[key] = val;
		}

		/// <summary>
		/// Add killed enemies to player, and unlock the hunters tribe
		/// </summary>
		public static void PlayerKilledEnemy(int amount)
		{
			var state = SystemsManager.Instance.GameState;
			state.playerKills += amount;
			// Unlocking is attempted on every kill once the total reaches 150, not only when it
			// first passes that number.
			if (state.playerKills >= 150)
				TypesManager.GetByKeyWithNull<TribeType>("hunters").UnlockTribe();
		}
	}
}

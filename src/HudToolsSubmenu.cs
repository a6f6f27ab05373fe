/*
 * Runs a HUD submenu of four map tools (move a building, remove access points, pick up carts,
 * toggle buildings on or off), plus repair and demolish modes started from elsewhere. Each tool is
 * a button whose click records the active button, clears the per-frame callback, marks the button
 * and calls an Activate method. That method installs a new input mode on the SystemsManager and
 * stores a simulateMode delegate, which Simulate runs every frame. The delegates watch the input
 * mode and call CloseAll once it ends; CloseAll closes the panel, deactivates a still-active mode
 * and fires onClosed. Keyboard shortcuts reopen the submenu and replay a button click.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Infrastructure;
using UnityEngine;

namespace RalsaNo
{
	public class HudToolsSubmenu
	{
		/// <summary>
		/// Keys for buttonDatas; each value maps to one submenu button.
		/// </summary>
		public enum ButtonId
		{
			Move,
			RemoveAccessPoint,
			PickCart,
			EnableDisable
		}

		protected SystemsManager systemsManager;

		protected ButtonsPanelScript subMenuButtons;

		protected InputModeSystem activeMode;

		/// <summary>
		/// Per-frame check set by the Activate methods and run by Simulate; null means no tool is
		/// being watched.
		/// </summary>
		protected Action simulateMode;

		protected Dictionary<ButtonId, HudButtonData> buttonDatas;

		protected Action onOpened;

		protected Action onClosed;

		public bool IsActive { get; protected set; }

		public ButtonId ActiveButton { get; protected set; }

		public HudToolsSubmenu(SystemsManager systemsManager, ButtonsPanelScript subMenuButtons, Action onOpened, Action onClosed)
		{
			this.systemsManager = systemsManager;
			this.subMenuButtons = subMenuButtons;
			this.onOpened = onOpened;
			this.onClosed = onClosed;
			// Button data must exist before any shortcut delegate runs, because those delegates
			// index buttonDatas by id.
			buttonDatas = new Dictionary<ButtonId, HudButtonData>();
			CreateButtonData(ButtonId.Move, "move", delegate
			{
				ActivateMove();
			}, KeyId.Move);
			CreateButtonData(ButtonId.RemoveAccessPoint, "delinout", delegate
			{
				ActivateRemoveAccessPoint();
			}, KeyId.RemoveAccessPoint);
			CreateButtonData(ButtonId.PickCart, "pickcart", delegate
			{
				ActivatePickCart();
			}, KeyId.PickCarts);
			CreateButtonData(ButtonId.EnableDisable, "enabledisable", delegate
			{
				ActivateEnableDisable();
			}, KeyId.EnableDisableBuilding);
			// Shortcuts go through GetActionIfNotControl, so they only act when Left Ctrl is not
			// held and management mode is active.
			systemsManager.InputManager.RegisterKeyPressed(KeyId.Move, GetActionIfNotControl(ButtonId.Move));
			systemsManager.InputManager.RegisterKeyPressed(KeyId.EnableDisableBuilding, GetActionIfNotControl(ButtonId.EnableDisable));
			systemsManager.InputManager.RegisterKeyPressed(KeyId.RemoveAccessPoint, GetActionIfNotControl(ButtonId.RemoveAccessPoint));
			systemsManager.InputManager.RegisterKeyPressed(KeyId.PickCarts, GetActionIfNotControl(ButtonId.PickCart));
			// IsActive is still false here, so this call only clears simulateMode; no panel call
			// or onClosed happens.
			CloseAll();
		}

		public void Simulate(float deltaTime, float unscaledTime)
		{
			if (simulateMode != null)
			{
				simulateMode();
			}
		}

		/// <summary>
		/// simulateMode is cleared even when the submenu is already closed; the rest runs only when
		/// it is open. activeMode is deactivated and cleared only when it is still active.
		/// </summary>
		public void CloseAll()
		{
			simulateMode = null;
			if (IsActive)
			{
				subMenuButtons.Close();
				if (activeMode?.IsActive ?? false)
				{
					activeMode.DeactivateMode();
					activeMode = null;
				}
				IsActive = false;
				onClosed?.Invoke();
			}
		}

		public void OpenToolsSubmenu()
		{
			// Resets any running tool first, so a mode left running is deactivated before the
			// buttons are rebuilt.
			CloseAll();
			subMenuButtons.Initialize(new HudButtonData[4]
			{
				buttonDatas[ButtonId.Move],
				buttonDatas[ButtonId.RemoveAccessPoint],
				buttonDatas[ButtonId.PickCart],
				buttonDatas[ButtonId.EnableDisable]
			});
			IsActive = true;
			subMenuButtons.Open();
			onOpened?.Invoke();
		}

		/// <summary>
		/// Derives the sprite name, hover text key and highlight id from key; for "move" the sprite
		/// is main_button_move and the highlight id is main_move. Replaces any earlier entry with
		/// the same id.
		/// </summary>
		protected HudButtonData CreateButtonData(ButtonId id, string key, Action action, KeyId shortcutKey = KeyId.NA)
		{
			HudButtonData hudButtonData = new HudButtonData
			{
				sprite = Utils.GetSprite("Sprites/Buttons", "main_button_" + key),
				hoverText = TextUtils.GetTextFromKeyAndId("hud.buttons.{0}", key),
				shortcutKey = shortcutKey,
				shortcutTextOnly = true,
				highlightId = "main_" + key
			};
			// simulateMode is dropped before action runs, so no stale check is left if action
			// starts no new mode; ActivateMove, for example, does nothing while the city is
			// airborne, leaving the button marked and simulateMode null.
			hudButtonData.onClick = delegate
			{
				ActiveButton = id;
				simulateMode = null;
				subMenuButtons.MarkSelected(hudButtonData);
				action();
			};
			buttonDatas[id] = hudButtonData;
			return hudButtonData;
		}

		/// <summary>
		/// Opening first means a shortcut always starts from a freshly initialized submenu, then
		/// runs the button's click handler as if the button had been pressed.
		/// </summary>
		protected Action GetActionIfNotControl(ButtonId buttonId)
		{
			return delegate
			{
				if (!Input.GetKey(KeyCode.LeftControl) && ManagementModeSystem.IsActive)
				{
					OpenToolsSubmenu();
					buttonDatas[buttonId].onClick();
				}
			};
		}

		/// <summary>
		/// Starts bulldoze mode unless the city is airborne. Unlike the submenu tools, ending this
		/// mode also closes the whole management toolbar. Taking off while it runs deactivates the
		/// mode, and the check in the same frame then closes both menus.
		/// </summary>
		public void ActivateDemolish()
		{
			if (!TakeoffManager.IsCityInAir)
			{
				activeMode = new BulldozeInputMode(systemsManager.InputManager);
				systemsManager.SetActiveInputMode(activeMode);
				simulateMode = delegate
				{
					if (TakeoffManager.IsCityInAir)
					{
						activeMode.DeactivateMode();
					}
					if (!activeMode.IsActive)
					{
						CloseAll();
						HudManagementToolbarScript.Instance.CloseAll();
					}
				};
			}
		}

		/// <summary>
		/// Repair uses a drag-rectangle selection that calls RepairBuilding. While the mode is
		/// active, the per-frame delegate keeps a hover for debris under the cursor and a context
		/// hint showing repair funds.
		/// </summary>
		public void ActivateRepair()
		{
			if (TakeoffManager.IsCityInAir)
			{
				return;
			}
			string contextTxt = "contexthints.repair".GetText();
			SelectMultiTileGridInputMode multiTileMode = new SelectMultiTileGridInputMode(RepairBuilding, false, contextTxt);
			multiTileMode.defaultCursor = "cursor-repair";
			// objDebris and contextTxt are captured by both delegates below, so onExitMode hides
			// whichever hint text was set last and closes the debris hover if one is open.
			MapObjectComponentPlayerDebris objDebris = null;
			activeMode = multiTileMode;
			activeMode.HideStrategicMode = true;
			activeMode.onExitMode += delegate
			{
				if (contextTxt != null)
				{
					SystemsManager.Instance.PanelManager.HideContextHintsWindow(contextTxt);
				}
				if (objDebris != null)
				{
					PanelManagerScript.CloseHover();
					objDebris = null;
				}
			};
			systemsManager.SetActiveInputMode(activeMode);
			simulateMode = delegate
			{
				if (TakeoffManager.IsCityInAir)
				{
					activeMode.DeactivateMode();
				}
				if (!activeMode.IsActive)
				{
					CloseAll();
					HudManagementToolbarScript.Instance.CloseAll();
				}
				else
				{
					bool costHintShown;
					bool debrisHovered = false;
					// The first debris found on the hovered tile wins; its hover is rebuilt only
					// when the hovered debris changes, not every frame.
					foreach (MapObject objectsInTile in MapInstance.CurrentMap.ObjectsManager.GetObjectsInTile(InputManager.Instance.GetMapMousePosition().ToGridPosition()))
					{
						MapObjectComponentPlayerDebris debris = objectsInTile.GetComponentOfType<MapObjectComponentPlayerDebris>();
						if (debris != null)
						{
							if (objDebris != debris)
							{
								debris.GetModifiedCosts();
								PanelManagerScript.ShowHover(GetRebuildHover(debris));
								objDebris = debris;
							}
							debrisHovered = true;
							break;
						}
					}
					// The cursor has left the debris, so its hover is closed.
					if (objDebris != null && !debrisHovered)
					{
						PanelManagerScript.CloseHover();
						objDebris = null;
					}
					costHintShown = false;
					// Cost hints are only considered when no debris is hovered. Each object with a
					// positive funds cost overwrites the hint, so the last such object in the tile
					// decides the text.
					if (objDebris == null)
					{
						foreach (MapObject tileObject in MapInstance.CurrentMap.ObjectsManager.GetObjectsInTile(InputManager.Instance.GetMapMousePosition().ToGridPosition()))
						{
							IReadOnlyInventory repairCosts = systemsManager.BuildManager.GetRepairCosts(tileObject);
							if (repairCosts == null)
							{
								continue;
							}
							ItemType fundsItem = TypesManager.Instance.GetByKey<ItemType>("funds");
							int itemCount = repairCosts.GetItemCount(fundsItem);
							if (itemCount > 0)
							{
								costHintShown = true;
								contextTxt = "contexthints.repair-costs".GetText(tileObject.Name, fundsItem.Name, itemCount);
								SystemsManager.Instance.PanelManager.ShowContextHintOverride(contextTxt);
							}
						}
					}
					// Falls back to the plain repair hint on every frame where no funds cost
					// applies.
					if (!costHintShown)
					{
						contextTxt = "contexthints.repair".GetText();
						SystemsManager.Instance.PanelManager.ShowContextHintOverride(contextTxt);
					}
				}
			};
		}

		/// <summary>
		/// Hover content is the rebuild subtitle followed by the debris' modified costs, with
		/// GameUtils.SharedInventory passed to the costs container.
		/// </summary>
		private IEnumerable<DisplayBuilderWidgetData> GetRebuildHover(MapObjectComponentPlayerDebris debris)
		{
			List<DisplayBuilderWidgetData> list = new List<DisplayBuilderWidgetData>();
			list.AddSubtitle(debris.GetRebuildText());
			list.AddCostsAndCreateCostsContainer(debris.GetModifiedCosts(), GameUtils.SharedInventory);
			return list;
		}

		/// <summary>
		/// Does nothing while the city is airborne; a single-tile pick calls MoveBuilding.
		/// </summary>
		public void ActivateMove()
		{
			if (!TakeoffManager.IsCityInAir)
			{
				activeMode = new SelectTileInputMode(delegate(GridPosition pos)
				{
					MoveBuilding(pos);
				}, false, "contexthints.move".GetText(), null)
				{
					HideStrategicMode = true,
					defaultCursor = "cursor-move"
				};
				systemsManager.SetActiveInputMode(activeMode);
				subMenuButtons.MarkSelected(buttonDatas[ButtonId.Move]);
				simulateMode = delegate
				{
					if (TakeoffManager.IsCityInAir)
					{
						activeMode.DeactivateMode();
					}
					// The selection mode ends once a tile is picked, but the submenu stays open
					// while the system's active input mode is a MoveInputMode; it closes only when
					// neither mode holds.
					if (!activeMode.IsActive && !(SystemsManager.Instance.ActiveInputMode is MoveInputMode))
					{
						CloseAll();
					}
				};
			}
		}

		/// <summary>
		/// Unlike Move and Repair, this has no airborne check; the submenu closes as soon as the
		/// selection mode ends.
		/// </summary>
		protected void ActivateEnableDisable()
		{
			activeMode = new SelectTileInputMode(delegate(GridPosition pos)
			{
				EnableDisableBuilding(pos);
			}, false, "contexthints.enabledisable".GetText(), null)
			{
				HideStrategicMode = true,
				defaultCursor = "cursor-operate"
			};
			systemsManager.SetActiveInputMode(activeMode);
			subMenuButtons.MarkSelected(buttonDatas[ButtonId.EnableDisable]);
			simulateMode = delegate
			{
				if (!activeMode.IsActive)
				{
					CloseAll();
				}
			};
		}

		/// <summary>
		/// A drag-rectangle selection that is passed to PickCart; the submenu closes when the mode
		/// ends.
		/// </summary>
		protected void ActivatePickCart()
		{
			activeMode = new SelectMultiTileGridInputMode(PickCart, false, "contexthints.pickcart".GetText())
			{
				defaultCursor = "cursor-pickup"
			};
			systemsManager.SetActiveInputMode(activeMode);
			subMenuButtons.MarkSelected(buttonDatas[ButtonId.PickCart]);
			simulateMode = delegate
			{
				if (!activeMode.IsActive)
				{
					CloseAll();
				}
			};
		}

		/// <summary>
		/// Single-tile selection that passes TileHighlightPrefab; the input/output slots on the
		/// picked tile are removed.
		/// </summary>
		protected void ActivateRemoveAccessPoint()
		{
			activeMode = new SelectTileInputMode(delegate(GridPosition pos)
			{
				DelInputOutput(pos);
			}, false, "contexthints.delinout".GetText(), "TileHighlightPrefab");
			systemsManager.SetActiveInputMode(activeMode);
			subMenuButtons.MarkSelected(buttonDatas[ButtonId.RemoveAccessPoint]);
			simulateMode = delegate
			{
				if (!activeMode.IsActive)
				{
					CloseAll();
				}
			};
		}

		protected void DelInputOutput(GridPosition pos)
		{
			systemsManager.MapManager.DisplayedMap.TransportSystem.InputOutputManager.RemoveSlotsAtGrid(pos);
		}

		/// <summary>
		/// Walks the tile's objects in order. The first movable object enters move mode, and the
		/// first refusal with a non-empty error shows that error. Refusals without text are
		/// skipped. If no object decides the outcome, an empty tile included, the generic cantmove
		/// error appears.
		/// </summary>
		protected void MoveBuilding(GridPosition pos)
		{
			foreach (MapObject objectsInTile in systemsManager.MapManager.DisplayedMap.ObjectsManager.GetObjectsInTile(pos))
			{
				string error;
				if (objectsInTile.CanMoveBuilding(out error))
				{
					systemsManager.BuildManager.EnterMoveMode(objectsInTile);
					return;
				}
				if (!string.IsNullOrEmpty(error))
				{
					GameUtils.ShowErrorMessageWithSound(error, "error");
					return;
				}
			}
			GameUtils.ShowErrorMessageWithSound("messages.error.cantmove".GetText(), "error");
		}

		/// <summary>
		/// Gathers every object touching the inclusive rectangle into a set, so a building spanning
		/// several tiles is handled once; for corners (1,4) and (3,5), six tiles are scanned.
		/// Debris is rebuilt only if its shared costs are covered; otherwise an error is shown for
		/// that debris. Afterwards every gathered object goes to TryRepairBuilding.
		/// </summary>
		protected void RepairBuilding(GridPosition startPos, GridPosition endPos)
		{
			startPos.GetRect(endPos, out var first, out var second);
			HashSet<MapObject> hashSet = new HashSet<MapObject>();
			for (int i = first.x; i <= second.x; i++)
			{
				for (int j = first.y; j <= second.y; j++)
				{
					foreach (MapObject objectsInTile in MapInstance.CurrentMap.ObjectsManager.GetObjectsInTile(i, j))
					{
						hashSet.Add(objectsInTile);
					}
				}
			}
			foreach (MapObject item in hashSet)
			{
				MapObjectComponentPlayerDebris debris = item.GetComponentOfType<MapObjectComponentPlayerDebris>();
				if (debris != null)
				{
					if (!GameUtils.HasSharedCosts(debris.GetModifiedCosts()))
					{
						GameUtils.ShowErrorMessageWithSound("messages.build.cantbuild.nocosts".GetText(), "error");
					}
					else
					{
						debris.Rebuild();
					}
				}
			}
			foreach (MapObject mapObject in hashSet)
			{
				systemsManager.BuildManager.TryRepairBuilding(mapObject);
			}
		}

		/// <summary>
		/// Flips the player-disabled flag on each object in the tile whose upkeep component allows
		/// it; objects without one are left alone.
		/// </summary>
		protected void EnableDisableBuilding(GridPosition pos)
		{
			foreach (MapObject objectsInTile in systemsManager.MapManager.DisplayedMap.ObjectsManager.GetObjectsInTile(pos))
			{
				MapObjectComponentUpkeep upkeep = objectsInTile.GetComponentOfType<MapObjectComponentUpkeep>();
				if (upkeep != null && upkeep.CanPlayerDeactivate)
				{
					upkeep.SetPlayerDisabled(!upkeep.IsPlayerDeactivated);
				}
			}
		}

		/// <summary>
		/// Picks up every cart whose centre lies in the inclusive dragged rectangle, and sets
		/// WasCartPicked on the SystemsManager for each cart picked.
		/// </summary>
		protected void PickCart(GridPosition startPos, GridPosition endPos)
		{
			startPos.GetRect(endPos, out var first, out var second);
			MapInstance displayedMap = systemsManager.MapManager.DisplayedMap;
			// Iterates a snapshot, so changes PickCart makes to Carts cannot break the
			// enumeration.
			foreach (NewTransportCart newTransportCart in displayedMap.TransportSystem.Carts.ToArray())
			{
				GridPosition gridPosition = newTransportCart.CenterPosition.ToGridPosition();
				if (MapUtils.IsInBoundsSorted(first, second, gridPosition))
				{
					displayedMap.TransportSystem.PickCart(newTransportCart);
					SystemsManager.Instance.WasCartPicked = true;
				}
			}
		}
	}
}

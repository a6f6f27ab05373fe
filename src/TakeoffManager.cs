/*
 * Runs the city's launch countdown and takeoff sequence on one map, and tracks whether the city is
 * light enough to fly. Object events and launcher component handlers keep the sets of city objects
 * and launchers current. Dirty flags then make Simulate recompute total weight, carry capacity and
 * fuel cost from stat modifiers. StartLaunch pays fuel and starts the countdown; Simulate advances
 * progress, waits for the player to reach the city, autosaves, then calls StartTakeoff, which cuts
 * the city off from the rest of the map. IsInAir halts Simulate until LandingComplete clears it.
 */
using System;
using System.Linq;
using System.Collections.Generic;
using Infrastructure;
using UnityEngine;

namespace RalsaNo
{
	public class TakeoffManager
	{
		/// <summary>
		/// Serializable countdown data handed in by the caller; the manager changes this object in
		/// place rather than keeping its own copy.
		/// </summary>
		[Serializable]
		public class State
		{
			public float takeoffProgress;
			public bool startedLaunch;
			public bool hasSavedThisFrame;
			public float waitForPlayerTime;
			public float overweightTime;
			public bool takeoffDisabled;
		}
		
		public float TakeoffProgress => state.takeoffProgress;
		public float TakeoffTime { get; protected set; }
		public float WaitForPlayerMaxTime => 10;
		public int TakeoffCosts { get; protected set; }

		public bool IsTakeoffCountdownStarted => state.startedLaunch;
		public bool IsInAir { get; protected set; }
		/// <summary>
		/// Equal values count as within limits, so a carry weight of 50 and a total weight of 50
		/// still allow a launch.
		/// </summary>
		public bool IsWeightWithinLimits => CarryWeight >= TotalWeight;

		/// <summary>
		/// Is false when any link in the chain is missing, so it can be read before a city map
		/// exists.
		/// </summary>
		public static bool IsCityInAir => SystemsManager.Instance?.MapManager?.CityMap?.TakeoffManager?.IsInAir == true;

		public int TotalWeight { get; protected set; }
		public int CarryWeight { get; protected set; }

		public static int GetFuelHave()
		{
			return GameUtils.GetSharedItemCount(TypesManager.GetByKeyWithNull<ItemType>("fuel"));
		}

		/// <summary>
		/// StartLaunch relies on the result: when this returns false, the countdown is not started.
		/// </summary>
		public static bool ConsumeFuel(int amount)
		{
			return GameUtils.RemoveSharedCosts(TypesManager.GetByKeyWithNull<ItemType>("fuel"), amount);
		}

		public static void GiveFuel(int amount)
		{
			GameUtils.GivePlayerItems(TypesManager.GetByKeyWithNull<ItemType>("fuel"), amount);
		}

		protected State state;
		protected MapInstance map;

		protected HashSet<MapObjectComponentLauncher> launchers = new HashSet<MapObjectComponentLauncher>();
		protected HashSet<MapObject> cityObjects = new HashSet<MapObject>();
		
		/// <summary>
		/// Both flags start true, so the first Simulate that gets past its early return computes
		/// TotalWeight, CarryWeight and TakeoffCosts.
		/// </summary>
		protected bool weightDirty = true;
		protected bool carryDirty = true;

		protected StatModifierType buildingWeightModifier;
		protected StatModifierType carryWeightModifier;
		protected StatModifierType launchCostsModifier;
		
		/// <summary>
		/// Object add and remove events from the ObjectsManager go into this register.
		/// OnObjectAdded and OnObjectRemoved run from it only when Simulate calls CallHandlers.
		/// </summary>
		protected Infrastructure.DelayedAddRegister<MapObject> delayedObjAdder;

		protected float CarryDifferenceForTutorial;
		
		protected bool isGoBackMessageShown = false;
		protected bool isSaving = false;
		/// <summary>
		/// Counts Simulate calls made while hasSavedThisFrame is already set but no save from this
		/// instance is running.
		/// </summary>
		protected float framesSinceLoad = 0;
		
		protected float minTimeInMap;
		protected float overweightBeforeReset;

		public TakeoffManager(State state, MapInstance map)
		{
			this.state = state;
			this.map = map;
			
			IsInAir = false;
			TakeoffTime = GameConfig.Config.GetValue<float>("city.flight.takeoff-charge-time");
			minTimeInMap = GameConfig.Config.GetValue<float>("city.flight.takeoff-min-time-in-map");
			overweightBeforeReset = GameConfig.Config.GetValue<float>("config.overweight-takeoff-reset-time");
			CarryDifferenceForTutorial = GameConfig.Config.GetValue<float>("city.flight.carry-diff-tutorial");

			buildingWeightModifier = TypesManager.GetByKeyWithNull<StatModifierType>("building-weight");
			carryWeightModifier = TypesManager.GetByKeyWithNull<StatModifierType>("carry-weight");
			launchCostsModifier = TypesManager.GetByKeyWithNull<StatModifierType>("launch-costs");

			TakeoffCosts = 0;
			// Object events are routed through the delayed register, while launcher components
			// update the launcher set directly through their handlers.
			delayedObjAdder = new Infrastructure.DelayedAddRegister<MapObject>(OnObjectAdded, OnObjectRemoved);
			map.ObjectsManager.onObjectAdded += delayedObjAdder.ObjectAdded;
			map.ObjectsManager.onObjectRemoved += delayedObjAdder.ObjectRemoved;
			map.ObjectsManager.RegisterComponentHandler<MapObjectComponentLauncher>(AddLauncher, RemoveLauncher);
			
			// A modifier change only marks the matching cache dirty; the recomputation waits for
			// the next Simulate.
			StatModifiersManager.Instance.onModifierChanged += OnModifierChanged;
		}
		
		public void Simulate(float deltaTime, float unscaledTime)
		{
			// While a save is pending or the city is in the air (including during landing),
			// nothing below runs, not even the weight recalculation.
			if (isSaving || IsInAir)
			{
				return;
			}

			// Applies queued object additions and removals before the dirty flags are read at the
			// end of this call.
			delayedObjAdder.CallHandlers();

			// Overweight time builds up whether or not a countdown is running; passing
			// overweightBeforeReset only matters during a countdown.
			if (!IsWeightWithinLimits)
			{
				state.overweightTime += deltaTime;
				
				if (state.startedLaunch && state.overweightTime > overweightBeforeReset)
				{
					GameUtils.ActivateTutorial("overweight-takeoff");
					// Progress is held at zero on every call while the city stays overweight past
					// the limit. The countdown stays started and no fuel is refunded; it restarts
					// from zero once the weight is back within limits, because the advance below
					// requires IsWeightWithinLimits.
					state.takeoffProgress = 0;
				}
			}
			else
			{
				state.overweightTime = 0;
			}
			
			// Disabling takeoff during a countdown cancels it with a full fuel refund; a deltaTime
			// of zero puts the cancel off until a later call.
			if (deltaTime > 0 && state.takeoffDisabled && state.startedLaunch)
			{
				CancelLaunch(true);
				GameUtils.ShowErrorMessageWithSound(TextUtils.GetText("messages.error.takeoff-cancelled"), "error");
				return;
			}
			
			if (state.startedLaunch && deltaTime > 0 && IsWeightWithinLimits)
			{
				float t = SystemsManager.Instance.TimeManager.TimeInMap;
				
				float remainingProgress = 1 - state.takeoffProgress; // diff

				// The end time is the later of the normal finish and minTimeInMap, both measured
				// as TimeInMap. Example: with TakeoffTime 10, minTimeInMap 30, t 2 and progress 0,
				// timeLeft is max(12, 30) - 2 = 28. At t 100 with progress 0.4, timeLeft is 6, and
				// a 0.5 step adds 0.5/6 * 0.6 = 0.05, a steady 1/TakeoffTime per second.
				float timeLeft = Mathf.Max(t + remainingProgress * TakeoffTime, minTimeInMap) - t;
				
				if (remainingProgress > 0 && timeLeft > 0)
				{
					// Each frame closes deltaTime / timeLeft of the remaining gap, so progress
					// nears 1 and is set to 1 once the gap or time left reaches zero.
					float forward = deltaTime / timeLeft;
					state.takeoffProgress += forward * remainingProgress;
				}
				else
				{
					remainingProgress = 0;
					state.takeoffProgress = 1;
				}
			}

			// Also reached straight after ForceImmediateLaunch, which sets progress to 1 without
			// paying fuel.
			if (state.takeoffProgress >= 1)
			{
				if (!CheckPlayerInCity())
				{
					// The wait keeps adding up on each call. Once it reaches WaitForPlayerMaxTime
					// (10), the player unit is removed from its map and the wait starts over.
					state.waitForPlayerTime += deltaTime;
					
					if (state.waitForPlayerTime >= WaitForPlayerMaxTime)
					{
						PlayerCharacter.Instance.PlayerUnit.MapInstance.RemoveUnit(PlayerCharacter.Instance.PlayerUnit);
						state.waitForPlayerTime = 0;
					}
				}
				else
				{
					// On the first arrival this starts an autosave and sets IsInAir, so Simulate
					// stops until the save callback clears isSaving and runs StartTakeoff, which
					// sets IsInAir again.
					if (!state.hasSavedThisFrame)
					{
						state.hasSavedThisFrame = true;
						isSaving = true;
						SystemsManager.Instance.SaveSystem.AutoSave(true, () =>
						{
							state.hasSavedThisFrame = false;
							isSaving = false;
							StartTakeoff();
						});
						IsInAir = true;
					}
					else
					{
						// Reached when hasSavedThisFrame is already true in the state but this
						// instance has no save running, as with restored state. One call is
						// skipped, then takeoff goes ahead without another save.
						if (framesSinceLoad >= 1)
						{
							state.hasSavedThisFrame = false;
							StartTakeoff();
							framesSinceLoad = 0;
						}
						else
						{
							framesSinceLoad++;
						}
					}
				}
			}
			
			// Recalculation happens last, so the checks above use the values from the previous
			// call.
			if (weightDirty)
			{
				RecalcWeight();
			}
			if (carryDirty)
			{
				RecalcCarryWeight();
			}
		}

		/// <summary>
		/// Skips the weight, disabled and fuel checks; the next Simulate moves straight on to the
		/// player-in-city check.
		/// </summary>
		public void ForceImmediateLaunch()
		{
			if (state.startedLaunch)
			{
				return;
			}
			state.startedLaunch = true;
			state.takeoffProgress = 1;
		}
		
		public void DoLanding()
		{
			// IsInAir stays true through the landing animation, so Simulate does nothing until
			// LandingComplete.
			IsInAir = true;
			SystemsManager.Instance.MapManager.DisplayedMapScript.LandingDisplay.AnimateLanding();
			SystemsManager.Instance.TimeManager.FullUnpause();
		}

		public void LandingComplete()
		{
			IsInAir = false;
			GameUtils.ActivateTutorial("sit-city-info");
		}
		
		public void CancelLaunch(bool fullRefund = false)
		{
			state.startedLaunch = false;
			state.takeoffProgress = 0;
			// The half refund uses integer division, so a cost of 5 gives back 2.
			GiveFuel(fullRefund ? TakeoffCosts : TakeoffCosts / 2);
		}

		public void StartLaunch()
		{
			// The checks run in this order and stop at the first failure, so fuel is taken only
			// after weight and the disabled flag allow flight.
			if (state.startedLaunch || IsInAir)
			{
				return;
			}

			if (TotalWeight > CarryWeight)
			{
				// Player overweight, not enough lift to takeoff
				GameUtils.ShowErrorMessageWithSound(TextUtils.GetText("messages.error.tooheavy"), "error");
				return;
			}

			if (state.takeoffDisabled)
			{
				GameUtils.ShowErrorMessageWithSound(TextUtils.GetText("messages.error.cantfly"), "error");
				return;
			}
			
			if (!ConsumeFuel(TakeoffCosts))
			{
				return;
			}

			state.startedLaunch = true;
			state.takeoffProgress = 0;
		}

		public float GetObjWeight(MapObject obj)
		{
			return StatModifiersManager.Instance.ApplyModifiers(obj.Type.Weight, obj, buildingWeightModifier, obj.Type.ModifierSpecifiers);
		}
		
		public float GetCarryCapacity(MapObjectComponentLauncher launcher)
		{
			return StatModifiersManager.Instance.ApplyModifiers(launcher.CarryWeightBase, launcher.MapObject, carryWeightModifier, launcher.MapObject.Type.ModifierSpecifiers);
		}

		public int GetLaunchCosts(MapObjectComponentLauncher launcher)
		{
			// Each launcher's cost is rounded to the nearest int before RecalcCarryWeight sums the
			// costs.
			return Mathf.RoundToInt(StatModifiersManager.Instance.ApplyModifiers((float)launcher.TakeoffCosts, launcher.MapObject, launchCostsModifier, launcher.MapObject.Type.ModifierSpecifiers));
		}

		/// <summary>
		/// Removes every object of the blocker type, including those StartTakeoff places; the list
		/// is copied with ToArray because objects are removed during the loop.
		/// </summary>
		public void TakeoffComplete()
		{
			MapObjectType blockerType = TypesManager.GetByKeyWithNull<MapObjectType>(ConfigConstants.ObjectEnemyBlocker);
			
			foreach (MapObject obj in map.ObjectsManager.GetObjectsOfType(blockerType).ToArray())
			{
				map.RemoveMapObject(obj);
			}

			DestinationSelectWindowScript.StartFlightProcedure();
		}

		/// <summary>
		/// Objects whose type IsCityTileObj are skipped, so only what stands on the new tiles adds
		/// to the weight.
		/// </summary>
		public void AddCityTiles(IEnumerable<GridPosition> newCityTiles)
		{
			foreach (var tile in newCityTiles)
			{
				foreach (var obj in map.ObjectsManager.GetObjectsInTile(tile))
				{
					if (!obj.Type.IsCityTileObj())
					{
						cityObjects.Add(obj);
					}
				}
			}

			weightDirty = true;
		}

		public void SetTakeoffDisabled(bool val)
		{
			state.takeoffDisabled = val;
		}
		
		/// <summary>
		/// Sets carryDirty because both capacity and cost are sums over the launchers.
		/// </summary>
		protected void AddLauncher(MapObjectComponentLauncher component)
		{
			launchers.Add(component);
			carryDirty = true;
		}

		protected void RemoveLauncher(MapObjectComponentLauncher component)
		{
			launchers.Remove(component);
			carryDirty = true;
		}
		
		/// <summary>
		/// Runs after the autosave callback or after the restored-state delay. It resets the
		/// countdown, then severs the city from the surrounding map before going airborne.
		/// </summary>
		protected void StartTakeoff()
		{
			SystemsManager.Instance.AchievementsManager.SetAchievementProgressMax("take-off-weight", TotalWeight);

			if (SystemsManager.Instance.BuildingAttackedWarningManager.IsAttackWarningForBuilding(GameUtils.CityCore))
			{
				SystemsManager.Instance.AchievementsManager.SetAchievement("close-call");
			}

			if (SystemsManager.Instance.AchievementsManager.GetAchievementProgress("running-on-fumes") >= 1)
			{
				SystemsManager.Instance.AchievementsManager.SetAchievement("running-on-fumes");
			}
			
			isGoBackMessageShown = false;
			state.takeoffProgress = 0;
			state.startedLaunch = false;

			state.waitForPlayerTime = 0;

			HashSet<Unit> enemies = new HashSet<Unit>();

			foreach (var unit in map.UnitsManager.Units)
			{
				if (unit.Type.IsEnemy && map.CityAreaManager.IsCityTile(unit.GridPosition))
				{
					enemies.Add(unit);
				}
			}

			MapSearcher mapSearcher = new MapSearcher(map.Size).SetAllowDiagonal(false).SetValidFunc((x, y) => !map.CityAreaManager.IsCityTile(x, y));

			foreach (var enemy in enemies)
			{
				// Each enemy on a city tile is moved to the nearest non-city tile, found by a
				// search without diagonal steps.
				GridPosition outsideTile = mapSearcher.GetClosestValidNeighbor(enemy.GridPosition);
				enemy.SetPosition(outsideTile.ToWorldCenter());
			}

			// Place blockers to block camera movement
			if ((SettingsWindowScript.IsTakeoffView))
			{
				// Places one blocker object on each city tile; TakeoffComplete removes them all.
				MapObjectType blockerType = TypesManager.GetByKeyWithNull<MapObjectType>(ConfigConstants.ObjectEnemyBlocker);

				foreach (GridPosition tile in map.CityAreaManager.CityTiles)
				{
					map.ObjectsManager.AddObject(blockerType.CreateObjectState(tile.ToWorldCenter()));
				}
			}
			
			// Remove connections from city area to the rest of world for Input/Outputs
			foreach (var slot in map.TransportSystem.InputOutputManager.AllSlots)
			{
				if (!map.CityAreaManager.IsCityTile(slot.position))
				{
					map.TransportSystem.InputOutputManager.RemoveSlot(slot);
				}
			}

			// Reused for every transport node and cleared each time. Destinations are gathered
			// first and removed afterwards, so GetDestinations is not changed while it is being
			// enumerated.
			HashSet<GridPosition> destinationsToRemove = new HashSet<GridPosition>();

			// remove connections from transports
			foreach (var node in map.TransportGraphManager.AllNodes)
			{
				MapObjectComponentTransport transport = node as MapObjectComponentTransport;
				if (transport != null)
				{
					destinationsToRemove.Clear();
					foreach (var dest in transport.GetDestinations())
					{
						if (!map.CityAreaManager.IsCityTile(dest))
						{
							destinationsToRemove.Add(dest);
						}
					}
					foreach (GridPosition toRemove in destinationsToRemove)
					{
						transport.RemoveDestination(toRemove);
					}
				}
			}

			RemoveNonFlyingItems();
			
			// Remove buildings that do not fit in city
			map.BuildingModulesManager.RemoveNotInCity(cityObjects);

			// With the takeoff view on, only the flight animation starts and TakeoffComplete is
			// not called here; without it, takeoff completes at once.
			if (SettingsWindowScript.IsTakeoffView)
			{
				SystemsManager.Instance.MapManager.DisplayedMapScript.FlightDisplay.AnimateTakeoff();
				IsInAir = true;
				SystemsManager.Instance.TimeManager.FullUnpause();
			}
			else
			{
				IsInAir = true;
				TakeoffComplete();
			}
		}

		protected void ScrapNonCityBuildings()
		{
			bool destroyedMessage = false;
			
			foreach (MapObject obj in map.MapObjects.ToArray())
			{
				if (obj.Type.CanDemolish)
				{
					if (!map.CityAreaManager.IsCityTile(obj.Positions.First()))
					{
						BulldozeInputMode.DemolishBuilding(map, obj, false);
						destroyedMessage = true;
					}
				}
			}

			if (destroyedMessage)
			{
				AudioManager.PlayClipAtCamera("destroy");
			}
		}
		
		protected void RemoveNonFlyingItems()
		{
			// Every item type marked DestroyedOnFlight gets int.MaxValue in this inventory, so
			// each removal below strips all of those items from storages, production, the player
			// and global storage.
			var removeInventory = new Inventory();

			foreach (ItemType itemType in TypesManager.Instance.GetAllEntities<ItemType>())
			{
				if (itemType.DestroyedOnFlight)
				{
					removeInventory.AddItem(itemType, int.MaxValue);
				}
			}
			
			// remove from storages
			foreach (IStorageComponent storageComponent in map.ObjectsManager.GetAllComponentsOfType<IStorageComponent>())
			{
				storageComponent.RemoveItems(removeInventory);
			}

			// remove from production
			foreach (MapObjectComponentProduction objectComponentProduction in map.ObjectsManager.GetAllComponentsOfType<MapObjectComponentProduction>())
			{
				objectComponentProduction.RemoveNonFlying(removeInventory);
			}
			
			// remove from player storage
			PlayerCharacter.Instance.Inventory.RemoveInventory(removeInventory);
			SystemsManager.Instance.GlobalStorageSystem.RemoveInventory(removeInventory);
		}

		protected bool CheckPlayerInCity()
		{
			// The warning splash shows at most once per takeoff cycle, because StartTakeoff clears
			// isGoBackMessageShown.
			if (!PlayerCharacter.Instance.PlayerUnit.MapInstance.CityAreaManager.IsCityTile(PlayerCharacter.Instance.Position.ToGridPosition()))
			{
				if (!isGoBackMessageShown)
				{
					SplashMessageSystem.Instance.ShowWarningSplash(TextUtils.GetText("hud.warnings.go-to-city.title"), TextUtils.GetText("hud.warnings.go-to-city.text"), "go-to-city", SplashMessageSystem.PriorityDefaultWarning);
					isGoBackMessageShown = true;
				}
				return false;
			}

			return true;
		}

		protected void OnObjectAdded(MapObject obj)
		{
			// Only the center tile decides membership, so an object that lies partly inside the
			// city counts only if its center is on a city tile.
			if (map.CityAreaManager.IsCityTile(obj.CenterPosition.ToGridPosition()))
			{
				cityObjects.Add(obj);
				weightDirty = true;
			}
		}

		protected void OnObjectRemoved(MapObject obj)
		{
			// An object that was never added is ignored and leaves weightDirty unchanged.
			if (cityObjects.Contains(obj))
			{
				cityObjects.Remove(obj);
				weightDirty = true;
			}
		}

		protected void RecalcWeight()
		{
			float weight = 0;

			foreach (var obj in cityObjects)
			{
				weight += GetObjWeight(obj);
			}

			// Weights are summed as floats and rounded once, with the Down variant.
			TotalWeight = weight.RoundToIntFixInaccuracyDown();

			CheckTutorial();

			weightDirty = false;
		}
		
		protected void RecalcCarryWeight()
		{
			float capacity = 0;
			float cost = 0;

			foreach (var launcher in launchers)
			{
				capacity += GetCarryCapacity(launcher);
				cost += GetLaunchCosts(launcher);
			}

			// Capacity is rounded with the Up variant and the cost with the Down variant.
			CarryWeight = capacity.RoundToIntFixInaccuracyUp();
			TakeoffCosts = cost.RoundToIntFixInaccuracyDown();

			CheckTutorial();
			
			carryDirty = false;
		}

		protected void CheckTutorial()
		{
			// Example: CarryWeight 100, TotalWeight 95 and a setting of 10 give 5 < 10, so the
			// tutorial activates. A CarryWeight of 0 never activates it.
			if (CarryWeight > 0 && CarryWeight - TotalWeight < CarryDifferenceForTutorial)
			{
				GameUtils.ActivateTutorial("carrycapacity");
			}
		}
		
		protected void OnModifierChanged(StatModifierType modifier, MapEntity entity)
		{
			// The entity is not looked at, so a change to these modifiers on any entity triggers a
			// full recalculation.
			if (modifier == buildingWeightModifier)
			{
				weightDirty = true;
			}
			
			if (modifier == carryWeightModifier || modifier == launchCostsModifier)
			{
				carryDirty = true;
			}
		}
	}
}

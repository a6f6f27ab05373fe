using System;
using System.Collections.Generic;
using System.Linq;
using Infrastructure;
using RalsaNo.State;
using UnityEngine;

namespace RalsaNo
{
	/// <summary>
	/// Places, moves and repairs the player's buildings and runs the build and move input modes.
	/// Also keeps which object types the player has built and seen.
	/// </summary>
	public class BuildManager
	{
		protected BuildManagerState state;
		protected InputManager inputManager;
		protected MapManager mapManager;

		protected InputModeSystem activeMode;
		protected ConstructionType activeConstruction;

		/// <summary>
		/// True while a build mode (not a move) is active.
		/// </summary>
		public bool IsBuildModeActivew => activeMode != null && activeMode.IsActive && !(activeMode is MoveInputMode);
		public ConstructionType CurrentActiveConstruction => IsBuildModeActivew ? activeConstruction : null;
		/// <summary>
		/// Set once the player has moved a building in this session.
		/// </summary>
		public bool DidMove { get; protected set; }

		public BuildManager(BuildManagerState state, InputManager inputManager, MapManager mapManager)
		{
			this.state = state ?? new BuildManagerState();
			this.inputManager = inputManager;
			this.mapManager = mapManager;
		}

		public bool IsObjectSeen(MapObjectType type) => state.seenObjects.Contains(type.Id);

		public void MarkObjectSeen(MapObjectType type) => state.seenObjects.Add(type.Id);

		/// <summary>
		/// A built type counts as seen too.
		/// </summary>
		public void MarkObjectBuilt(MapObjectType type)
		{
			state.builtObjects.Add(type.Id);
			state.seenObjects.Add(type.Id);
		}

		public bool IsConstructionAvailable(ConstructionType construction) => construction != null && construction.IsUnlocked;

		/// <summary>
		/// Ends any build or move mode first. The mode class comes from the construction's build
		/// mode component; without one the plain single-object build mode is used.
		/// </summary>
		public void ActivateBuildMode(ConstructionType construction)
		{
			CloseBuildMode();
			activeConstruction = construction;
			activeMode = CreateBuildMode(construction);
			SystemsManager.Instance.SetActiveInputMode(activeMode);
		}

		public void CloseBuildMode()
		{
			if (activeMode != null && activeMode.IsActive)
				activeMode.DeactivateMode();
			activeMode = null;
			activeConstruction = null;
		}

		public void EnterMoveMode(MapObject obj, bool single = false)
		{
			var construction = obj.Type.GetConstruction();
			if (construction == null)
				return;

			CloseBuildMode();
			activeConstruction = construction;
			activeMode = new MoveInputMode(inputManager, this, construction, obj.MapInstance, obj, mapManager.DisplayedMapScript, single);
			SystemsManager.Instance.SetActiveInputMode(activeMode);
		}

		protected InputModeSystem CreateBuildMode(ConstructionType construction)
		{
			var map = mapManager.DisplayedMap;
			var display = mapManager.DisplayedMapScript;
			var component = construction.TypeComponents.GetComponentOfType<ConstructionComponentBuildMode>();
			if (component == null)
				return new BuildInputMode(inputManager, this, construction, map, display);

			// The config may name the class with or without its namespace.
			var assembly = typeof(BuildManager).Assembly;
			Type modeType = assembly.GetType(component.BuildModeClassName) ?? assembly.GetType(typeof(BuildManager).Namespace + "." + component.BuildModeClassName);
			if (modeType == null || !typeof(InputModeSystem).IsAssignableFrom(modeType))
			{
				Debug.LogException(new LoggedException("Unknown build mode " + component.BuildModeClassName + " for " + construction.Key));
				return new BuildInputMode(inputManager, this, construction, map, display);
			}

			return (InputModeSystem)Activator.CreateInstance(modeType, inputManager, this, construction, map, display, component);
		}

		/// <summary>
		/// Checks the map bounds, the maximum amount, optionally the costs, and every build limit
		/// component of the construction; failMessage tells the first reason found.
		/// </summary>
		public bool IsMatchBuildLimits(ConstructionType construction, MapInstance map, WorldPosition position, int rotation, bool checkCosts, out string failMessage)
		{
			rotation = NormalizeRotation(rotation);
			var calc = new MapObjectPositionCalc(position, construction.ConstructedObject.Size, rotation, true);
			if (calc.gridPositions.Any(x => !MapUtils.IsInBounds(x, map.Size)))
			{
				failMessage = TextUtils.GetText("messages.build.cantbuild.blocked");
				return false;
			}

			if (construction.MaxAmount >= 0)
			{
				GetHaveMaxBuilding(construction, out int have, out int max);
				if (have >= max)
				{
					failMessage = TextUtils.GetText("hud.construction.max-amount", GameUtils.GetHaveMaxTextWithColor(have, max));
					return false;
				}
			}

			if (checkCosts && !IsFree(construction) && !GameUtils.HasSharedCosts(construction.GetModifiedCosts()))
			{
				failMessage = TextUtils.GetText("messages.build.cantbuild.nocosts");
				return false;
			}

			foreach (var limit in GetBuildLimits(construction))
			{
				if (!limit.CanBuild(map, position, rotation, out failMessage))
					return false;
			}

			failMessage = null;
			return true;
		}

		/// <summary>
		/// Whether one tile passes every build limit of the construction, for the availability
		/// display.
		/// </summary>
		public bool IsValidBuildTileForDisplay(ConstructionType construction, MapInstance map, GridPosition pos)
		{
			return GetBuildLimits(construction).All(x => x.IsValidBuildtileForDisplay(map, pos));
		}

		public bool HasBuildLimits(ConstructionType construction) => GetBuildLimits(construction).Any();

		/// <summary>
		/// Counts the constructed type on the city map; the maximum includes granted modifiers.
		/// </summary>
		public void GetHaveMaxBuilding(ConstructionType construction, out int have, out int max)
		{
			have = mapManager.CityMap?.ObjectsManager.GetObjectsOfType(construction.ConstructedObject).Count() ?? 0;
			max = construction.MaxAmount + (SystemsManager.Instance?.GlobalStorageSystem?.GetMaxBuildingModifiers(construction) ?? 0);
		}

		/// <summary>
		/// Returns the new object, or null when the place or the costs do not allow it. Without
		/// canDestroySoil the build is refused where it would clear objects from the footprint;
		/// only firstBuilt plays the build sound, so a dragged row sounds once.
		/// </summary>
		public MapObject BuildObject(ConstructionType construction, MapInstance map, WorldPosition position, int rotation, bool showErrors = true,
			List<GameComponentState> modifications = null, bool canDestroySoil = true, bool firstBuilt = true, bool ignoreBuildRules = false)
		{
			if (construction.RandomRotation && !ignoreBuildRules)
				rotation = UnityEngine.Random.Range(0, 4);
			rotation = NormalizeRotation(rotation);

			var calc = new MapObjectPositionCalc(position, construction.ConstructedObject.Size, rotation, true);
			if (!ignoreBuildRules)
			{
				if (!IsMatchBuildLimits(construction, map, position, rotation, false, out string error))
				{
					if (showErrors)
						GameUtils.ShowErrorMessageWithSound(error);
					return null;
				}

				if (!canDestroySoil && WouldDestroyObjects(construction, map, calc))
					return null;
			}

			var obj = map.ConstructionSystem.AddConstruction(construction.Id, calc.center, rotation, map, modifications ?? new List<GameComponentState>(), showErrors);
			if (obj != null && firstBuilt && !string.IsNullOrEmpty(construction.BuildSound))
				AudioManager.PlayClipAtCamera(construction.BuildSound);
			return obj;
		}

		/// <summary>
		/// Tiles the object already covers count as free, so it can be shifted onto itself.
		/// </summary>
		public MapObject MoveObject(ConstructionType construction, MapInstance map, WorldPosition position, int rotation, MapObject origObject, bool showErrors)
		{
			rotation = NormalizeRotation(rotation);
			var calc = new MapObjectPositionCalc(position, construction.ConstructedObject.Size, rotation, true);
			var ownTiles = new HashSet<GridPosition>(origObject.Positions);
			string error = null;
			bool valid = calc.gridPositions.All(x => MapUtils.IsInBounds(x, map.Size));
			if (!valid)
				error = TextUtils.GetText("messages.build.cantbuild.blocked");
			foreach (var limit in GetBuildLimits(construction))
			{
				if (valid && calc.gridPositions.Any(x => !ownTiles.Contains(x) && !limit.IsValidBuildtileForDisplay(map, x)))
				{
					limit.CanBuild(map, position, rotation, out error);
					valid = false;
				}
			}

			if (!valid)
			{
				if (showErrors)
					GameUtils.ShowErrorMessageWithSound(error);
				return null;
			}

			var moved = map.ObjectsManager.MoveObject(origObject, calc.center, rotation);
			DidMove = true;
			if (!string.IsNullOrEmpty(construction.BuildSound))
				AudioManager.PlayClipAtCamera(construction.BuildSound);
			return moved;
		}

		/// <summary>
		/// Null when the object cannot be repaired or is not damaged. With "repair-costs" set the
		/// price is that many funds, otherwise the construction costs, both scaled by the missing
		/// health and rounded up.
		/// </summary>
		public IReadOnlyInventory GetRepairCosts(MapObject obj)
		{
			var health = obj.HealthComponent;
			if (health == null || health.HealthPercent >= 1f)
				return null;

			float missing = 1f - health.HealthPercent;
			if (obj.Type.FluxRepairCosts >= 0)
			{
				var costs = new Inventory();
				costs.AddItem("funds", Mathf.CeilToInt(obj.Type.FluxRepairCosts * missing));
				return costs;
			}

			var construction = obj.Type.GetConstruction();
			return construction?.GetModifiedCosts().MakeCopy().Multiply(missing, Mathf.CeilToInt);
		}

		public bool TryRepairBuilding(MapObject obj)
		{
			var costs = GetRepairCosts(obj);
			if (costs == null || !GameUtils.RemoveCostsOrShowError(costs))
				return false;

			obj.HealthComponent.SetHealthPercent(1f);
			return true;
		}

		protected IEnumerable<IBuildLimitsComponent> GetBuildLimits(ConstructionType construction)
		{
			return construction.TypeComponents.GetComponents().OfType<IBuildLimitsComponent>();
		}

		protected bool IsFree(ConstructionType construction)
		{
			return DebugSettings.Instance.freeBuildings || SystemsManager.Instance.GlobalStorageSystem.GetFreeBuildingsAmount(construction) > 0;
		}

		/// <summary>
		/// The same objects that ConstructionSystem clears when it places the construction.
		/// </summary>
		protected bool WouldDestroyObjects(ConstructionType construction, MapInstance map, MapObjectPositionCalc calc)
		{
			var destroyTags = construction.TypeComponents.GetComponentOfType<ConstructionComponentDestroyOnBuild>()?.DestroyTags;
			return calc.gridPositions.SelectMany(x => map.ObjectsManager.GetObjectsInTile(x)).Any(obj =>
				!obj.Type.TypeComponents.GetComponentsOfType<MapObjectComponentDestroyOnBuild>().IsEmpty()
				|| destroyTags != null && obj.Tags.ContainsAny(destroyTags));
		}

		/// <summary>
		/// Build modes may rotate below zero (-1 is a left turn from 0); objects take 0 to 3.
		/// </summary>
		protected static int NormalizeRotation(int rotation) => (rotation % 4 + 4) % 4;
	}
}

/*
 * Keeps a flow field that steers raid units toward their targets, and recomputes it on a
 * background thread. Map events feed two shared structures. Per-tile path weights and the target
 * set are guarded by ffLock, and the set of raid units by unitsLock. Each calculation snapshots
 * targets, weights and unit positions and velocities under those locks, then hands them to the
 * ContinuumFlowFieldGenerator. The constructor subscribes to events, then InitAfterCaching must
 * run to build the generator, compute once synchronously and start the thread. Simulate wakes the
 * thread and pulls in the newest result, and Stop interrupts the thread.
 */
namespace RalsaNo
{
	using Infrastructure;
	using System.Collections.Generic;
	using System.Threading;
	using UnityEngine;

	public class RaidFlowFieldSystem
	{
		private MapInstance map;
		private GridPosition size;
		private int maxSteps;
		private bool targetIsCityCore;
		private EntityFilterType blockFilter;
		/// <summary>
		/// Guards possibleTargets and weights, which main-thread event handlers write while the
		/// worker thread reads them in ExecuteFlowFieldOnce.
		/// </summary>
		private object ffLock = new object();
		/// <summary>
		/// Guards raidUnits, which the unit handlers change while the worker thread snapshots it.
		/// </summary>
		private object unitsLock = new object();
		private ContinuumFlowFieldGenerator flowFieldGenerator;
		private HashSet<MapEntity> possibleTargets = new HashSet<MapEntity>();
		private HashSet<Unit> raidUnits = new HashSet<Unit>();
		/// <summary>
		/// Traversal cost per tile: a base of 100 plus the RaidPathfindingCost of every object
		/// covering that tile.
		/// </summary>
		private int[,] weights;

		/// <summary>
		/// Latest result fetched from the generator; it is replaced as a whole by FetchLastCalc
		/// rather than edited in place.
		/// </summary>
		private WorldPosition[,] flowField;
		public WorldPosition[,] FlowField => flowField;
		private GridPosStruct[,] flowFieldParents;
		public GridPosStruct[,] FlowFieldParents => flowFieldParents;
		private Thread flowFieldThread;
		/// <summary>
		/// Auto-reset, so each WaitOne consumes one signal, and several Set calls made before the
		/// worker waits again collapse into a single calculation.
		/// </summary>
		private EventWaitHandle waitForCalc;

		private int calculationsCount;
		private int frameCount;

		public RaidFlowFieldSystem(MapInstance map, bool targetIsCityCore, int maxSteps)
		{
			this.map = map;
			this.targetIsCityCore = targetIsCityCore;
			this.maxSteps = maxSteps;
			size = map.Size;
			blockFilter = TypesManager.GetByKeyWithNull<EntityFilterType>("block-enemy");
			weights = new int[size.x, size.y];

			for (int i = 0; i < size.x; i++)
			{
				for (int j = 0; j < size.y; j++)
				{
					// Base cost of 100; for example, an object with cost 50 raises its tiles to
					// 150, and removing it brings them back to 100.
					weights[i, j] = 100;
				}
			}

			map.ObjectsManager.onObjectAdded += ObjectAdded;
			map.ObjectsManager.onObjectRemoved += ObjectRemoved;

			// Raid units are tracked in both modes because their positions and velocities feed the
			// crowd cost.
			map.UnitsManager.RegisterComponentHandler<UnitComponentRaidAi>(RaidUnitAdded, RaidUnitRemoved);

			// Thinking this shouldn't matter on the "normal" flow because we're just targeting
			// the city. No need to check units or objects every time we walk past them.
			if (!targetIsCityCore)
			{
				// In aggro mode any attackable unit or object that passes IsValidTarget can become
				// a target; in city-core mode the only target comes from ObjectAdded.
				map.UnitsManager.RegisterComponentHandler<MapEntityComponentAttackable>(AddAttackable, RemoveAttackable);
				map.ObjectsManager.RegisterComponentHandler<MapEntityComponentAttackable>(AddAttackable, RemoveAttackable);
			}

			// Created signaled, so the worker's first WaitOne returns without waiting for
			// Simulate.
			waitForCalc = new EventWaitHandle(true, EventResetMode.AutoReset);
		}

		public void InitAfterCaching()
		{
			bool[,] isBlockedMap = map.BlockedTilesManager.GetOrCreateBlockerMap(blockFilter).blockedTiles;
			var settings = new ContinuumFlowFieldGenerator.Settings()
			{
				blocked = isBlockedMap,
				crowdednessMultiplier = GameConfig.Config.GetValue<float>("config.ai.flow-field.unit-crowdedness-mul"),
				crowdCostToWeightMultiplier = GameConfig.Config.GetValue<float>("config.ai.flow-field.crowd-cost-to-weight-mul"),
				unitSpeed = GameConfig.Config.GetValue<float>("config.ai.flow-field.ref-unit-speed"),
				maxCrowdPrice = Mathf.RoundToInt(GameConfig.Config.GetValue<float>("config.ai.flow-field.max-crowd-price") * 100f),
				maxSteps = maxSteps
			};

			flowFieldGenerator = new ContinuumFlowFieldGenerator(map.Size, settings);
			// A synchronous first calculation fills FlowField before the thread exists, so
			// Simulate and callers never see it unset.
			ExecuteFlowFieldOnce();
			flowFieldGenerator.FetchLastCalc(out flowField, out flowFieldParents);

			// Interrupt from Stop raises ThreadInterruptedException inside WaitOne or Sleep, and
			// catching it lets the loop end without an unhandled exception.
			flowFieldThread = new Thread(() => { try { ExecuteFlowFieldThread(); } catch (ThreadInterruptedException) { } });
			flowFieldThread.Name = "RaidFlowFieldThread" + (targetIsCityCore ? "Normal" : "Aggro");
			flowFieldThread.Start();
		}

		public void Simulate(float deltaTime)
		{
			// A recalculation is requested only while time runs and raid units exist; otherwise
			// the worker stays blocked in WaitOne.
			if (!SystemsManager.Instance.TimeManager.IsPaused && raidUnits.Count > 0)
			{
				waitForCalc.Set();
			}

			frameCount = UnityEngine.Time.frameCount;

			// The result is copied in only when the generator reports a new one, so frames without
			// a finished calculation keep the previous field.
			if (flowFieldGenerator.LastCalcChanged)
			{
				flowFieldGenerator.FetchLastCalc(out flowField, out flowFieldParents);
			}
		}

		public void Stop()
		{
			flowFieldThread?.Interrupt();
			flowFieldThread = null;
		}

		private void ExecuteFlowFieldThread()
		{
			while (true)
			{
				waitForCalc.WaitOne();

				calculationsCount++;
				ExecuteFlowFieldOnce();

				// After each calculation the city-core worker sleeps 250 ms, which caps it at
				// about four calculations per second.
				if (targetIsCityCore)
				{
					// if we are targeting city core, we can simulate way less times per second without losing any real ai ability
					Thread.Sleep(250);
				}
			}
		}

		private void ExecuteFlowFieldOnce()
		{
			// Everything the generator needs is copied here, so the long calculation runs without
			// holding either lock.
			int[,] weightsCopy = null;
			List<GridPosStruct> targetPositions = new List<GridPosStruct>();

			lock (ffLock)
			{
				foreach (MapEntity target in possibleTargets)
				{
					// A unit counts as one target tile at its center; an object contributes every
					// tile it occupies.
					if (target is Unit)
					{
						targetPositions.Add(target.CenterPosition.ToGridPositionStruct());
						continue;
					}

					try
					{
						foreach (GridPosition gp in target.GetPositions())
						{
							targetPositions.Add(gp.ToStruct());
						}
					}
					catch (System.Exception e)
					{
						// Can happen when an object is created with a use limit (e.g. beacon)
						// The queries don't know the beacon place exists yet, and so we get a null ref trying to access that object
						Debug.LogException(e);
					}
				}

				// The copy is taken under ffLock, so ObjectAdded and ObjectRemoved cannot change
				// weights halfway through it.
				weightsCopy = new int[size.x, size.y];

				for (int i = 0; i < size.x; i++)
				{
					for (int j = 0; j < size.y; j++)
					{
						weightsCopy[i, j] = weights[i, j];
					}
				}
			}

			ContinuumEntity[] units;

			lock (unitsLock)
			{
				units = new ContinuumEntity[raidUnits.Count];
				int unitCounter = 0;

				foreach (Unit unit in raidUnits)
				{
					// Each raid unit is reduced to its position and current velocity, which the
					// generator uses for crowding.
					units[unitCounter] = new ContinuumEntity(unit.WorldPosition.ToVector2(), unit.CurrentVelocity);
					unitCounter += 1;
				}
			}

			flowFieldGenerator.CalculateFlowField(weightsCopy, targetPositions, units);
		}

		private void ObjectAdded(MapObject obj)
		{
			// Thinking this shouldn't matter for the "normal" flow because we've found the city core already.
			if (possibleTargets.Count == 0 && targetIsCityCore && obj.Type.Key == ConfigConstants.ObjectCommandCenter)
			{
				// The set is empty only until the first command center arrives, so later command
				// centers are not added.
				possibleTargets.Add(obj);

				if (flowFieldGenerator != null) // happens when we are loading after refresh
				{
					ExecuteFlowFieldOnce();
					// Recomputed on the calling thread so the field points at the new core at
					// once, without waiting for the worker.
					flowFieldGenerator.FetchLastCalc(out flowField, out flowFieldParents);
				}
			}

			if (obj.Type.RaidPathfindingCost > 0)
			{
				lock (ffLock)
				{
					foreach (GridPosition gp in obj.GetPositions())
					{
						// Cost is added per covered tile, and ObjectRemoved subtracts the same
						// amount per tile, so weights return to base when the same object leaves.
						weights[gp.x, gp.y] += obj.Type.RaidPathfindingCost;
					}
				}
			}
		}

		private void ObjectRemoved(MapObject obj)
		{
			if (obj.Type.RaidPathfindingCost > 0)
			{
				lock (ffLock)
				{
					foreach (GridPosition gp in obj.GetPositions())
					{
						weights[gp.x, gp.y] -= obj.Type.RaidPathfindingCost;
					}
				}
			}
		}

		protected void AddAttackable(MapEntityComponentAttackable component)
		{
			if (IsValidTarget(component))
			{
				lock (ffLock)
				{
					possibleTargets.Add(component.MapEntity);
				}
			}
		}

		protected void RemoveAttackable(MapEntityComponentAttackable component)
		{
			lock (ffLock)
			{
				possibleTargets.Remove(component.MapEntity);
			}
		}

		protected void RaidUnitAdded(UnitComponentRaidAi component)
		{
			lock (unitsLock)
			{
				raidUnits.Add(component.Unit);
			}
		}

		protected void RaidUnitRemoved(UnitComponentRaidAi component)
		{
			lock (unitsLock)
			{
				raidUnits.Remove(component.Unit);
			}
		}

		protected bool IsValidTarget(MapEntityComponentAttackable component)
		{
			if (!component.IsAttackableTag("player"))
			{
				return false;
			}

			// A target must carry the "player" attackable tag and have a type flagged as a raid
			// target.
			return component.MapEntity.MapEntityType.IsRaidTarget;
		}
	}
}

/*
 * Runs defensive enemy AI on a map. Component handlers keep an index of attackable targets tagged
 * "player" and of units with a defensive AI. Each Simulate call decides for every AI at once on
 * worker threads, then adds the chosen attack, chase or return task on the calling thread. Workers
 * record decisions in an ExecuteResult and flip aggro flags through SetAggroed, which locks
 * aggroedEnemies. Costly aggro scans are rationed by a round-robin queue so each AI gets about one
 * every 0.75 seconds, and aggro spreads to nearby enemy AIs.
 */
using System.Collections.Generic;
using System.Linq;
using Infrastructure;
using UnityEngine;

namespace RalsaNo
{
	public class EnemyDefensiveAiSystem
	{
		/// <summary>
		/// Per-AI state looked up by component in aiStates; while aggroed, the AI checks attack
		/// range every frame and searches out to its deaggro range.
		/// </summary>
		public class AiStateInfo
		{
			public bool aggroed;
		}

		/// <summary>
		/// One AI's decision from a worker thread; task states are only built here and are added as
		/// components later in Simulate.
		/// </summary>
		private class ExecuteResult
		{
			public UnitComponentDefensiveAi aiComponent;

			/// <summary>
			/// When set, Simulate removes any existing attack, chase and return task before adding
			/// the new one.
			/// </summary>
			public bool cancelAll;
			/// <summary>
			/// Set when an unaggroed AI first picks a chase target, so nearby enemy AIs are aggroed
			/// too.
			/// </summary>
			public bool aggroIndirect;

			public State.MapEntityComponentAttackTaskState attackTask;
			public State.UnitComponentMoveTaskState returnTask;
			public State.UnitComponentChaseTaskState chaseTask;
		}

		public class ExecuteData
		{
			/// <summary>
			/// AIs allowed to run the full aggro or deaggro scan this frame; the others only look
			/// for targets in attack range, and only if already aggroed.
			/// </summary>
			public HashSet<UnitComponentDefensiveAi> aisToAggroCheck;

			public ExecuteData(HashSet<UnitComponentDefensiveAi> aisToAggroCheck)
			{
				this.aisToAggroCheck = aisToAggroCheck;
			}
		}

		public bool HasAggroedEnemy => aggroedEnemies.Count > 0;

		protected MapInstance map;
		protected Infrastructure.TypesManager typesManager;

		/// <summary>
		/// Grid index of attackable map objects for range queries; attackable units are found
		/// through the map's unit position manager instead.
		/// </summary>
		protected RectGridSpacePartitionManager<MapObject> objTargets;
		/// <summary>
		/// Every tracked target keyed by entity; it also filters unit range queries down to valid
		/// targets.
		/// </summary>
		protected Dictionary<MapEntity, MapEntityComponentAttackable> targetComps = new Dictionary<MapEntity, MapEntityComponentAttackable>();
		protected Dictionary<Unit, UnitComponentDefensiveAi> ais = new Dictionary<Unit, UnitComponentDefensiveAi>();
		protected Dictionary<UnitComponentDefensiveAi, AiStateInfo> aiStates = new Dictionary<UnitComponentDefensiveAi, AiStateInfo>();

		/// <summary>
		/// Fetched lazily in Simulate and cleared in RemoveAttackable, so a replaced player unit is
		/// picked up again.
		/// </summary>
		protected MapEntityComponentAttackable playerUnitAttackable;
		/// <summary>
		/// Round-robin schedule for aggro scans; entries of removed AIs stay until dequeued and are
		/// dropped then.
		/// </summary>
		protected Queue<UnitComponentDefensiveAi> aggroCheckOrder = new Queue<UnitComponentDefensiveAi>();
		protected HashSet<Unit> aggroedEnemies = new HashSet<Unit>();

		protected const float aggroCheckInterval = 0.75f;

		protected StatModifierType untargetableStat;
		/// <summary>
		/// Computed once per Simulate before workers start, so every worker sees the same value for
		/// the frame.
		/// </summary>
		protected bool playerUntargetable;

		private ThreadTaskSystem<UnitComponentDefensiveAi, ExecuteData, ExecuteResult> threadTaskSystem;

		public EnemyDefensiveAiSystem(MapInstance map, Infrastructure.TypesManager typesManager)
		{
			this.map = map;
			this.typesManager = typesManager;

			objTargets = new RectGridSpacePartitionManager<MapObject>(map.Size, 10);

			untargetableStat = TypesManager.GetByKeyWithNull<StatModifierType>("untargetable");

			// Both units and objects may carry either component, so handlers are registered on
			// both managers.
			map.UnitsManager.RegisterComponentHandler<MapEntityComponentAttackable>(AddAttackable, RemoveAttackable);
			map.ObjectsManager.RegisterComponentHandler<MapEntityComponentAttackable>(AddAttackable, RemoveAttackable);
			map.UnitsManager.RegisterComponentHandler<UnitComponentDefensiveAi>(AddAi, RemoveAi);
			map.ObjectsManager.RegisterComponentHandler<UnitComponentDefensiveAi>(AddAi, RemoveAi);

			threadTaskSystem = new ThreadTaskSystem<UnitComponentDefensiveAi, ExecuteData, ExecuteResult>(GameConfig.WorkerThreadCount, GameConfig.MaxWorkthreadTime, "DefensiveAiSystem", ExecuteUnit);

			PubsubManager.Instance.onTargetHit += OnTargetHit;
		}

		public void Simulate(float deltaTime)
		{
			// A zero step skips all AI work, including the aggro scan budget.
			if (Utils.FloatEqual(deltaTime, 0f))
			{
				return;
			}
			
			if (playerUnitAttackable == null)
			{
				playerUnitAttackable = PlayerCharacter.Instance?.PlayerUnit?.Attackable;
			}
			// The player counts as untargetable when the untargetable modifiers applied to a base
			// of 0 give a positive value.
			playerUntargetable = playerUnitAttackable != null && StatModifiersManager.Instance.ApplyModifiers(0f, playerUnitAttackable.MapEntity, untargetableStat) > 0f;
			
			// Scan budget scales with elapsed time: 30 AIs and deltaTime 0.25 give ceil(0.25 /
			// 0.75 * 30) = 10 scans, capped at 200.
			int aggroChecks = Mathf.Min(200, Mathf.CeilToInt(deltaTime / aggroCheckInterval * aggroCheckOrder.Count));
			// A set, because with a long step the queue wraps: deltaTime 1.5 with 10 AIs gives 20
			// dequeues but only 10 distinct entries.
			HashSet<UnitComponentDefensiveAi> aisToAggroCheck = new HashSet<UnitComponentDefensiveAi>();
			for (int i = 0; i < aggroChecks; ++i)
			{
				if (aggroCheckOrder.Count == 0)
				{
					break;
				}
				
				UnitComponentDefensiveAi ai = aggroCheckOrder.Dequeue();
				// Requeued only while still registered, which drops stale entries of removed AIs.
				if (ais.ContainsKey(ai.Unit))
				{
					aisToAggroCheck.Add(ai);
					aggroCheckOrder.Enqueue(ai);
				}
			}

			var executeResults = threadTaskSystem.ExecuteConcurrently(ais.Values.ToArray(), new ExecuteData(aisToAggroCheck), out var abandoned);

			foreach (var executeResult in executeResults)
			{
				// A null result is logged and the remaining results of this frame are not applied.
				if (executeResult == null)
				{
					Utils.LogException("Null execute ai result");
					return;
				}
				
				UnitComponentDefensiveAi aiComponent = executeResult.aiComponent;
				// Old tasks are removed before the new one is added, so they never run side by
				// side.
				if (executeResult.cancelAll)
				{
					CancelPreviousCommands(aiComponent);
				}

				// only one of these can happen at once
				if (executeResult.attackTask != null)
				{
					MapEntityComponentAttackTask task = (MapEntityComponentAttackTask)aiComponent.MapEntity.AddComponent(executeResult.attackTask);
					aiComponent.SetAttackTask(task);
				}
				else if (executeResult.returnTask != null)
				{
					aiComponent.ReturnTask = (UnitComponentMoveTask)aiComponent.Unit.AddComponent(executeResult.returnTask);
				}
				else if (executeResult.chaseTask != null)
				{
					aiComponent.ChaseTask = (UnitComponentChaseTask)aiComponent.MapEntity.AddComponent(executeResult.chaseTask);
				}

				// Runs after the chase task is added and on this thread, so aiStates is not
				// written by workers here.
				if (executeResult.aggroIndirect)
				{
					AggroIndirect(aiComponent);
				}
			}
		}

		public void Stop()
		{
			threadTaskSystem.Stop();
		}
		
		protected void AddAttackable(MapEntityComponentAttackable component)
		{
			// Targets without the "player" tag are never tracked, so no AI can pick them.
			if (!IsValidTarget(component))
			{
				return;
			}
			
			targetComps[component.MapEntity] = component;
			if (component.MapEntity is MapObject objTarget)
			{
				objTargets.AddObject(objTarget);
			}
		}

		protected void RemoveAttackable(MapEntityComponentAttackable component)
		{
			if (component.MapEntity is MapObject objTarget)
			{
				objTargets.RemoveObject(objTarget);
			}
			
			targetComps.Remove(component.MapEntity);

			if (playerUnitAttackable == component)
			{
				playerUnitAttackable = null;
			}
		}

		protected void AddAi(UnitComponentDefensiveAi component)
		{
			// A new AI starts unaggroed and joins the end of the scan queue.
			ais[component.Unit] = component;
			aiStates[component] = new AiStateInfo();
			aggroCheckOrder.Enqueue(component);
		}

		protected void RemoveAi(UnitComponentDefensiveAi component)
		{
			// The queue entry is left in place and skipped in Simulate.
			ais.Remove(component.Unit);
			aiStates.Remove(component);
			aggroedEnemies.Remove(component.Unit);
		}

		/// <summary>
		/// Runs on a worker thread once per AI. In order, it keeps a valid running attack, attacks
		/// a target in attack range if aggroed, and stops unless this AI is scheduled for a scan. A
		/// scanned AI chases the closest target or returns home.
		/// </summary>
		private ExecuteResult ExecuteUnit(UnitComponentDefensiveAi aiComponent, ExecuteData data)
		{
			ExecuteResult result = new ExecuteResult
			{
				aiComponent = aiComponent,
			};

			// Home is captured from the unit's position the first time it is evaluated.
			if (aiComponent.HomePosition == null) 
			{
				aiComponent.SetHomePosition(aiComponent.Unit.CenterPosition);
			}

			AiStateInfo aiState = aiStates[aiComponent];
			
			float attackRange = aiComponent.Attacker.Range;
			float unitAggroRange = aiComponent.UnitAggroRange;
			float buildingAggroRange = aiComponent.BuildingAggroRange;
			float deaggroRange = aiComponent.DeaggroRange;

			bool aggroed = aiState.aggroed;
			// Inactive while unaggroed; CommandAttack, ChaseTarget and ReturnToGuardPoint set it
			// again.
			aiComponent.Unit.isInactive = !aggroed;
				
			if (aiComponent.AttackTask != null)
			{
				// let a already running attack task finish before doing anything else
				// unless the player turns untargetable
				if (aiComponent.AttackTask.IsValid && (!playerUntargetable || !aiComponent.AttackTask.Target.MapEntity.IsEntityPlayerCharacter()))
				{
					return result;
				}
				// Reached when the attack is no longer valid or its target is the player who just
				// became untargetable.
				result.cancelAll = true;
			}

			if (aggroed)
			{
				MapEntityComponentAttackable targetInAttackRange = GetTargetInRange(aiComponent, attackRange);
				if (targetInAttackRange != null) // chase after target in attack range, even if aggroRange is temporarily higher
				{
					CommandAttack(aiComponent, aiState, targetInAttackRange, result);
					return result;
				}
			}

			// do not do the full slow aggro and deaggro checks at once, spread it out over multiple frames
			if (!data.aisToAggroCheck.Contains(aiComponent))
			{
				return result;
			}
			
			// Once aggroed, both unit and building targets are kept out to deaggroRange, which
			// gives range hysteresis.
			if (aggroed)
			{
				unitAggroRange = deaggroRange;
				buildingAggroRange = deaggroRange;
			}
			MapEntityComponentAttackable closestTargetInAggroRange = GetClosestAggroInRange(aiComponent.MapEntity.CenterPosition, aiComponent.MapEntity.CenterPosition, unitAggroRange, buildingAggroRange);
			if (aiComponent.ChaseTask != null)
			{
				// A chase whose target is gone from range, or no longer the closest, is cancelled.
				if (closestTargetInAggroRange == null || closestTargetInAggroRange.MapEntity != aiComponent.ChaseTask.Target)
				{	
					result.cancelAll = true;
				}
			}

			// If the current chase still has the closest target, this and the next block do
			// nothing and the chase continues.
			if ((aiComponent.ChaseTask == null || result.cancelAll) && closestTargetInAggroRange != null) 
			{
				ChaseTarget(aiComponent, aiState, closestTargetInAggroRange, result);
				// Only the switch from unaggroed broadcasts aggro.
				if (!aggroed) 
				{
					result.aggroIndirect = true;
				}
				return result;
			}

			// When a chase is cancelled and no target is found, no return is issued now; Simulate
			// removes the chase, and the next scan sends the unit home.
			if (aiComponent.ChaseTask == null)
			{
				ReturnToGuardPoint(aiComponent, aiState, result);
			}

			return result;
		}
		

		private void CancelPreviousCommands(UnitComponentDefensiveAi aiComponent)
		{
			if (aiComponent.AttackTask != null)
			{
				aiComponent.MapEntity.RemoveComponent(aiComponent.AttackTask);
			}
			if (aiComponent.ChaseTask != null)
			{
				aiComponent.MapEntity.RemoveComponent(aiComponent.ChaseTask.ThisComponent);
			}
			if (aiComponent.ReturnTask != null)
			{
				aiComponent.MapEntity.RemoveComponent(aiComponent.ReturnTask.ThisComponent);
			}
		}

		/// <summary>
		/// cancelAll makes Simulate drop any chase or return task before adding the attack.
		/// </summary>
		private void CommandAttack(UnitComponentDefensiveAi aiComponent, AiStateInfo aiState, MapEntityComponentAttackable target, ExecuteResult result)
		{
			aiComponent.Unit.isInactive = false;
			result.cancelAll = true;
			SetAggroed(aiComponent, aiState, true);
			result.attackTask = new State.MapEntityComponentAttackTaskState(aiComponent.Attacker.GetEntityRef(), target.GetEntityRef(), false);
		}

		private void ReturnToGuardPoint(UnitComponentDefensiveAi aiComponent, AiStateInfo aiState, ExecuteResult result)
		{
			aiComponent.Unit.isInactive = true;
			SetAggroed(aiComponent, aiState, false);
			
			// No new order if a return is already running and kept, or if the unit is within a
			// squared distance of 0.3, about 0.55 units, of home.
			if ((aiComponent.ReturnTask != null && !result.cancelAll) || MapUtils.GetDistanceSquared(aiComponent.MapEntity.CenterPosition, aiComponent.HomePosition) <= 0.3f )
			{
				return;
			}

			result.cancelAll = true;
			
			EntityFilterType enemyUnitFilterType = TypesManager.GetByKeyWithNull<EntityFilterType>("block-enemy-movement");
			// If this returns a position, home is moved there for good.
			WorldPosition homePosition = GameUtils.CheckAndUnblockPosition(map, aiComponent.HomePosition, enemyUnitFilterType );
			if (homePosition != null) 
			{
				aiComponent.SetHomePosition(homePosition);
			}

			result.returnTask = new State.UnitComponentMoveTaskState(aiComponent.HomePosition);
		}

		private void ChaseTarget(UnitComponentDefensiveAi aiComponent, AiStateInfo aiState, MapEntityComponentAttackable target, ExecuteResult result)
		{
			aiComponent.Unit.isInactive = false;
			result.cancelAll = true;
			SetAggroed(aiComponent, aiState, true);
			
			// The chase state gets the target and the attacker's range.
			result.chaseTask = new State.UnitComponentChaseTaskState(target.GetEntityRef(), aiComponent.Attacker.Range);
		}

		private void SetAggroed(UnitComponentDefensiveAi aiComponent, AiStateInfo aiState, bool value)
		{
			// aggroedEnemies only changes on a transition; the lock is needed because many workers
			// call this at once.
			if (aiState.aggroed != value)
			{
				aiState.aggroed = value;
				lock (aggroedEnemies)
				{
					if (value)
					{
						aggroedEnemies.Add(aiComponent.Unit);
					}
					else
					{
						aggroedEnemies.Remove(aiComponent.Unit);
					}
				}
			}
		}

		private bool IsValidTarget(MapEntityComponentAttackable component)
		{
			return component.IsAttackableTag("player");
		}

		/// <summary>
		/// Closest target by squared distance among player-owned tracked units and tracked objects
		/// within range, skipping the player character while untargetable.
		/// </summary>
		private MapEntityComponentAttackable GetTargetInRange(UnitComponentDefensiveAi aiComponent, float range)
		{
			// Find closest attack target
			MapEntityComponentAttackable targetInRange = null;
			float targetInRangeDistSqr = float.MaxValue;
			
			IEnumerable<Unit> targetUnits = map.UnitsManager.UnitPositionManager.GetUnitsInRange(aiComponent.MapEntity.CenterPosition, range, UnitPositionManager.UnitOwner.Player, x => targetComps.ContainsKey(x));
			foreach (Unit u in targetUnits)
			{
				if (playerUntargetable && u.IsPlayerCharacter)
				{
					continue;
				}
				Utils.UpdateMin(targetComps[u], MapUtils.GetDistanceSquared(aiComponent.MapEntity.CenterPosition, u.CenterPosition), ref targetInRange, ref targetInRangeDistSqr);
			}
			IEnumerable<MapObject> objTargetsInRange = objTargets.GetObjectsInRange(aiComponent.MapEntity.CenterPosition, range);
			foreach (MapObject obj in objTargetsInRange)
			{
				Utils.UpdateMin(targetComps[obj], obj.GetDistanceSquared(aiComponent.MapEntity.CenterPosition), ref targetInRange, ref targetInRangeDistSqr);
			}

			return targetInRange;
		}

		/// <summary>
		/// Range is measured from aggroCenter and candidates are ranked by distance to
		/// distanceCenter, with separate ranges for units and buildings; ExecuteUnit passes the
		/// same position for both.
		/// </summary>
		private MapEntityComponentAttackable GetClosestAggroInRange(WorldPosition aggroCenter, WorldPosition distanceCenter, float unitRange, float buildingRange)
		{
			// Find closest aggro target
			MapEntityComponentAttackable targetInRange = null;
			float targetInRangeDistSqr = float.MaxValue;

			IEnumerable<Unit> targetUnits = map.UnitsManager.UnitPositionManager.GetUnitsInRange(aggroCenter, unitRange, UnitPositionManager.UnitOwner.Player, x => targetComps.ContainsKey(x));
			foreach (Unit u in targetUnits)
			{
				if (playerUntargetable && u.IsPlayerCharacter)
				{
					continue;
				}
				Utils.UpdateMin(targetComps[u], MapUtils.GetDistanceSquared(distanceCenter, u.CenterPosition), ref targetInRange, ref targetInRangeDistSqr);
			}
			IEnumerable<MapObject> buildTargets = objTargets.GetObjectsInRange(aggroCenter, buildingRange);
			foreach (MapObject obj in buildTargets)
			{
				Utils.UpdateMin(targetComps[obj], obj.GetDistanceSquared(distanceCenter), ref targetInRange, ref targetInRangeDistSqr);
			}

			return targetInRange;
		}

		/// <summary>
		/// Hitting a registered enemy unit with a defensive AI spreads aggro from it.
		/// </summary>
		private void OnTargetHit(MapEntityComponentAttackable target)
		{
			if (target.MapEntity is Unit unit && unit.Type.IsEnemy && ais.ContainsKey(unit))
			{
				AggroIndirect(ais[unit]);
			}
		}
		
		/// <summary>
		/// Marks every enemy unit with a defensive AI within IndirectRange as aggroed without
		/// issuing tasks; their next ExecuteUnit then uses attack range and deaggro range.
		/// </summary>
		private void AggroIndirect(UnitComponentDefensiveAi mainAggro)
		{
			IEnumerable<Unit> targetUnits = map.UnitsManager.UnitPositionManager.GetUnitsInRange(mainAggro.MapEntity.CenterPosition, mainAggro.IndirectRange, UnitPositionManager.UnitOwner.Enemy, null);
			foreach (Unit u in targetUnits)
			{
				UnitComponentDefensiveAi ai = u.GetComponentOfType<UnitComponentDefensiveAi>();
				if (ai != null)
				{
					aiStates[ai].aggroed = true;
					aggroedEnemies.Add(u);
				}
			}
		}
	}
}

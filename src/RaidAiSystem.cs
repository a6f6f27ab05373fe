/*
 * Drives raid units on each simulation step. It refreshes the aggro and normal flow fields and
 * applies queued AI registrations. Then, for every raid group, it runs a per-unit decision on
 * worker threads and applies the returned attack or move tasks on the calling thread. Map
 * component handlers collect attackable components tagged "player" as possible targets, and raid
 * AI components are grouped by group id. Each unit scans tiles along its flow-field parent chain
 * for a target in range, and otherwise gets a move task whose speed depends on whether its group
 * has turned aggro.
 */
using Infrastructure;
using RalsaNo.State;
using System;
using System.Collections.Generic;
using System.Linq;
using Unity.Profiling;
using UnityEngine;

namespace RalsaNo
{
    public class RaidAiSystem
    {
        /// <summary>
        /// Raid units that share a group id. isAggro becomes true once any member stands on a tile
        /// covered by the aggro flow field, and nothing in this class sets it back to false. From
        /// then on the whole group moves at each unit's own speed instead of the configured raid
        /// speed.
        /// </summary>
        public class RaidGroup
        {
            public uint groupId;
            public bool isAggro = false;
            public HashSet<UnitComponentRaidAi> units = new HashSet<UnitComponentRaidAi>();
            public bool unitMoved = true;
            public RaidGroup(uint groupId)
            {
                this.groupId = groupId;
            }
            /// <summary>
            /// AddAi hooks this to each member's onGridChanged and RemoveAi unhooks it; all it does
            /// is raise the unitMoved flag.
            /// </summary>
            public void OnUnitMoved(MapEntity unit)
            {
                unitMoved = true;
            }
        }
        /// <summary>
        /// Holds the outcome of one unit's decision. It is built on a worker thread and applied by
        /// ExecuteGroupAi. cancelAll removes the unit's current tasks first, and at most one of
        /// attackTask or moveTask is applied, with attack taking precedence.
        /// </summary>
        private class ExecuteResult
        {
            public UnitComponentRaidAi ai;
            public bool cancelAll;
            public MapEntityComponentAttackTaskState attackTask;
            public UnitComponentRaidMoveTaskState moveTask;
        }

        public RaidFlowFieldSystem NormalRaidFlowFieldSystem { get; private set; }
        public RaidFlowFieldSystem AggroRaidFlowFieldSystem { get; private set; }

        protected RaidAiSystemState state;
        protected MapInstance map;
        protected BlockedTilesManager blockedTilesManager;
        protected List<GridPosition> basePositions;
        /// <summary>
        /// Groups keyed by group id. A group is created by the first AddAi for its id and dropped
        /// when its last unit is removed, so a later unit with the same id starts a fresh,
        /// non-aggro group.
        /// </summary>
        protected Dictionary<uint, RaidGroup> raidgroups = new Dictionary<uint, RaidGroup>();
        /// <summary>
        /// Holds only entities whose attackable component has the "player" tag; tile scans ignore
        /// any entity not in this set.
        /// </summary>
        protected HashSet<MapEntity> possibleTargets = new HashSet<MapEntity>();
        protected DelayedAddRegister<UnitComponentRaidAi> delayedAdder = null;

        protected float raidMoveSpeed = 0;

        /// <summary>
        /// The flow field to use when in aggro mode
        /// </summary>
        protected WorldPosition[,] aggroFlowField;

        /// <summary>
        /// The flow field parents to use when in aggro mode
        /// </summary>
        protected GridPosStruct[,] aggroFlowParents;

        /// <summary>
        /// The flow field to use when not in aggro mode
        /// </summary>
        protected WorldPosition[,] normalFlowField;

        /// <summary>
        /// The flow field parents to use when not in aggro mode
        /// </summary>
        protected GridPosStruct[,] normalFlowParents;

        /// <summary>
        /// Recomputed in each Simulate. When true, player-character targets are skipped in tile
        /// scans and existing attacks on them are cancelled.
        /// </summary>
        protected bool playerUntargetable = false;

        private ThreadTaskSystem<UnitComponentRaidAi, RaidGroup, ExecuteResult> threadTaskSystem;

        public RaidAiSystem(RaidAiSystemState state, MapInstance map, List<GridPosition> basePositions)
        {
            this.state = state;
            this.map = map;
            this.basePositions = basePositions;
            this.blockedTilesManager = map.BlockedTilesManager;
            map.UnitsManager.RegisterComponentHandler<MapEntityComponentAttackable>(AddAttackable, RemoveAttackable);
            map.ObjectsManager.RegisterComponentHandler<MapEntityComponentAttackable>(AddAttackable, RemoveAttackable);

            // Raid units can be added when map is in mid simulate for range check.
            // Use delayed add to defer the register until next simulate
            delayedAdder = new DelayedAddRegister<UnitComponentRaidAi>(AddAi, RemoveAi);
            map.UnitsManager.RegisterComponentHandler<UnitComponentRaidAi>(delayedAdder.ObjectAdded, delayedAdder.ObjectRemoved);


            raidMoveSpeed = GameConfig.Config.GetValue<float>("config.combat.raid-move-speed");
            var aggroRange = Mathf.RoundToInt(GameConfig.Config.GetValue<int>("config.combat.raid-aggro-range"));

            // The aggro field is limited to the configured aggro range, while the normal field is
            // given int.MaxValue as its range.
            AggroRaidFlowFieldSystem = new RaidFlowFieldSystem(map, false, aggroRange);
            NormalRaidFlowFieldSystem = new RaidFlowFieldSystem(map, true, int.MaxValue);

            // ExecuteUnit runs on worker threads, and each batch may take at most
            // GameConfig.MaxWorkthreadTime before it counts as timed out.
            threadTaskSystem = new ThreadTaskSystem<UnitComponentRaidAi, RaidGroup, ExecuteResult>(GameConfig.WorkerThreadCount, GameConfig.MaxWorkthreadTime, "RaidAiSystem", ExecuteUnit);
        }
        /// <summary>
        /// Raid flow field, only for debug
        /// </summary>
        private Transform ffDisplay;
        private GameObject[,] ffDisplayObjects;

        public void Simulate(float deltaTime)
        {
            // Only for testing

            // Testing using keyboard, show all raid flow field
            if (DebugSettings.Instance.enableDebugTools)
            {
                if (Input.GetKeyDown(KeyCode.Alpha9))
                {
                    ShowRaidFlowField();
                }
                if (Input.GetKeyDown(KeyCode.Alpha8))
                {
                    ShowAggroFlowField();
                }
                if (Input.GetKeyDown(KeyCode.Alpha7))
                {
                    RemoveFlowFieldDisplay();
                }
            }
            // Testing end

            if (Utils.FloatEqual(deltaTime, 0))
            {
                // Does not need to calculate in this case
                return;
            }

            // Each field system is simulated before its arrays are copied into these fields, so
            // ExecuteUnit in this step indexes the latest arrays.
            AggroRaidFlowFieldSystem.Simulate(deltaTime);
            aggroFlowField = AggroRaidFlowFieldSystem.FlowField;
            aggroFlowParents = AggroRaidFlowFieldSystem.FlowFieldParents;

            NormalRaidFlowFieldSystem.Simulate(deltaTime);
            normalFlowField = NormalRaidFlowFieldSystem.FlowField;
            normalFlowParents = NormalRaidFlowFieldSystem.FlowFieldParents;

            // Pending AI adds and removes land here, before the group loop below enumerates
            // raidgroups.
            delayedAdder.CallHandlers();

            var player = PlayerCharacter.Instance?.PlayerUnit;
            // A player counts as untargetable when the "untargetable" stat modifier, applied to a
            // base value of 0, gives a positive result.
            playerUntargetable = player != null && StatModifiersManager.Instance.ApplyModifiers(0, player, TypesManager.GetByKeyWithNull<StatModifierType>("untargetable")) > 0;

            foreach (RaidGroup group in raidgroups.Values)
            {
                ExecuteGroupAi(group);
            }
        }
        /// <summary>
        /// Testing for showing raid flow field
        /// </summary>
        public void ShowRaidFlowField()
        {
            ShowOrrefreshFlowField((x, y) => { return normalFlowField[x, y]; });
        }

        public void ShowAggroFlowField()
        {
            ShowOrrefreshFlowField((x, y) => { return aggroFlowField[x, y]; });
        }

        /// <summary>
        /// Destroying the root object also removes every marker under it, and clearing the array
        /// makes the next show call rebuild the grid.
        /// </summary>
        public void RemoveFlowFieldDisplay()
        {
            if (ffDisplay != null)
            {
                GameObject.Destroy(ffDisplay.gameObject);
            }
            ffDisplayObjects = null;
            ffDisplay = null;
        }

        /// <summary>
        /// Creates the marker grid and its root object on first use. New markers are made only for
        /// tiles within 40 columns and 30 rows of the mouse tile; with the mouse at (100, 50) that
        /// is x 60..140 and y 20..80. Markers that already exist are refreshed wherever they are,
        /// hidden where the field has no direction and otherwise turned to face it.
        /// </summary>
        private void ShowOrrefreshFlowField(Func<int, int, WorldPosition> getDirection)
        {
            if (ffDisplayObjects == null)
            {
                ffDisplayObjects = new GameObject[map.Size.x, map.Size.y];
                ffDisplay = new GameObject().transform;
                ffDisplay.position = Vector3.zero;
                ffDisplay.localScale = Vector3.one;
                ffDisplay.eulerAngles = Vector3.zero;
            }
            GridPosition center = InputManager.Instance.GetMapMousePosition().ToGridPosition();
            GameObject debugDisplayPrefab = ResourceLoader<GameObject>.GetResource("Prefabs/Markers", "DebugDirectionPrefab");
            for (int i = 0; i < map.Size.x; i++)
            {
                for (int j = 0; j < map.Size.y; j++)
                {
                    if (ffDisplayObjects[i, j] == null)
                    {
                        if (i < center.x - 40 || i > center.x + 40 || j > center.y + 30 || j < center.y - 30)
                        {
                            continue;
                        }
                        var display = Utils.InstantiateChild(debugDisplayPrefab, ffDisplay);
                        display.transform.position = new GridPosStruct(i, j).ToWorldCenter().ToVector3(0.5f);
                        ffDisplayObjects[i, j] = display;
                    }
                    var dir = getDirection(i, j);
                    if (dir == null)
                    {
                        ffDisplayObjects[i, j].SetActive(false);
                    }
                    else
                    {
                        ffDisplayObjects[i, j].SetActive(true);
                        ffDisplayObjects[i, j].transform.forward = dir.ToVector3(0f);
                    }
                }
            }
        }
        // End testing of raid flow field

        public void Stop()
        {
            // Stops both flow field systems and the worker threads of the AI task system.
            NormalRaidFlowFieldSystem?.Stop();
            AggroRaidFlowFieldSystem?.Stop();
            threadTaskSystem.Stop();
        }

        protected void AddAttackable(MapEntityComponentAttackable component)
        {
            if (IsValidTarget(component))
            {
                possibleTargets.Add(component.MapEntity);
            }
        }

        protected void RemoveAttackable(MapEntityComponentAttackable component)
        {
            possibleTargets.Remove(component.MapEntity);
        }

        protected void AddAi(UnitComponentRaidAi component)
        {
            // A raid unit is marked active when it enters the AI system; its group is created on
            // demand from the component's group id.
            component.Unit.isInactive = false;
            RaidGroup group = raidgroups.GetOrAddFunc(component.GroupId, () => { return new RaidGroup(component.GroupId); });
            group.units.Add(component);
            component.Unit.onGridChanged += group.OnUnitMoved;
            // The chase task, if the unit has one, is cached so CancelPreviousCommands can remove
            // it.
            UnitComponentChaseTask task = component.Unit.GetComponentOfType<UnitComponentChaseTask>();
            if (task != null)
            {
                component.ChaseTask = task;
            }
        }

        protected void RemoveAi(UnitComponentRaidAi component)
        {
            // If the component's group is already gone, this only logs a warning.
            RaidGroup group = raidgroups.GetOrDefault(component.GroupId);
            if (group == null)
            {
                Debug.LogWarning("Trying to remove a raid AI but group is not found");
                return;
            }
            component.Unit.onGridChanged -= group.OnUnitMoved;

            group.units.Remove(component);
            // An empty group is discarded, which also drops its isAggro state.
            if (group.units.Count == 0)
            {
                raidgroups.Remove(group.groupId);
            }
        }


        /// <summary>
        /// Blocks until every unit of the group is processed or the batch times out, then applies
        /// the results in unit order on the calling thread. A null result is left when ExecuteUnit
        /// throws or the batch times out; it is logged and ends the loop, so no later result of
        /// this group is applied.
        /// </summary>
        protected void ExecuteGroupAi(RaidGroup group)
        {
            var arr = group.units.ToArray();
            var results = threadTaskSystem.ExecuteConcurrently(arr, group, out bool timeout);
            foreach (var executeResult in results)
            {
                if (executeResult == null)
                {
                    Utils.LogException("Null execute ai result");
                    return;
                }
                var ai = executeResult.ai;
                if (executeResult.cancelAll)
                {
                    // Cancellation runs before the new component is added, so the old tasks are
                    // removed first.
                    CancelPreviousCommands(ai);
                }

                if (executeResult.attackTask != null)
                {
                    // The added component is handed back to the AI so later steps can compare it
                    // with a target and cancel it.
                    var comp = ai.MapEntity.AddComponent(executeResult.attackTask) as MapEntityComponentAttackTask;
                    ai.SetAttackTask(comp);
                }
                else if (executeResult.moveTask != null)
                {
                    ai.SetMoveTask(ai.MapEntity.AddComponent(executeResult.moveTask) as UnitComponentRaidMoveTask);
                }
            }
        }

        /// <summary>
        /// Get the overriden speed for group.
        /// </summary>
        /// <param name="group">Group</param>
        /// <returns>Max speed for the group</returns>
        protected float GetMaxSpeedForGroup(RaidGroup group)
        {
            // Returns the configured raid move speed, whatever the group.
            return raidMoveSpeed;
        }

        /// <summary>
        /// Runs on a worker thread. It only reads shared state and fills the result, except for
        /// setting group.isAggro. An existing attack is cancelled when it is invalid or aimed at an
        /// untargetable player. An attack on a map object that is not a wall is kept and ends the
        /// decision, while one on a wall or a unit still lets the scan below pick a new target.
        /// </summary>
        private ExecuteResult ExecuteUnit(UnitComponentRaidAi aiComponent, RaidGroup group)
        {
            var result = new ExecuteResult();
            result.ai = aiComponent;
            if (aiComponent.AttackTask != null)
            {
                if (!aiComponent.AttackTask.IsValid || (playerUntargetable && aiComponent.AttackTask.Target.MapEntity.IsEntityPlayerCharacter()))
                {
                    result.cancelAll = true;
                }
                else if (aiComponent.AttackTask.Target.MapEntity is MapObject obj && !obj.Type.IsWall)
                {
                    // This raid unit is alreadly attacking the target
                    return result;
                }
            }

            // The squared range is compared against squared distances; a range of 3 gives 9.
            float unitRangeSqr = aiComponent.Attacker.Range;
            unitRangeSqr *= unitRangeSqr;
            var unitWorldPos = aiComponent.MapEntity.WorldPosition;
            var myPos = unitWorldPos.ToGridPositionStruct();
            // A non-null aggro direction under the unit means it is inside the aggro range, so its
            // whole group turns aggro.
            if (!group.isAggro && aggroFlowField[myPos.x, myPos.y] != null)
            {
                group.isAggro = true;
            }


            // Delegate for check and attack for each of the tile
            bool CheckAndDoAttackInTile(int x, int y)
            {
                // Map objects in the tile are tried before the player-owned units in it, and the
                // first entity that gets an attack ends the scan.
                var objects = map.ObjectsManager.GetObjectsInTileOrNull(x, y);
                if (objects != null)
                {
                    foreach (MapObject obj in objects)
                    {
                        if (CheckAndDoAttack(obj))
                        {
                            return true;
                        }
                    }
                }
                foreach (var unit in map.UnitsManager.UnitPositionManager.GetUnitsInGrid(new GridPosStruct(x, y), UnitPositionManager.UnitOwner.Player))
                {
                    if (playerUntargetable && unit.IsPlayerCharacter)
                    {
                        continue;
                    }
                    if (CheckAndDoAttack(unit))
                    {
                        return true;
                    }
                }
                return false;
            }
            bool CheckAndDoAttack(MapEntity mapEntity)
            {
                // An entity must be a tracked target and be within attack range, measured from the
                // unit's world position rather than its tile.
                if (possibleTargets.Contains(mapEntity))
                {
                    if (mapEntity.GetDistanceSquared(unitWorldPos) <= unitRangeSqr)
                    {
                        CommandAttack(aiComponent, mapEntity.GetComponentOfType<MapEntityComponentAttackable>(), result);
                        return true;
                    }
                }
                return false;
            }


            // Aggro range is 1.25 of attack range. Only check aggros if the raid is not aggro yet
            // We use .25 because when a raid unit attack the unit, the unit might step out at least .5 tile away from the unit.
            // Which in turns, the raid unit may actually need to move again because attack range is out of range.
            // Attack 1 -> Opponent move away -> Raid move towards -> ...
            // So this change might help in such case the aggro check might kick in rather than targeting other buildings or moving towards the player
            var aggroRange = Mathf.CeilToInt(aiComponent.Attacker.Range * 1.25f);

            // No need to do actual A->B pathfinding.
            {
                // Full aggro + attack range one tile at a time
                var pos = myPos;
                // Follows the aggro parents when the unit's tile has one, otherwise the normal
                // parents. With Range 4 the aggro range is ceil(5.0) = 5, so up to 6 tiles, the
                // unit's own tile included, are checked along the chain.
                var parent = aggroFlowParents[myPos.x, myPos.y].IsNull ? normalFlowParents : aggroFlowParents;
                for (int i = 0; i <= aggroRange; i++)
                {
                    if (CheckAndDoAttackInTile(pos.x, pos.y))
                    {
                        return result;
                    }
                    pos = parent[pos.x, pos.y];
                    // A null parent ends the chain early.
                    if (pos.IsNull)
                    {
                        break;
                    }
                }
            }

            // When no target is found, aggro groups move at the unit type's speed and all other
            // groups at the group speed.
            ExecuteMove(aiComponent, group.isAggro ? aiComponent.Unit.Type.Speed : GetMaxSpeedForGroup(group), result);
            return result;
        }

        /// <summary>
        /// Queue command to move unit towards the target
        /// </summary>
        /// <param name="aiComponent">Raid Unit</param>
        /// <param name="maxSpeed">Maximum move speed</param>
        /// <param name="executeResult">Result to fill with the move task</param>
        private void ExecuteMove(UnitComponentRaidAi aiComponent, float maxSpeed, ExecuteResult executeResult)
        {
            // A new move task is made only when earlier commands are being cancelled or the unit
            // has no move task; otherwise its current move task keeps running. cancelAll is set so
            // any old tasks are removed before the new one is added.
            if (executeResult.cancelAll || aiComponent.MoveTask == null)
            {
                executeResult.cancelAll = true;
                executeResult.moveTask = new UnitComponentRaidMoveTaskState(maxSpeed);
            }
        }

        /// <summary>
        /// Cancel the task currently assigned to this unit
        /// </summary>
        /// <param name="aiComponent">Raid Unit</param>
        private void CancelPreviousCommands(UnitComponentRaidAi aiComponent)
        {
            // Each task component that is present is removed from the entity; the move task is
            // removed through its ThisComponent.
            if (aiComponent.AttackTask != null)
            {
                // Cancel attack command
                aiComponent.MapEntity.RemoveComponent(aiComponent.AttackTask);
            }
            if (aiComponent.ChaseTask != null)
            {
                // Cancel chase command
                aiComponent.MapEntity.RemoveComponent(aiComponent.ChaseTask);
            }
            if (aiComponent.MoveTask != null)
            {
                aiComponent.MapEntity.RemoveComponent(aiComponent.MoveTask.ThisComponent);
            }
        }

        private bool IsValidTarget(MapEntityComponentAttackable component)
        {
            return component.IsAttackableTag("player");
        }

        /// <summary>
        /// Queue command to attack
        /// </summary>
        /// <param name="aiComponent">Raid Unit</param>
        /// <param name="target">Attack target</param>
        private void CommandAttack(UnitComponentRaidAi aiComponent, MapEntityComponentAttackable target, ExecuteResult result)
        {
            // Attacking the current target again is skipped unless earlier checks already chose to
            // cancel; any other target replaces all of the unit's current tasks.
            if (!result.cancelAll && aiComponent.AttackTask != null && aiComponent.AttackTask.Target == target)
            {
                return;
            }

            result.cancelAll = true;
            result.attackTask = new MapEntityComponentAttackTaskState(aiComponent.Attacker.GetEntityRef(), target.GetEntityRef(), false);
        }
    }
}

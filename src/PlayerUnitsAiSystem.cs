/*
 * Keeps a set of enemy-tagged attackables and a set of player-controlled units, filled by add and
 * remove handlers on both the units and objects managers. Each Simulate call drives every
 * controlled unit: it applies a changed move command, keeps a still-valid attack task, and
 * otherwise attacks the first enemy in range or resumes its move. Tasks are components added to
 * the unit's map entity, and each command first removes the unit's existing attack and move tasks.
 */
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using Infrastructure;

namespace RalsaNo
{
    public class PlayerUnitsAiSystem
    {
        protected MapInstance map;
        protected EntityFilterType entityFilter;
        protected BlockedTilesManager blockedTilesManager;
        protected Infrastructure.TypesManager typesManager;

        /// <summary>
        /// Holds only components that were enemy-tagged when registered; the tag is not checked
        /// again later.
        /// </summary>
        protected HashSet<MapEntityComponentAttackable> targets = new HashSet<MapEntityComponentAttackable>();
        protected HashSet<UnitComponentPlayerControlled> ais = new HashSet<UnitComponentPlayerControlled>();
        
        public PlayerUnitsAiSystem(MapInstance map, BlockedTilesManager blockedTilesManager, Infrastructure.TypesManager typesManager)
        {
            this.map = map;
            this.blockedTilesManager = blockedTilesManager;
            this.typesManager = typesManager;
            this.entityFilter = typesManager.GetByKey<EntityFilterType>("block-player");

            map.UnitsManager.RegisterComponentHandler<MapEntityComponentAttackable>(AddAttackable, RemoveAttackable);
            map.ObjectsManager.RegisterComponentHandler<MapEntityComponentAttackable>(AddAttackable, RemoveAttackable);
            map.UnitsManager.RegisterComponentHandler<UnitComponentPlayerControlled>(AddAi, RemoveAi);
            map.ObjectsManager.RegisterComponentHandler<UnitComponentPlayerControlled>(AddAi, RemoveAi);
        }

        public void Simulate(float deltaTime)
        {
            foreach (var ai in ais)
            {
                ExecuteAi(ai);
            }
        }

        /// <summary>
        /// True when any unit has a move destination whose MoveAttack flag equals the argument.
        /// </summary>
        public bool HasMoveCommands(bool moveAttack)
        {
            return ais
                .Where(x=> x.MoveCommandDest != null && x.MoveAttack == moveAttack)
                .IsEmpty() == false;
        }

        protected void AddAttackable(MapEntityComponentAttackable component)
        {
            if (IsValidTarget(component))
            {
                targets.Add(component);
            }
        }

        protected void RemoveAttackable(MapEntityComponentAttackable component)
        {
            targets.Remove(component);
        }

        protected void AddAi(UnitComponentPlayerControlled component)
        {
            ais.Add(component);
        }

        protected void RemoveAi(UnitComponentPlayerControlled component)
        {
            ais.Remove(component);
        }

        protected void ExecuteAi(UnitComponentPlayerControlled aiComponent)
        {
            // The flag is cleared before acting; a destination issues a new move task, and a null
            // destination cancels both tasks.
            if (aiComponent.CommandChanged)
            {
                aiComponent.ClearCommandsChangedFlag();
                if (aiComponent.MoveCommandDest != null)
                {
                    CommandMove(aiComponent, aiComponent.MoveCommandDest);
                }
                else
                {
                    CancelCommands(aiComponent);
                }
            }

            if (aiComponent.AttackTask != null)
            {
                // A valid attack task keeps the unit busy; an invalid one is removed before a new
                // target is sought.
                if (aiComponent.AttackTask.IsValid) //this attack is already assigned
                    return;
                else
                    aiComponent.MapEntity.RemoveComponent(aiComponent.AttackTask);
            }
            // A plain move ignores enemies until its task is gone, while an attack-move keeps
            // scanning.
            if (aiComponent.MoveTask != null && !aiComponent.MoveAttack)
            {
                // wait for current move task to be completed, do not look for target
                return;
            }

            var target = GetTargetInRange(aiComponent);
            if (target != null)
            {
                CommandAttack(aiComponent, target);
            }
            else
            {
                // With no target, a move toward a destination that is still set is reissued, for
                // example after an attack has ended.
                if (aiComponent.MoveTask == null && aiComponent.MoveCommandDest != null)
                {
                    CommandMove(aiComponent, aiComponent.MoveCommandDest);
                }
            }
        }

        /// <summary>
        /// Squared distance is compared with squared range, so range 3 tests against 9. The first
        /// match in set order is returned, not the nearest.
        /// </summary>
        protected MapEntityComponentAttackable GetTargetInRange(UnitComponentPlayerControlled aiComponent)
        {
            float maxDist = aiComponent.Attacker.Range;
            maxDist *= maxDist;
            foreach (var target in targets)
            {
                if (aiComponent.MapEntity.GetDistanceSquared(target.MapEntity) <= maxDist)
                    return target;
            }
            return null;
        }

        protected bool IsValidTarget(MapEntityComponentAttackable component)
        {
            return component.IsAttackableTag("enemy");
        }

        /// <summary>
        /// Existing tasks are removed first, then a new attack task is built from the attacker's
        /// and target's entity refs.
        /// </summary>
        protected void CommandAttack(UnitComponentPlayerControlled aiComponent, MapEntityComponentAttackable target)
        {
            if (aiComponent.AttackTask != null)
            {
                aiComponent.MapEntity.RemoveComponent(aiComponent.AttackTask);
            }
            if (aiComponent.MoveTask != null)
            {
                aiComponent.MapEntity.RemoveComponent(aiComponent.MoveTask.ThisComponent);
            }

            var attackTask = (MapEntityComponentAttackTask)aiComponent.MapEntity.AddComponent(
                new State.MapEntityComponentAttackTaskState(
                    aiComponent.Attacker.GetEntityRef(),
                    target.GetEntityRef(),
                    false));
            aiComponent.SetAttackTask(attackTask);
        }

        /// <summary>
        /// Follows the same order as CommandAttack: remove both tasks, then add a move task for
        /// dest.
        /// </summary>
        protected void CommandMove(UnitComponentPlayerControlled aiComponent, WorldPosition dest)
        {
            if (aiComponent.AttackTask != null)
            {
                aiComponent.MapEntity.RemoveComponent(aiComponent.AttackTask);
            }
            if (aiComponent.MoveTask != null)
            {
                aiComponent.MapEntity.RemoveComponent(aiComponent.MoveTask.ThisComponent);
            }

            var moveTask = (UnitComponentMoveTask)aiComponent.MapEntity.AddComponent(
                new State.UnitComponentMoveTaskState(dest));
            aiComponent.SetMoveTask(moveTask);
        }

        protected void CancelCommands(UnitComponentPlayerControlled aiComponent)
        {
            if (aiComponent.AttackTask != null)
            {
                aiComponent.MapEntity.RemoveComponent(aiComponent.AttackTask);
            }
            if (aiComponent.MoveTask != null)
            {
                aiComponent.MapEntity.RemoveComponent(aiComponent.MoveTask.ThisComponent);
            }
        }
    }
}

/*
 * Drives automatic defending for an entity that has an attacker. Each GiveOrders call from the
 * turret AI system either picks a target in range and adds an attack task component, or drops the
 * current task once its target is no longer valid. The current task is kept both as a live
 * reference and as an entity reference in the component state, which InitAfterCaching resolves
 * back. A removal callback cancels everything if the given task is removed elsewhere, guarded by a
 * flag while the component clears tasks itself.
 */
using Infrastructure;
using RalsaNo.State;
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;


namespace RalsaNo
{
    public class MapEntityComponentDefendAi : MapEntityComponent
    {
        protected MapEntityComponentAttackTask givenTask;
        protected MapEntityComponentAttacker attacker;

        private bool isClearingCommands;
        private bool wasDisabled;
        
        public MapEntityComponentAttacker Attacker => attacker;

        protected MapEntityComponentDefendAiState State => (MapEntityComponentDefendAiState)state;
        

        public MapEntityComponentDefendAi(MapEntityComponentDefendAiState state, MapEntity obj) : base(state, obj)
        {
            obj.onChildComponentRemoved += ComponentRemoved;
        }

        public override void InitAfterCaching()
        {
            givenTask = Map.GetComponentFromRef<MapEntityComponentAttackTask>(State.currentTask);
            // First throws when the entity has no attacker component, so one must exist before
            // caching completes.
            attacker = MapEntity.GetComponentsOfType<MapEntityComponentAttacker>().First();
            
            base.InitAfterCaching();
        }

        public void GiveOrders(TurretAiSystem aiSystem)
        {
            // Commands are cancelled only on the call where the entity becomes disabled; while it
            // stays disabled, no orders are given at all.
            bool isDisabled = MapEntity is MapObject mo && !Map.DisableSystem.IsObjectEnabled(mo);
            bool disabledChanged = isDisabled && !wasDisabled;
            wasDisabled = isDisabled;
            if (disabledChanged)
            {
                CancelCommands();
            }
            if (isDisabled)
            {
                return;
            }
            if (givenTask == null)
            {
                // A new target is only sought when the entity has no task components at all, so
                // tasks from other sources are left alone.
                if (MapEntity.GetComponentsOfType<ITask>().IsEmpty())
                {
                    MapEntityComponentAttackable target = GetValidTarget(aiSystem);
                    if (target != null)
                    {
                        CancelCommands();
                        CommandAttack(attacker, target);
                    }
                }

                return;
            }

            // An invalid target drops the task here; a new one is picked on the next call, once no
            // task is present.
            if (!IsValidTarget(givenTask.Target, aiSystem))
            {
                CancelCommands();
            }
        }

        protected MapEntityComponentAttackable GetValidTarget(TurretAiSystem aiSystem)
        {
            return aiSystem.GetTargetInRange(attacker, this);
        }

        protected bool IsValidTarget(MapEntityComponentAttackable target, TurretAiSystem aiSystem)
        {
            if (target == null)
            {
                return false;
            }

            if (!aiSystem.IsActiveTarget(target))
            {
                return false;
            }

            // Compares squared distances to avoid a square root; range 5 allows a squared distance
            // of up to 25.
            if (MapEntity.CenterPosition.GetDistanceSquared(target.MapEntity.CenterPosition) >
                attacker.Range * attacker.Range)
            {
                return false;
            }

            return true;
        }

        protected void CancelCommands()
        {
            // The flag stops ComponentRemoved from re-entering CancelCommands for each removal
            // made here, and the list copy lets components be removed while iterating. Every ITask
            // on the entity is removed, not only the given task.
            isClearingCommands = true;
            foreach (ITask t in new List<ITask>(MapEntity.GetComponentsOfType<ITask>()))
            {
                MapEntity.RemoveComponent((GameComponent)t);
            }

            State.currentTask = null;
            givenTask = null;
            isClearingCommands = false;
        }

        protected void CommandAttack(MapEntityComponentAttacker attacker, MapEntityComponentAttackable attackable)
        {
            MapEntityComponentAttackTask task = (MapEntityComponentAttackTask)MapEntity.AddComponent(
                new MapEntityComponentAttackTaskState(attacker.GetEntityRef(), attackable.GetEntityRef(), false)
            );
            // Stored as a reference in the state so InitAfterCaching can restore givenTask.
            State.currentTask = task.GetEntityRef();
            givenTask = task;
        }

        protected void ComponentRemoved(GameComponent component)
        {
            // Only a removal of the given task made outside CancelCommands clears the remaining
            // tasks and the stored reference.
            if (isClearingCommands || component != givenTask)
            {
                return;
            }

            CancelCommands();
        }
    }
}

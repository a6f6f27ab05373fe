/*
 * Base class for unit AI components. It holds the unit's attacker and its current attack and move
 * tasks. Tasks are saved in State as entity refs and resolved back into live components in
 * InitAfterCaching, and the setters keep the ref and the field in step. The unit's child-removal
 * event clears a task reference when that task component goes away.
 */
using System.Linq;
using RalsaNo.State;

namespace RalsaNo
{
    public class UnitComponentAiBase : UnitComponent
    {
        protected MapEntityComponentAttackTask _attackTask;
        protected IMoveTask _moveTask;

        public MapEntityComponentAttacker Attacker { get; protected set; }

        public MapEntityComponentAttackTask AttackTask => _attackTask;

        public IMoveTask MoveTask => _moveTask;

        protected new UnitComponentAiBaseState State
        {
            get { return (UnitComponentAiBaseState)state; }
        }

        public UnitComponentAiBase(UnitComponentAiBaseState state, Unit unit) : base(state, unit)
        {
            // Subscribed in the constructor, so removals are observed from creation onward.
            unit.onChildComponentRemoved += ComponentRemoved;
        }

        public override void InitAfterCaching()
        {
            base.InitAfterCaching();

            // Uses the first attacker on the entity, or null if there is none.
            Attacker = MapEntity.GetComponentsOfType<MapEntityComponentAttacker>().FirstOrDefault();
            this._attackTask = Map.GetComponentFromRef<MapEntityComponentAttackTask>(State.attackTask);
            this._moveTask = Map.GetComponentFromRef<IMoveTask>(State.moveTask);
        }

        public void SetAttackTask(MapEntityComponentAttackTask attack)
        {
            // Passing null clears both the saved ref and the cached task.
            State.attackTask = attack?.GetEntityRef();
            _attackTask = attack;
        }

        public void SetMoveTask(IMoveTask moveTask)
        {
            State.moveTask = moveTask?.GetEntityRef();
            _moveTask = moveTask;
        }

        protected virtual void ComponentRemoved(Infrastructure.GameComponent component)
        {
            // Because this is else-if, a component that is the attack task is not also checked
            // against the move task.
            if (component == AttackTask)
            {
                SetAttackTask(null);
            }
            else if (component == MoveTask)
            {
                SetMoveTask(null);
            }
        }
    }
}

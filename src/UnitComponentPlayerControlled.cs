/*
 * Holds player-issued commands for a unit: either a move destination with a move-attack flag, or
 * an attack target. The commands are kept in State. A commandsChanged flag, read through
 * CommandChanged and reset with ClearCommandsChangedFlag, marks when they were last replaced.
 */
using Infrastructure;
using RalsaNo.State;

namespace RalsaNo
{
    public class UnitComponentPlayerControlled : UnitComponentAiBase
    {
        protected new UnitComponentPlayerControlledState State
        {
            get { return (UnitComponentPlayerControlledState)state; }
        }

        /// <summary>
        /// Starts as true so the first check treats the saved commands as new.
        /// </summary>
        protected bool commandsChanged = true;

        public bool CommandChanged => commandsChanged;

        public WorldPosition MoveCommandDest => State.commandMoveDest;

        public bool MoveAttack => State.moveAttack;

        public UnitComponentPlayerControlled(UnitComponentPlayerControlledState state, Unit unit) : base(state, unit)
        {
        }

        public void CancelCommands()
        {
            // Both commands are cleared, so only the latest command issued stays active.
            State.commandAttackTarget = null;
            State.commandMoveDest = null;
            commandsChanged = true;
        }

        public void CommandMove(WorldPosition dest, bool moveAttack)
        {
            CancelCommands();

            State.commandMoveDest = dest;
            State.moveAttack = moveAttack;
        }

        public void CommandAttack(MapEntityComponentAttacker attacker, MapEntityComponentAttackable attackable)
        {
            CancelCommands();

            // Only a ref to the attack target is stored.
            State.commandAttackTarget = attackable.GetEntityRef();
        }

        public void ClearCommandsChangedFlag()
        {
            commandsChanged = false;
        }

        public void SetCommandsChangedFlag()
        {
            commandsChanged = true;
        }
    }
}

/*
 * Controller for the player character. Move and attack commands are stored in State, and a
 * commandsChanged flag signals that they changed. The movement direction comes from held direction
 * keys, taken relative to the camera.
 */
using Infrastructure;
using RalsaNo.State;
using UnityEngine;

namespace RalsaNo
{
    public class UnitComponentPlayerCharacterController : UnitComponentAiBase
    {
        protected new UnitComponentPlayerCharacterControllerState State
        {
            get { return (UnitComponentPlayerCharacterControllerState)state; }
        }

        protected bool commandsChanged = true;

        public UnitComponentPlayerCharacterController(UnitComponentPlayerCharacterControllerState state, Unit unit) : base(state, unit)
        {
        }

        public void CancelCommands()
        {
            // Clears the saved attack target and marks the commands as changed.
            State.commandAttackTarget = null;
            commandsChanged = true;
        }

        public void CommandMove(WorldPosition dest, bool moveAttack)
        {
            // Cancelling first drops any attack command and raises the changed flag.
            CancelCommands();

            State.commandMoveDest = dest;
            State.moveAttack = moveAttack;
        }

        public void CommandAttack(MapEntityComponentAttacker attacker, MapEntityComponentAttackable attackable)
        {
            CancelCommands();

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

        public WorldPosition GetMoveDirection()
        {
            return WorldPosition.FromVector3(GetCameraMoveFromKeys());
        }

        protected Vector3 GetCameraMoveFromKeys()
        {
            // Left wins over Right and Down wins over Up when both are held, so each axis is -1, 0
            // or 1.
            int moveX = InputManager.Instance.IsKeyHeld(KeyId.Left, true) ? -1 : (InputManager.Instance.IsKeyHeld(KeyId.Right, true) ? 1 : 0);
            int moveZ = InputManager.Instance.IsKeyHeld(KeyId.Down, true) ? -1 : (InputManager.Instance.IsKeyHeld(KeyId.Up, true) ? 1 : 0);
            // The camera's right and up vectors are flattened onto the ground by zeroing y, then
            // normalized so diagonal movement is not faster. With no key held the result is a zero
            // vector.
            Vector3 camMove = CameraScript.Instance.transform.right * moveX + CameraScript.Instance.transform.up * moveZ;
            camMove.y = 0;
            return camMove.normalized;
        }
    }
}

/*
 * Input mode for commanding one or more player-controlled units. A right click orders each unit to
 * attack the first valid target under the mouse, or else to move to the clicked point. The cancel
 * key clears commands. A left click or a finished drag leaves this mode and passes the input on to
 * selection. Leaving the mode dispatches an empty unit selection.
 */
using System.Collections.Generic;
using System.Linq;
using Infrastructure;
using UnityEngine;

namespace RalsaNo
{
    public class UnitControlInputMode : InputModeSystem
    {
        protected UnitComponentPlayerControlled[] controllers;
        protected SelectionManager selectionManager;

        public UnitControlInputMode(UnitComponentPlayerControlled controller, InputManager inputManager, SelectionManager selectionManager ) :
            base(inputManager)
        {
            // A single controller is wrapped in an array so every handler can loop over the
            // controllers the same way.
            this.controllers = new UnitComponentPlayerControlled[] { controller };
            this.selectionManager = selectionManager;

        }
        public UnitControlInputMode(UnitComponentPlayerControlled[] controllers, InputManager inputManager, SelectionManager selectionManager) :
            base(inputManager)
        {
            this.controllers = controllers;
            this.selectionManager = selectionManager;
        }

        public override void DeactivateMode()
        {
            // A null selection tells listeners that no units are selected any more.
            SystemsManager.Instance.PubsubManager.DispatchUnitsSelected(null);

            base.DeactivateMode();
        }

        protected override void Register()
        {
            // Every handler registered here must be unregistered with the same arguments in
            // Unregister.
            inputManager.RegisterMouseClick(InputManager.LeftMouseButton, MouseClicked);
            inputManager.RegisterKeyPressed(KeyId.CancelCommands, CancelCommandPressed);

            base.Register();
        }

        protected override void Unregister()
        {
            inputManager.UnregisterMouseClick(InputManager.LeftMouseButton, MouseClicked);
            inputManager.UnregisterKeyPressed(KeyId.CancelCommands, CancelCommandPressed);

            base.Unregister();
        }

        protected override void RightMouseClicked(WorldPosition position)
        {
            // Clicked objects whose MapEntity is not a MapEntity are dropped by OfType.
            MapEntity[] clickedEntities = InputManager.Instance.GetObjectsUnderMouse().Select(x => x.MapEntity).OfType<MapEntity>().ToArray();
            foreach (var controller in controllers) {
                // Each new order first cancels the unit's current commands.
                controller.CancelCommands();

                bool attackCommanded = false;
                // Only the unit's first attacker component is used.
                var attacker = controller.Unit.GetComponentsOfType<MapEntityComponentAttacker>().FirstOrDefault();
                if (attacker != null ) {
                    // Takes the first valid attackable in cursor-hit order; both loops stop once
                    // an attack is ordered.
                    foreach (var mapEntity in clickedEntities) {
                        foreach (var attackable in mapEntity.GetComponentsOfType<MapEntityComponentAttackable>()) {
                            if (attacker.IsValidAttackable(attackable)) {
                                controller.CommandAttack(attacker, attackable);
                                attackCommanded = true;
                                break;
                            }
                        }
                        if (attackCommanded) {
                            break;
                        }
                    }
                }

                if (!attackCommanded) {
                    // The second argument is false while the force-move key is held.
                    controller.CommandMove(position, !inputManager.IsKeyHeld(KeyId.ForceMove, true));
                }
            }
        }

        protected void CancelCommandPressed()
        {
            foreach (var controller in controllers) {
                controller.CancelCommands();
            }
        }

        protected void MouseClicked(IEnumerable<IClickableMapScript> clickableObjects, WorldPosition position)
        {
            // The mode is left before the click reaches the selection manager.
            DeactivateMode();
            selectionManager.MouseClicked(clickableObjects, position);
        }
        
        protected override void DragEnded()
        {
            DeactivateMode();
            // The drag's start and end world positions are turned into screen points with the main
            // camera for rectangle selection.
            selectionManager.MouseDragSelected(Camera.main.WorldToScreenPoint(dragStartWorldPosition.ToVector3()), Camera.main.WorldToScreenPoint(lastMousePosition.ToVector3()));
        }
    }
}

/*
 * Places units of one type wherever the player left-clicks, with no preview. Activation records
 * the mouse position and, when no type was given, picks the first registered unit type. The
 * RotateRight key toggles a flag. While it is on, each newly placed enemy unit has its AI
 * components swapped for a raid AI state.
 */
namespace RalsaNo
{
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using Infrastructure;
    using RalsaNo.State;
    using UnityEngine;
    
    public class PlaceUnitInputMode : InputModeSystem
    {
        private MapInstance map;
        private UnitType objectType;
        /// <summary>
        /// Toggled by the RotateRight key; it only affects units whose type is an enemy.
        /// </summary>
        private bool enemiesAttack;
        
        public PlaceUnitInputMode(InputManager inputManager, UnitType objectType, MapInstance map) : base(inputManager)
        {
            this.objectType = objectType;
            this.map = map;
        }

        public override void ActivateMode(Action onModeDeactivated)
        {
            base.ActivateMode(onModeDeactivated);
            lastMousePosition = inputManager.GetMapMousePosition();
            if (objectType == null)
            {
                CycleObj();
            }
        }
        
        /// <summary>
        /// Uses the same wrap-around pick as the object mode: the index of the current type plus
        /// one, modulo the count, or the first type when none is set. There is no preview to
        /// rebuild here.
        /// </summary>
        public void CycleObj()
        {
            var allObjects = new List<UnitType>(TypesManager.Instance.GetAllEntities<UnitType>());

            var prevIndex = objectType != null ? allObjects.FindIndex(x=> x == objectType) : -1;
            var nextIndex = (prevIndex + 1) % allObjects.Count;
            objectType = allObjects[nextIndex];
        }

        protected override void Register()
        {
            inputManager.RegisterMouseClick(InputManager.LeftMouseButton, BuildObject);
            inputManager.RegisterKeyPressed(KeyId.RotateRight, ToggleAttack);
            base.Register();
        }

        protected override void Unregister()
        {
            inputManager.UnregisterMouseClick(InputManager.LeftMouseButton, BuildObject);
            inputManager.UnregisterKeyPressed(KeyId.RotateRight, ToggleAttack);
            base.Unregister();
        }

        protected virtual void BuildObject(IEnumerable<IClickableMapScript> clickableObjects, WorldPosition position)
        {
            var unit = map.AddUnit(objectType.CreateUnitState(position));
            // Non-enemy units, and all units while the toggle is off, keep the components that
            // CreateUnitState gave them.
            if (!unit.Type.IsEnemy || !enemiesAttack)
            {
                return;
            }
            // ToArray copies the components first, so removing them does not change the sequence
            // being iterated.
            unit.GetComponentsOfType<UnitComponentAiBase>().ToArray().Iterate(x=> unit.RemoveComponent(x.ThisComponent));
            unit.AddComponent(new UnitComponentRaidAiState(1));
        }

        protected void ToggleAttack()
        {
            enemiesAttack = !enemiesAttack;
            SystemsManager.Instance.MessageSystem.ShowMessage("Enemies attack: "+ enemiesAttack, Color.blue);
        }
    }
}

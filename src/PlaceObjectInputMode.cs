/*
 * Lets the player place map objects of one type by clicking, with a preview at the cursor that
 * follows the mouse and turns in quarter steps. Activation records the mouse position. With no
 * type given it picks the first registered type through CycleObj; otherwise it builds the preview
 * for the given type. SetupPreview creates a placeholder and registers a movable display that
 * reads its position and angles back from that placeholder through lambdas, so moving or rotating
 * only has to update the placeholder. Left click adds an object state to the map, the rotate keys
 * turn it, and deactivation removes the display and drops both preview references.
 */
namespace RalsaNo
{
    using System;
    using System.Collections.Generic;
    using Infrastructure;
    using UnityEngine;
    
    public class PlaceObjectInputMode : InputModeSystem
    {
        private MapInstance map;
        private MapScript mapDisplayScript;
        private MapObjectType objectType;
        /// <summary>
        /// Quarter-turn count, kept in 0..3 by Rotate and used both for the preview and for the
        /// placed object.
        /// </summary>
        private int rotation;

        /// <summary>
        /// Display registered with the prefab display manager; kept so it can be removed before a
        /// new one is added or when the mode ends.
        /// </summary>
        private IPrefabDisplayInstance previewDisplayInstance;
        /// <summary>
        /// Placeholder the display reads its position and rotation from; it is moved in place on
        /// mouse moves rather than replaced.
        /// </summary>
        private MapObjectPlaceholder previewObj;

        public PlaceObjectInputMode(InputManager inputManager, MapObjectType objectType, MapInstance map, MapScript mapDisplayScript) : base(inputManager)
        {
            this.objectType = objectType;
            this.map = map;
            this.mapDisplayScript = mapDisplayScript;
        }

        public override void ActivateMode(Action onModeDeactivated)
        {
            base.ActivateMode(onModeDeactivated);
            // Must be set before SetupPreview runs, because the placeholder is created at
            // lastMousePosition.
            lastMousePosition = inputManager.GetMapMousePosition();
            if (objectType == null)
            {
                // CycleObj picks the first registered type and builds the preview itself.
                CycleObj();
            }
            else
            {
                SetupPreview();
            }
        }

        public override void DeactivateMode()
        {
            base.DeactivateMode();
            if (previewDisplayInstance != null)
                mapDisplayScript.PrefabDisplayManager.RemoveDisplay(previewDisplayInstance);
            previewObj = null;
            previewDisplayInstance = null;
        }

        /// <summary>
        /// Advances to the next registered object type and wraps to the start: with three types and
        /// the current one at index 2, (2+1)%3 gives 0. A null current type gives index -1, so the
        /// first type is chosen. The preview is rebuilt for the new type.
        /// </summary>
        public void CycleObj()
        {
            var allObjects = new List<MapObjectType>(TypesManager.Instance.GetAllEntities<MapObjectType>());

            var prevIndex = objectType != null ? allObjects.FindIndex(x=> x == objectType) : -1;
            var nextIndex = (prevIndex + 1) % allObjects.Count;
            objectType = allObjects[nextIndex];

            SetupPreview();
        }

        protected void SetupPreview()
        {
            // Removes the previous display first, so that cycling types does not leave an old
            // preview on the map.
            if (previewDisplayInstance != null)
                mapDisplayScript.PrefabDisplayManager.RemoveDisplay(previewDisplayInstance);
            
            previewObj = new MapObjectPlaceholder(objectType, lastMousePosition, rotation, objectType.PlaceSnap);
            // The lambdas read the previewObj field each time they run, so the display follows
            // later SetPosition calls on the placeholder.
            previewDisplayInstance = new MovablePrefabDisplayContainer(previewObj.PrefabName, () => previewObj.GetPrefabPosition(map.FloorHeightManager), () => previewObj.EulerAngles, "BuildPreview", previewObj);
            mapDisplayScript.PrefabDisplayManager.AddDisplay(previewDisplayInstance);
        }

        protected override void Register()
        {
            inputManager.RegisterMouseClick(InputManager.LeftMouseButton, BuildObject);
            inputManager.RegisterKeyPressed(KeyId.RotateLeft, RotateLeft);
            inputManager.RegisterKeyPressed(KeyId.RotateRight, RotateRight);
            base.Register();
        }

        protected override void Unregister()
        {
            inputManager.UnregisterMouseClick(InputManager.LeftMouseButton, BuildObject);
            inputManager.UnregisterKeyPressed(KeyId.RotateLeft, RotateLeft);
            inputManager.UnregisterKeyPressed(KeyId.RotateRight, RotateRight);
            base.Unregister();
        }

        protected override void MouseMovedNoDrag(WorldPosition newMousePosition)
        {
            base.MouseMovedNoDrag(newMousePosition);
            UpdatePreviewPosition(newMousePosition);

        }

        /// <summary>
        /// With PlaceSnap, the click position goes through MapObjectPositionCalc with the type's
        /// size and the current rotation, and the object is created at the computed center.
        /// Otherwise it is created at the raw click position.
        /// </summary>
        protected virtual void BuildObject(IEnumerable<IClickableMapScript> clickableObjects, WorldPosition position)
        {
            if (objectType.PlaceSnap)
            {
                var calc = new MapObjectPositionCalc(position, objectType.Size, rotation, true);
                map.AddMapObject(objectType.CreateObjectState(calc.center, rotation));
            }
            else
            {
                map.AddMapObject(objectType.CreateObjectState(position, rotation));
            }
        }

        protected virtual void RotateLeft()
        {
            Rotate(-1);
        }

        protected virtual void RotateRight()
        {
            Rotate(1);
        }

        protected virtual void Rotate(int direction)
        {
            // C# % keeps the sign of the left operand, so turning left from 0 gives -1, which the
            // next step lifts to 3.
            rotation = (rotation + direction) % 4;
            if (rotation < 0)
            {
                rotation += 4;
            }
            // Reapplies the last mouse position so the preview shows the new rotation without
            // waiting for a mouse move.
            UpdatePreviewPosition(lastMousePosition);
        }

        protected virtual void UpdatePreviewPosition(WorldPosition pos)
        {
            previewObj.SetPosition(pos, rotation);
        }
    }
}

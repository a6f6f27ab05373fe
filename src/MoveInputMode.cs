/*
 * A build mode that relocates an existing object instead of creating a new one. Placement is
 * passed to BuildManager.MoveObject along with the original object. The mode also exits by itself
 * if that object is removed from the map while the mode is active.
 */
using Infrastructure;
using System.Collections.Generic;

namespace RalsaNo
{
    public class MoveInputMode : BuildInputMode
    {
        private MapObject origObject;
        private bool single;
        public MoveInputMode(InputManager inputManager, BuildManager buildManager, ConstructionType construction, MapInstance map, MapObject origObject, MapScript mapDisplayScript, bool single) :
            base(inputManager, buildManager, construction, map, mapDisplayScript)
        {
            this.origObject = origObject;
            this.single = single;
            HideStrategicMode = true;
        }

        protected override void BuildObject(IEnumerable<IClickableMapScript> clickableObjects, WorldPosition position)
        {
            buildManager.MoveObject(constructionType, map, position, rotation, origObject, true);
            availabilityDisplay.SetDirty();
            // When single is false, the move tool is reopened from the demolish submenu so another
            // object can be picked.
            if (!single)
            {
                HudManagementToolbarScript.Instance.DemolishSubmenu.ActivateMove();
            }
        }

        protected override void Register()
        {
            // The removal listener is attached in Register and detached in Unregister, so it is
            // live only while the mode is active.
            map.ObjectsManager.onObjectRemoved += ObjectRemoved;
            base.Register();
        }

        protected override void Unregister()
        {
            map.ObjectsManager.onObjectRemoved -= ObjectRemoved;
            base.Unregister();
        }

        private void ObjectRemoved(MapObject obj)
        {
            if (obj == origObject)
            {
                DeactivateMode();
            }
        }
    }
}

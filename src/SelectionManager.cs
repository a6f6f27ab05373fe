/*
 * Turns map clicks and drag boxes into selections. A click selects the first player-controlled
 * unit among the clicked objects; if there is none, it opens the window of the first map object. A
 * drag selects every player-controlled unit inside the box. Selecting units switches to a
 * unit-control input mode and publishes the selected units.
 */
using System.Linq;
using Infrastructure;
using UnityEngine;

namespace RalsaNo {
  public class SelectionManager {
    private PanelManagerScript panelManager;

    public SelectionManager(PanelManagerScript panelManager) {
      this.panelManager = panelManager;
    }

    public bool OpenObjectGui(MapObject obj) {
      // Counts as handled only if the opened window has widgets, so an object with nothing to show
      // does not consume the click.
      return panelManager.OpenSelectedObjectWindow(obj).HasWidgets;
    }

    public bool MouseClicked(System.Collections.Generic.IEnumerable<IClickableMapScript> clickableObjects, WorldPosition position) {
      var unit = clickableObjects.Select(x => x.MapEntity).Where(x => x is Unit && !(x as Unit).GetComponentsOfType<UnitComponentPlayerControlled>().IsEmpty()).Cast<Unit>().FirstOrDefault();
      if (unit != null) {
        UnitsSelected(new[]{unit.GetComponentsOfType<UnitComponentPlayerControlled>().First()});
        return true;
      }

      var mapObject = clickableObjects.Select(x => x.MapEntity).Where(x => x is MapObject).Cast<MapObject>().FirstOrDefault();
      if (mapObject != null) {
        if (OpenObjectGui(mapObject)) {
          return true;
        }
      }

      // Returning false lets the caller treat the click as unhandled.
      return false;
    }

    public void MouseDragSelected(Vector2 screenStart, Vector2 screenEnd) {
      var controllers = SystemsManager.Instance
        .InputManager.GetClicableObjectsInDrag(screenStart, screenEnd)
        .Select(x => x.MapEntity)
        .Where(x => x is Unit && !(x as Unit).GetComponentsOfType<UnitComponentPlayerControlled>().IsEmpty())
        .Select(x => x.ThisMapEntity.GetComponentsOfType<UnitComponentPlayerControlled>().FirstOrDefault())
        .ToArray();

      // An empty drag leaves the current selection and input mode unchanged.
      if (controllers.Length > 0) {
        UnitsSelected(controllers);
      }
    }

    private void UnitsSelected(UnitComponentPlayerControlled[] controllers) {
      SystemsManager.Instance.SetActiveInputMode(new UnitControlInputMode(
        controllers,
        SystemsManager.Instance.InputManager,
        this));
      SystemsManager.Instance.PubsubManager.DispatchUnitsSelected(controllers.Select(x => x.Unit).ToArray());
    }
  }
}

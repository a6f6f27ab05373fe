/*
 * Tracks which map objects are disabled by keeping the set of disabling components attached to
 * each one; an object counts as disabled while its set is non-empty. The constructor registers add
 * and remove handlers with the map's objects manager. The events fire only on transitions: when
 * the first component is added and when the last one is removed.
 */
using System;
using System.Collections.Generic;
using Infrastructure;

namespace RalsaNo {
public class DisabledObjectsSystem {
  /// <summary>
  /// An entry exists only while its set is non-empty, which is what IsObjectEnabled relies on.
  /// </summary>
  protected Dictionary<MapObject, HashSet<MapObjectComponentDisabled>> activeDisablingComponents;

  public event Action<MapObject> onObjectDisabled;
  public event Action<MapObject> onObjectEnabled;

  public DisabledObjectsSystem(MapInstance map) {
    this.activeDisablingComponents = new Dictionary<MapObject, HashSet<MapObjectComponentDisabled>>();

    map.ObjectsManager.RegisterComponentHandler<MapObjectComponentDisabled>(
        this.DisabledAdded, this.DisabledRemoved);
  }

  public void DisabledAdded(MapObjectComponentDisabled component) {
    // Checked before adding, so a further component on an already disabled object raises no event.
    bool wasAlreadyDisabled = this.activeDisablingComponents.ContainsKey(component.MapObject);
    this.activeDisablingComponents.GetOrAddNew(component.MapObject).Add(component);

    if (!wasAlreadyDisabled) {
      this.onObjectDisabled?.Invoke(component.MapObject);
    }
  }

  public void DisabledRemoved(MapObjectComponentDisabled component) {
    HashSet<MapObjectComponentDisabled> components = 
        this.activeDisablingComponents.GetOrDefault(component.MapObject);
    // A removal for an object that is not tracked is ignored.
    if (components == null) {
      return;
    }
    components.Remove(component);

    if (components.Count == 0) {
      this.activeDisablingComponents.Remove(component.MapObject);
      this.onObjectEnabled?.Invoke(component.MapObject);
    }
  }

  public bool IsObjectEnabled(MapObject obj) {
    return !this.activeDisablingComponents.ContainsKey(obj);
  }

  /// <summary>
  /// Returns null, not an empty sequence, for an enabled object.
  /// </summary>
  public IEnumerable<MapObjectComponentDisabled> GetDisablingComponents(MapObject obj) {
    return this.activeDisablingComponents.GetOrDefault(obj);
  }
}}

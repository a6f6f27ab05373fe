/*
 * Keeps at most one disabling component per map object, created and attached by this holder.
 * AddDisabled and RemoveDisabled can be repeated without stacking components, and removal only
 * detaches the component this holder added.
 */
using System.Collections.Generic;
using Infrastructure;

namespace RalsaNo {
public class DisablingComponentHolder {
  
  protected Dictionary<MapObject, MapObjectComponentDisabled> disabledComponents
      = new Dictionary<MapObject, MapObjectComponentDisabled>();

  public DisablingComponentHolder() { }

  /// <summary>
  /// Does nothing if this holder already disabled the object.
  /// </summary>
  public void AddDisabled(MapObject obj) {
    if (!this.disabledComponents.ContainsKey(obj)) {
      var comp = new MapObjectComponentDisabled(obj);
      this.disabledComponents[obj] = comp;
      obj.AddStatelessComponent(comp);
    }
  }

  /// <summary>
  /// Does nothing for objects this holder did not disable.
  /// </summary>
  public void RemoveDisabled(MapObject obj) {
    if (this.disabledComponents.ContainsKey(obj)) {
      var comp = this.disabledComponents[obj];
      obj.RemoveComponent(comp);
      this.disabledComponents.Remove(obj);
    }
  }

  public MapObjectComponentDisabled GetDisablingComponent(MapObject obj) {
    return this.disabledComponents.GetOrDefault(obj);
  }

  public bool ContainsKey(MapObject obj) {
    return this.disabledComponents.ContainsKey(obj);
  }
}}

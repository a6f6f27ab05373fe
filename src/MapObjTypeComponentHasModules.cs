/*
 * Gives a building type a number of module slots and a set of allowed slot types, and supplies the
 * selection-panel widget that shows them. The configured module count is only a base value:
 * GetSlotCount runs it through the stat modifiers for a given building to get the real slot count.
 */
using System.Collections.Generic;
using Infrastructure;
using UnityEngine;

namespace RalsaNo
{
  public class MapObjTypeComponentHasModules : TypeComponent, ISelectedWidget
  {
    public float OrderValue => 10;

    private int ModuleCount { get; set; }
    public HashSet<string> SlotTypes { get; protected set; }


    public MapObjTypeComponentHasModules(GameComponentState state, TypeEntity entity, ConfigEntity componentConfig) :
      base(state, entity, componentConfig)
    {
      if (!(entity.Type is MapObjectType))
      {
        Debug.LogException(new LoggedException("MapObjTypeComponentHasModules did not receive a MapObjectType but " +
                                               entity.Type.GetType().Name));
      }

      // This is the unmodified base count. Callers should use GetSlotCount to get the effective
      // number.
      ModuleCount = componentConfig.GetValue<int>("module-count");
      SlotTypes = ConfigUtils.ParseSet(componentConfig, "slot-types");
    }

    public UiWidgetBase CreateWidget()
    {
      return UiWidgetBuildingModulesScript.Create(this, SelectedObjectPanelScript.Instance.SelectedObject);
    }
    
    /// <summary>
    /// The "module-slots" modifiers are applied with the building's type specifiers, and the result
    /// is rounded by Mathf.RoundToInt, which picks the even integer at .5. For example, a base of 2
    /// modified to 2.5 gives 2.
    /// </summary>
    public int GetSlotCount(MapObject building)
    {
      return Mathf.RoundToInt(StatModifiersManager.Instance.ApplyModifiers(ModuleCount,
        building,
        "module-slots",
        building.Type.ModifierSpecifiers));
    }
  }
}

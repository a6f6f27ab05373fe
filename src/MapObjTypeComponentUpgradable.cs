/*
 * Lists the upgrades available to a building type and supplies the selection-panel widget for
 * them. Level upgrades are found by naming convention in TypesManager, and add-ons come from the
 * component config. Each set is built on first access and then cached, and AllUpgrades joins the
 * two cached sets.
 */
using System.Collections.Generic;
using System.Linq;
using Infrastructure;
using UnityEngine;

namespace RalsaNo
{
  public class MapObjTypeComponentUpgradable : TypeComponent, ISelectedWidget
  {
    /// <summary>
    /// These fields stay null until the matching property is first read. After that the cached set
    /// is returned and never rebuilt.
    /// </summary>
    protected HashSet<BuildingUpgradeType> _levelUpgrades;
    protected HashSet<BuildingUpgradeType> _addonUpgrades;
    protected HashSet<BuildingUpgradeType> _allUpgrades;

    public HashSet<BuildingUpgradeType> LevelUpgrades => _levelUpgrades ?? (_levelUpgrades = GetLevelUpgrades());
    public HashSet<BuildingUpgradeType> AddonUpgrades => _addonUpgrades ?? (_addonUpgrades = GetAddonUpgrades());
    /// <summary>
    /// Reading AllUpgrades also fills the level and add-on caches. An upgrade listed in both sets
    /// appears only once here.
    /// </summary>
    public HashSet<BuildingUpgradeType> AllUpgrades =>
      _allUpgrades ?? (_allUpgrades = new HashSet<BuildingUpgradeType>(LevelUpgrades.Concat(AddonUpgrades)));


    public float OrderValue => 0;

    public MapObjTypeComponentUpgradable(GameComponentState state, TypeEntity entity, ConfigEntity componentConfig) :
      base(state, entity, componentConfig)
    {
      if (!(entity.Type is MapObjectType))
      {
        Debug.LogException(new LoggedException("MapObjTypeComponentUpgradable did not receive a MapObjectType but " +
                                               entity.Type.GetType().Name));
      }
    }

    public UiWidgetBase CreateWidget()
    {
      return UiWidgetBuildingUpgradesScript.Create(this, SelectedObjectPanelScript.Instance.SelectedObject);
    }

    /// <summary>
    /// Probes keys of the form "&lt;type key&gt;-2", "-3" and so on, stopping at the first one that
    /// is not registered. For example, if farm-2 and farm-3 exist but farm-4 does not, the result
    /// is {farm-2, farm-3}. A gap at farm-3 would hide farm-4 and anything after it.
    /// </summary>
    public HashSet<BuildingUpgradeType> GetLevelUpgrades()
    {
      var set = new HashSet<BuildingUpgradeType>();
      var mapObjectType = (MapObjectType) TypeBase;
      var counter = 2;
      while (true)
      {
        var upgradeName = mapObjectType.Key + "-" + counter;
        if (!TypesManager.Instance.HasEntity<BuildingUpgradeType>(upgradeName))
        {
          break;
        }

        set.Add(TypesManager.Instance.GetByKey<BuildingUpgradeType>(upgradeName));
        counter++;
      }

      return set;
    }

    public HashSet<BuildingUpgradeType> GetAddonUpgrades()
    {
      // Reads the "add-ons" entry of this component's config as a set of BuildingUpgradeType.
      return ConfigUtils.ParseSetType<BuildingUpgradeType>(componentConfig, "add-ons");
    }
  }
}

/*
 * Defines a map-object type that the player can gather. The constructor reads the item table, the
 * action time, the experience value and the destroy flag from config, and builds the hint texts
 * from the type's name. PerformAction then turns the item table into concrete item grants for the
 * player, can remove the map entity, awards experience and plays a sound.
 */
using System.Collections.Generic;
using Infrastructure;
using UnityEngine;

namespace RalsaNo
{
  public class MapObjTypeComponentGatherable : TypeComponent, IInteractableComponent
  {
    public Dictionary<ItemType, RangeValue> Items { get; protected set; }
    public float PerformTime { get; protected set; }
    public string ActionText { get; protected set; }
    public string PerformingText { get; protected set; }
    public bool DestroyAfterGathering { get; protected set; }
    public int ExpValue { get; protected set; }

    protected MapObjectType MapObjectType => (MapObjectType) TypeEntity.Type;


    public MapObjTypeComponentGatherable(GameComponentState state, TypeEntity entity, ConfigEntity componentConfig) :
      base(state, entity, componentConfig)
    {
      // A wrong type is only logged, and the rest of the config is still read.
      if (!(entity.Type is MapObjectType))
      {
        Debug.LogException(new LoggedException("MapObjectComponentGatherable did not receive a MapObjectType but " +
                                               entity.Type.GetType().Name));
      }
      // Each item type maps to a RangeValue, which GameUtils.GenerateInventory turns into amounts
      // on every gather.
      Items = ConfigUtils.ParseDictionarySpecificKey<ItemType, RangeValue>(componentConfig, "items");
      PerformTime = componentConfig.GetValue<float>(ConfigConstants.PropertyTime);
      // Both hint texts take the type's display name as their argument.
      ActionText = TextUtils.GetText("contexthints.gather", entity.Type.Name);
      PerformingText = TextUtils.GetText("contexthints.gathering", entity.Type.Name);
      // Gathering removes the object unless destroy-after is set to false.
      DestroyAfterGathering = componentConfig.GetValueOrDefault<bool>("destroy-after", true);
      ExpValue = componentConfig.GetValueOrDefault<int>(ConfigConstants.PropertyExperienceValue);
    }

    /// <summary>
    /// Each generated amount goes through the player's unit "gatheramount" stat modifiers and is
    /// then rounded to a random integer, so a modified amount of 2.3 can come out as 2 or 3. Items
    /// appear at the entity's center position.
    /// </summary>
    public void PerformAction(MapEntity mapEntity, PlayerCharacter player)
    {
      foreach (var inventoryInstance in GameUtils.GenerateInventory(Items))
      {
        var randomAmount =
          Utils.RoundToRandomInt(StatModifiersManager.Instance.ApplyModifiers(inventoryInstance.Amount,
            player.PlayerUnit,
            "gatheramount"));
        GameUtils.GivePlayerItems(inventoryInstance.ItemType, randomAmount, true, mapEntity.CenterPosition);
      }

      // Removal runs after the items have been handed out, so CenterPosition has already been read
      // above.
      if (DestroyAfterGathering)
      {
        mapEntity.MapInstance.RemoveMapEntity(mapEntity);
      }

      // Experience and the sound come on every call, whatever amounts were rolled.
      player.PlayerExperience.AddExperience(ExpValue);
      AudioManager.PlayClipAtCamera("gather-pickup");
    }

    /// <summary>
    /// Gatherable objects report an interaction on every call; this method checks no condition.
    /// </summary>
    public bool HasInteractionAvailable()
    {
      return true;
    }
  }
}

/*
 * Reads a map-object type's blocking settings from its component config (a set of block tags, a
 * distance, a diagonal flag and a gate flag) and exposes the tag set through IHasTags. All values
 * are fixed at construction, and only subclasses can replace them.
 */
using System.Collections.Generic;
using Infrastructure;
using UnityEngine;

namespace RalsaNo
{
  public class MapObjTypeComponentBlockAround : TypeComponent, IHasTags
  {
    /// <summary>
    /// Both IHasTags members go straight to BlockTags, so any change to that set is seen through
    /// the interface too.
    /// </summary>
    HashSet<string> IHasTags.Tags => BlockTags;

    bool IHasTags.HasTag(string tag)
    {
      return BlockTags.Contains(tag);
    }

    public HashSet<string> BlockTags { get; protected set; }
    public int Distance { get; protected set; }
    public bool AllowDiagonal { get; protected set; }
    public bool IsGate { get; protected set; }

    protected MapObjectType MapObjectType => (MapObjectType) TypeEntity.Type;


    public MapObjTypeComponentBlockAround(GameComponentState state, TypeEntity entity, ConfigEntity componentConfig) :
      base(state, entity, componentConfig)
    {
      // A type that is not a MapObjectType is only logged; construction goes on and the config is
      // still read.
      if (!(entity.Type is MapObjectType))
      {
        Debug.LogException(new LoggedException("MapObjTypeComponentBlockAround did not receive a MapObjectType but " +
                                               entity.Type.GetType().Name));
      }

      BlockTags = ConfigUtils.ParseSetType<string>(componentConfig, "block-tags");
      Distance = componentConfig.GetValueOrDefault<int>("distance");
      // Diagonals are allowed unless the config sets allow-diagonal to false.
      AllowDiagonal = componentConfig.GetValueOrDefault<bool>("allow-diagonal", true);
      IsGate = componentConfig.GetValueOrDefault<bool>("is-gate");
    }
  }
}

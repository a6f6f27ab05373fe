/*
 * Marks a map-object type with a hit-sign component. The component reads no config values and only
 * checks that it was attached to a MapObjectType.
 */
using Infrastructure;
using UnityEngine;

namespace RalsaNo
{
  public class MapObjTypeComponentHitSign : TypeComponent
  {
    protected MapObjectType MapObjectType => (MapObjectType) TypeEntity.Type;
    

    public MapObjTypeComponentHitSign(GameComponentState state, TypeEntity entity, ConfigEntity componentConfig) : base(
      state, entity, componentConfig)
    {
      // A mismatched type is logged, not thrown.
      if (!(entity.Type is MapObjectType))
      {
        Debug.LogException(new LoggedException("MapObjTypeComponentHitSign did not receive a MapObjectType but " +
                                               entity.Type.GetType().Name));
      }
    }
  }
}

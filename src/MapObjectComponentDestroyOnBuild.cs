/*
 * Marks a map-object type as destroyed on build. The component reads no config and only checks the
 * entity's type.
 */
using Infrastructure;
using UnityEngine;

namespace RalsaNo
{
  public class MapObjectComponentDestroyOnBuild : TypeComponent
  {
    protected MapObjectType MapObjectType => (MapObjectType) TypeEntity.Type;
    

    public MapObjectComponentDestroyOnBuild(GameComponentState state, TypeEntity entity, ConfigEntity componentConfig) : base(state, entity, componentConfig)
    {
      // A wrong type is logged and construction continues.
      if (!(entity.Type is MapObjectType))
      {
        Debug.LogException(new LoggedException("MapObjectComponentDestroyOnBuild did not receive a MapObjectType but " +
                                               entity.Type.GetType().Name));
      }
    }
  }
}

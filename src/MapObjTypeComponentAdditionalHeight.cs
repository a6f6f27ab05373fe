/*
 * Type component that reads an extra height for a map object type from the config key "height",
 * defaulting to 0. An owner that is not a MapObjectType is logged as an exception, but
 * construction still completes.
 */
using Infrastructure;

namespace RalsaNo
{
    public class MapObjTypeComponentAdditionalHeight : TypeComponent
    {
        public float ExtraHeight { get; protected set; }

        protected MapObjectType MapObjectType => (MapObjectType)TypeEntity.Type;

        public MapObjTypeComponentAdditionalHeight(GameComponentState state, TypeEntity entity, ConfigEntity componentConfig) : base(state, entity, componentConfig)
        {
            if (!(entity.Type is MapObjectType))
            {
                UnityEngine.Debug.LogException(
                    new LoggedException(
                        "MapObjTypeComponentAdditionalHeight did not receive a MapObjectType but " +
                        entity.Type.GetType().Name));
            }
            ExtraHeight = componentConfig.GetValueOrDefault<float>("height", 0);
        }
    }
}

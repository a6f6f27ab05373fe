/*
 * Item-type component that reads a base limit and an overflow perish time from its config, using 0
 * for either when the property is missing.
 */
using UnityEngine;
using System.Collections.Generic;
using Infrastructure;

namespace RalsaNo
{
    public class ItemComponentGlobalLimit : TypeComponent
    {
        public int BaseLimit { get; private set; }

        public float PerishTime { get; private set; }

        public ItemComponentGlobalLimit(GameComponentState state, TypeEntity entity, ConfigEntity componentConfig): base(
            state, entity, componentConfig)
        {
            // A non-item entity is only logged: construction goes on and both values are still
            // read.
            if (!(entity.Type is ItemType))
            {
                Debug.LogException(new LoggedException("ItemComponentGlobalLimit did not receive an ItemType type but " +
                    entity.Type.GetType().Name));
            }

            BaseLimit = componentConfig.GetValueOrDefault(ConfigConstants.PropertyBaseLimit, 0);
            PerishTime = componentConfig.GetValueOrDefault(ConfigConstants.PropertyOverflowPerishTime, 0f);
        }
    }
}

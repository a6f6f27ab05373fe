/*
 * Parses one scripted event: a trigger time and an action object. The time is either absolute or a
 * delta added to the previous event's time, so a previous time of 10 with a delta of 2 gives 12.
 * The action is created by class name, with this event's config as its only constructor argument.
 */
using Infrastructure;
using UnityEngine;

namespace RalsaNo {
  public class ScriptPlayEvent {
    public float time;
    public IScriptPlayAction action;

    public ScriptPlayEvent(ConfigEntity config, float lastTime) {
      if (config.HasPath(ConfigConstants.PropertyTimeDelta)) {
        time = lastTime + config.GetValue<float>(ConfigConstants.PropertyTimeDelta);
      } else {
        time = config.GetValue<float>(ConfigConstants.PropertyTime);
      }

      var actionClass = config.GetValue<string>(InfraConfigConstants.PropertyClass);
      action = Utils.InstantiateByClass<IScriptPlayAction>(
        actionClass,
        typeof(IScriptPlayAction),
        new object[]{config});

    }
  }
}

/*
 * A script action that forces the city map's takeoff to launch immediately; its config is ignored.
 */
using Infrastructure;

namespace RalsaNo {
  public class ScriptActionLiftoff : IScriptPlayAction {

    public ScriptActionLiftoff(ConfigEntity config) {
    }

    public void PerformAction(SystemsManager systemsManager) {
      systemsManager.MapManager.CityMap.TakeoffManager.ForceImmediateLaunch();
    }
  }
}

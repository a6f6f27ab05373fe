/*
 * A script action that builds camera move data from its config once, when constructed, and starts
 * that camera move each time it is performed.
 */
using Infrastructure;

namespace RalsaNo {
  public class ScriptActionSetCamera : IScriptPlayAction {
    public CameraMoveData moveData;

    public ScriptActionSetCamera(ConfigEntity config) {
      moveData = new CameraMoveData(config);
    }

    public void PerformAction(SystemsManager systemsManager) {
      systemsManager.CameraScript.StartMoveAction(moveData);
    }

    public override string ToString() {
      return "ScriptActionSetCamera\n" + moveData.ToString();
    }
}
}

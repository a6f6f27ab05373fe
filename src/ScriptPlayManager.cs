/*
 * Plays a timed script. Events are either built from config in file order, so each delta chains
 * off the entry before it, or supplied ready-made; both are queued sorted by time. Each Simulate
 * call runs, in order, every event whose time plus startTime has passed in game time, and logs
 * each one before performing it.
 */
using System.Collections.Generic;
using System.Linq;
using Infrastructure;
using UnityEngine;

namespace RalsaNo {
  public class ScriptPlayManager {
    protected SystemsManager systemsManager;
    protected TimeManager timeManager;
    protected float startTime;
    protected Queue<ScriptPlayEvent> events;

    public ScriptPlayManager(ConfigEntity scriptConfig, SystemsManager systemsManager, float startTime) {
      this.systemsManager = systemsManager;
      this.timeManager = systemsManager.TimeManager;
      this.startTime = startTime;

      var list = new List<ScriptPlayEvent>();
      float lastTime = 0;
      foreach (var actionConfig in scriptConfig.GetChildEntities()) {
        var evt = new ScriptPlayEvent(actionConfig, lastTime);
        list.Add(evt);
        lastTime = evt.time;
      }

      // Sorting happens after chaining, so deltas follow file order even when absolute times put
      // events out of order. OrderBy is stable, so events with equal times keep their file order.
      this.events = new Queue<ScriptPlayEvent>(list.OrderBy(x => x.time));
    }

    public ScriptPlayManager(IEnumerable<ScriptPlayEvent> events, SystemsManager systemsManager, float startTime) {
      this.systemsManager = systemsManager;
      this.timeManager = systemsManager.TimeManager;
      this.startTime = startTime;

      this.events = new Queue<ScriptPlayEvent>(events.OrderBy(x => x.time));
    }

    public void Simulate(float deltaTime, float unscaledTime) {
      // The time test is strict: an event at 5 with startTime 100 runs on the first call after
      // GameTime exceeds 105. The deltaTime and unscaledTime arguments are not used.
      while (events.Count > 0 && events.Peek().time + startTime < timeManager.GameTime) {
        var action = events.Dequeue();
        Debug.LogFormat("Time: {0}\nAction: {1}", action.time, action.action.GetType());
        Debug.LogFormat(action.action.ToString());
        action.action.PerformAction(systemsManager);
      }
    }
  }
}

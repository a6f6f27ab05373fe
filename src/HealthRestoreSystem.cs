/*
 * Tracks health components from both map objects and units whose HealPerSecond is positive when
 * they are added. On each Simulate, any tracked component below full health gets
 * ChangeHealthPercent with HealPerSecond × deltaTime.
 */
using System.Collections.Generic;

namespace RalsaNo
{
    public class HealthRestoreSystem
    {
        protected HashSet<MapEntityComponentHealth> healingComponents = new HashSet<MapEntityComponentHealth>();

        public HealthRestoreSystem(MapInstance map)
        {
            map.ObjectsManager.RegisterComponentHandler<MapEntityComponentHealth>(AddHealthComponent,
                RemoveHealthComponent);
            map.UnitsManager.RegisterComponentHandler<MapEntityComponentHealth>(AddHealthComponent,
                RemoveHealthComponent);
        }

        public void AddHealthComponent(MapEntityComponentHealth component)
        {
            // The rate is checked only at registration, so a component whose rate becomes positive
            // later is not tracked.
            if (component.HealPerSecond > 0)
            {
                healingComponents.Add(component);
            }
        }

        public void RemoveHealthComponent(MapEntityComponentHealth component)
        {
            healingComponents.Remove(component);
        }

        public void Simulate(float deltaTime, float unscaledTime)
        {
            foreach (var comp in healingComponents)
            {
                if (comp.HealthPercent >= 1f)
                    continue;
                comp.ChangeHealthPercent(comp.HealPerSecond * deltaTime);
            }
        }
    }
}

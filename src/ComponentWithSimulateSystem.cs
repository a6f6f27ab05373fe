using System.Collections.Generic;
using Infrastructure;

namespace RalsaNo
{
    /// <summary>
    /// Calls Simulate every frame on every object component that implements IComponentWithSimulate.
    /// </summary>
    public class ComponentWithSimulateSystem
    {
		protected MapInstance map;
        protected HashSet<IComponentWithSimulate> components = new HashSet<IComponentWithSimulate>();
        protected List<IComponentWithSimulate> componentsToRemove = new List<IComponentWithSimulate>();

        public ComponentWithSimulateSystem(MapInstance map)
		{
			this.map = map;
			map.ObjectsManager.RegisterComponentHandler<IComponentWithSimulate>(AddObj, RemoveObj);
		}

        public void Simulate(float deltaTime, float unscaledTime)
        {
            // Removals queued by RemoveObj are applied here before iterating; the foreach runs over
            // a copy of the set, so additions, which are applied immediately, cannot disturb it.
            foreach (var c in componentsToRemove)
            {
                components.Remove(c);
            }
            componentsToRemove.Clear();

            foreach (var c in new List<IComponentWithSimulate>(components))
            {
                c.Simulate(deltaTime, unscaledTime);
            }
        }

        private void AddObj(IComponentWithSimulate comp)
        {
            componentsToRemove.RemoveAll(x => x == comp);
            components.Add(comp);
        }

		private void RemoveObj(IComponentWithSimulate comp)
		{
			componentsToRemove.Add(comp);
		}
	}
}

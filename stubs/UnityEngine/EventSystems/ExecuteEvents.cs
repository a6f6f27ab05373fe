// Stands in for UnityEngine.EventSystems.ExecuteEvents: sends an event to the handlers on an object or up its parents; leaves out the handler lists other than those used.
using System.Linq;

namespace UnityEngine.EventSystems
{
	public static class ExecuteEvents
	{
		public delegate void EventFunction<T1>(T1 handler, BaseEventData eventData);

		public static EventFunction<IPointerClickHandler> pointerClickHandler { get; } = (handler, eventData) => handler.OnPointerClick((PointerEventData)eventData);

		/// <summary>Runs the function on every active handler of type T on the object; false when it has none.</summary>
		public static bool Execute<T>(GameObject target, BaseEventData eventData, EventFunction<T> functor) where T : IEventSystemHandler
		{
			var handlers = target.GetComponents<T>().Where(h => h is not Behaviour b || b.isActiveAndEnabled).ToArray();
			foreach (var handler in handlers)
			{
				functor(handler, eventData);
			}
			return handlers.Length > 0;
		}

		/// <summary>Sends the event to the first object, from root up through its parents, that handles it, and returns that object.</summary>
		public static GameObject ExecuteHierarchy<T>(GameObject root, BaseEventData eventData, EventFunction<T> callbackFunction) where T : IEventSystemHandler
		{
			for (var t = root?.transform; t is not null; t = t.parent)
			{
				if (Execute(t.gameObject, eventData, callbackFunction))
				{
					return t.gameObject;
				}
			}
			return null;
		}
	}
}

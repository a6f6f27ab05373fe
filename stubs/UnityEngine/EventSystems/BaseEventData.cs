// Stands in for UnityEngine.EventSystems.BaseEventData, the data handed to UI event receivers; leaves out the input module, selection and the used flag.
namespace UnityEngine.EventSystems
{
	public class BaseEventData
	{
		public BaseEventData(EventSystem eventSystem)
		{
			currentEventSystem = eventSystem;
		}

		public EventSystem currentEventSystem { get; }
	}
}
